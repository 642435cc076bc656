/*
 * Stand-in for DirectShow's native wave parser filter (which cannot be had here). Only
 * DShowHelpers.TryWavFilter, which nothing calls, puts it in a graph; WAV files are decoded by the
 * DirectShowLib stand-in's own file source.
 */
using DirectShowLib.Managed;

namespace IxleLia.Audio
{
    internal class WaveParserFilter : ManagedFilter
    {
        public WaveParserFilter() : base("Wave Parser", true, true)
        {
        }
    }
}
