/*
 * Records timestamped messages against one shared stopwatch and writes them to a text file, one
 * line per message. Start must be called first, because it sets the path, a fresh message list and
 * a running stopwatch that AddDebug and StopAndWriteToFile both read. All state is static, so only
 * one profiling session can run at a time, and calling Start again discards the earlier messages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace LANRAVAN.Infrastructure.Debugging
{
    public static class ProfileToFileHelper
    {
        private class DebugPoint
        {
            public DebugPoint(string message, TimeSpan elapsed)
            {
                Message = message;
                Elapsed = elapsed;
            }

            public string Message { get; }
            public TimeSpan Elapsed { get; }

            public override string ToString()
            {
                // Each output line is the milliseconds elapsed since Start, then "> ", then the
                // message, for example "12.5> loaded".
                return $"{Elapsed.TotalMilliseconds}> {Message}";
            }
        }

        private static Stopwatch _stopwatch;
        private static List<DebugPoint> _debugPoints;
        private static string _filePath;
        
        public static void Start(string filePath)
        {
            _filePath = filePath;
            _debugPoints = new List<DebugPoint>();
            _stopwatch = Stopwatch.StartNew();
        }

        public static void AddDebug(string message)
        {
            // Needs Start to have run; before that _debugPoints and _stopwatch are null.
            _debugPoints.Add(new DebugPoint(message, _stopwatch.Elapsed));
        }

        public static void StopAndWriteToFile()
        {
            try
            {
                _stopwatch.Stop();

                // An existing file at the path is overwritten. Any exception from stopping or
                // writing is swallowed, including a null path or Start never having been called.
                File.WriteAllLines(_filePath, _debugPoints.Select(d => d.ToString()));
            }
            catch (Exception)
            {
                // Do nothing. Not important.
            }
        }
    }
}
