using IxleLia.Data;
using IxleLia.Framework;
using IxleLia.Services.ProgressReporting;
using IxleLia.CLR;

namespace IxleLia.Services
{
    /// <summary>
    /// Announces that a library sync has finished for the given library type.
    /// </summary>
    public class LibrarySynchronizedMessage
    {
        public LibrarySynchronizedMessage(LibraryTypes libraryType)
        {
            LibraryType = libraryType;
        }
        public LibraryTypes LibraryType { get; set; }
    }

    /// <summary>
    /// Announces that a library sync is starting; the progress reporter is optional and may be
    /// null.
    /// </summary>
    public class LibrarySynchronizingMessage
    {
        public LibrarySynchronizingMessage(LibraryTypes libraryType, ThirdPartySynchronizeProgressReporter progressReporter = null)
        {
            LibraryType = libraryType;
            ProgressReporter = progressReporter;
        }
        public LibraryTypes LibraryType { get; set; }
        public ThirdPartySynchronizeProgressReporter ProgressReporter { get; internal set; }
    }
}
