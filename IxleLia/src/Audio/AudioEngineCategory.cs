/*
 * Event ids under which the audio engine's handled errors are traced.
 */
namespace IxleLia.Audio
{
    public static class AudioEngineCategory
    {
        public const int AudioPeakReader = 1;
    }
}
