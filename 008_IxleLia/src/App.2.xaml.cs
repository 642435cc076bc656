using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Diagnostics;

namespace IxleLia
{
    /// <summary>
    /// Static logging entry points; every public method prefixes the payload with a version string
    /// before writing to the shared trace source.
    /// </summary>
    internal static class Tracing
    {
        /// <summary>
        /// Events below Information, such as Verbose, are filtered out by this source's level.
        /// </summary>
        public static readonly TraceSource Source =
            new TraceSource(nameof(IxleLia), SourceLevels.Information);

        public static void TraceInformation(params object[] data)
        {
            data = PrependApplicationVersion(data);
            Source.TraceData(TraceEventType.Information, 0, data);
        }

        public static void TraceHandledError(int errorId, params object[] data)
        {
            data = PrependApplicationVersion(data);
            Source.TraceData(TraceEventType.Error, errorId, data);
        }

        /// <summary>
        /// Without an error id the event id is 0; a ReflectionTypeLoadException passed first is
        /// expanded with its Types and LoaderExceptions.
        /// </summary>
        public static void TraceHandledError(params object[] data)
        {
            data = AnnotateWithAdditionalDetails(data);
            Source.TraceData(TraceEventType.Error, 0, data);
        }

        public static void TraceUnhandledError(int errorId, params object[] data)
        {
            data = PrependApplicationVersion(data);
            Source.TraceData(TraceEventType.Critical, errorId, data);
        }

        private static object[] PrependApplicationVersion(object[] data)
        {
            var prependedData = new List<object>
            {
                $"Version: {ApplicationHelpers.GetApplicationVersion()?.ToString()}"
            };
            prependedData.AddRange(data);
            data = prependedData.ToArray();

            return data;
        }

        private static object[] AnnotateWithAdditionalDetails(object[] data)
        {
            var annotatedData = new List<object>(data);

            // The version goes in before the exception is checked, so the check reads the original
            // array, not the copy.
            annotatedData.Insert(0, $"Version: {ApplicationHelpers.GetApplicationVersion()?.ToString()}");

            // Types may hold nulls for classes that failed to load; they are appended as they are.
            if (data.Length > 0 && data[0] is ReflectionTypeLoadException rte)
            {
                annotatedData.AddRange(rte.Types);
                annotatedData.AddRange(rte.LoaderExceptions);
            }

            data = annotatedData.ToArray();

            return data;
        }

        /// <summary>
        /// Fixed event ids for TraceHandledError and TraceUnhandledError; changing a value changes
        /// what existing log filters match.
        /// </summary>
        public static class EventCodes
        {
            public const int AnalysisError = 1;
            public const int UnhandledException = 2;
            public const int LicenseCheckFailure = 3;
            public const int AudioPeaksCacheWriteError = 4;
            public const int AudioFileReadTagsError = 5;
            public const int FileTagCleanup = 6;
            public const int AddFilesToQueue = 7;
            public const int UnhandledTaskException = 8;
            public const int Generic = 9;
            public const int PreviousLicenseRetrieveAndCheck = 10;
            public const int TraktorReadError = 11;
        }
    }
}
