// Stand-in for the audio engine's error reporting: failures on the engine's own threads are raised through
// GlobalUnhandledException as "message\r\ndetails", unless SuppressAllExceptions is set.
using System;

namespace Danceability.AudioEngine
{
  public class GlobalUnhandledExceptionEventArgs : EventArgs
  {
    public GlobalUnhandledExceptionEventArgs(string infoString)
    {
      InfoString = infoString;
    }

    public string InfoString { get; private set; }
  }

  public static class ErrorHandling
  {
    public static event EventHandler<GlobalUnhandledExceptionEventArgs> GlobalUnhandledException;

    public static bool SuppressAllExceptions { get; set; }

    internal static void Report(Exception exception)
    {
      var handler = GlobalUnhandledException;
      if (SuppressAllExceptions || handler == null)
        return;
      handler(null, new GlobalUnhandledExceptionEventArgs(exception.Message + "\r\n" + exception));
    }
  }
}
