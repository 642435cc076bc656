namespace IxleLia.Services
{
    public interface IMidiLoggingService
    {
        void Log(string text);
        /// <summary>
        /// Overload that takes format arguments in the params object[] style.
        /// </summary>
        void Log(string text, params object[] param);
        
    }
}
