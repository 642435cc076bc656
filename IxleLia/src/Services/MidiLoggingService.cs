/*
 * Writes the MIDI controllers' diagnostics to the application's trace.
 */
namespace IxleLia.Services
{
    public class MidiLoggingService : IMidiLoggingService, IService
    {
        public void Log(string text)
        {
            Tracing.TraceInformation("MIDI: " + text);
        }

        public void Log(string text, params object[] param)
        {
            Log(string.Format(text, param));
        }
    }
}
