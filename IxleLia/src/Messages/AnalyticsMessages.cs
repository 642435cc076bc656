/*
 * Usage events published through the messenger for the analytics service, which logs each as
 * a page view, an exception or an event with a count.
 */
using System;
using System.Windows;

namespace IxleLia.Messages
{
    /// <summary>
    /// The page name is free text with no fixed set here, so one page written two ways counts as
    /// two pages.
    /// </summary>
    public class AnPageViewed
    {
        public string PageName { get; set; }
    }

    public class AnCommandInvoked
    {
        public string CommandName { get; set; }
        public string FurtherInfo { get; set; }
    }

    /// <summary>
    /// The exception object itself travels, with its stack trace and inner exceptions, not just its
    /// message.
    /// </summary>
    public class AnExceptionOccured
    {
        public Exception Exception { get; set; }
    }

    public class AnWindowSizeChanged
    {
        /// <summary>
        /// NewSize is a WPF Size, measured in device-independent units rather than pixels.
        /// </summary>
        public Size NewSize { get; set; }
    }

    /// <summary>
    /// Like the other Count messages, this one carries only how many items were affected, never
    /// which ones.
    /// </summary>
    public class AnFilesAddedCommand
    {
        public int Count { get; set; }
    }

    public class AnFilesReanlysisCommand
    {
        public int Count { get; set; }
    }

    public class AnTagsUpdated
    {
        public int Count { get; set; }
    }

    public class AnSeratoCuePointExported
    {
        public int Count { get; set; }
    }

    public class AnTraktorCuePointExported
    {
        public int Count { get; set; }
    }

    public class AnPioneerCuePointExported
    {
        public int Count { get; set; }
    }

    public class AnFileRenamed
    {
        public int Count { get; set; }
        public string FormatConventionString { get; set; }
    }

    /// <summary>
    /// From and To are free text, so the receiver gets the old and new values as written.
    /// </summary>
    public class AnSegmentEnergyLevelChanged
    {
        public string From { get; set; }
        public string To { get; set; }
    }

    public class AnSegmentKeyChanged
    {
        public string From { get; set; }
        public string To { get; set; }
    }
}
