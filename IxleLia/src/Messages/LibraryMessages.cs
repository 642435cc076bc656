/*
 * Changes to the libraries and collections, and the collection selected in the library list.
 */
using System;
using System.Collections.Generic;
using IxleLia.Data;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.ProgressReporting;
using IxleLia.Services;
using IxleLia.UI.ViewModels;

namespace IxleLia.Messages
{
    /// <summary>
    /// Neither change message says what changed, only that something did.
    /// </summary>
    public class LibraryChangedMessage
    {
    }

    public class PlaylistChangedMessage
    {
    }

    public class SelectedCollectionChangedMessage
    {
        /// <summary>
        /// Null when no single collection is selected, e.g. for the analysis queue.
        /// </summary>
        public Guid? CollectionId { get; set; }
        /// <summary>
        /// Nothing here keeps these flags consistent with each other or with CollectionId; the
        /// publisher sets each one on its own.
        /// </summary>
        public CollectionType CollectionType { get; set; }
        public LibraryTypes LibraryType { get; set; }
        /// <summary>
        /// EnergyLevels has no default, so it is null unless the publisher sets it.
        /// </summary>
        public IList<int> EnergyLevels { get; set; }
        public bool IsAnalysisSelected { get; set; }
        public bool IsEntireLibrarySelected { get; set; }
        public bool IsSelectionEditable { get; set; }
        public bool IsSelectionSynchronizing { get; set; }
        public bool IsSelectionErrored { get; set; }
        public string ErrorMessage { get; set; }
        public SteppedProgressReporter SynchronizationProgressReporter { get; set; }
    }

    public class ErrorImportingThirdPartyLibraryMessage
    {
        public ErrorImportingThirdPartyLibraryMessage(LibraryTypes libraryType, ThirdPartyLibraryErrorTypes errorType)
        {
            LibraryType = libraryType;
            ErrorType = errorType;
        }

        public LibraryTypes LibraryType { get; }
        public ThirdPartyLibraryErrorTypes ErrorType { get; }

        /// <summary>
        /// The text shown in place of the library's songs.
        /// </summary>
        public string ErrorMessage
        {
            // The text is built again on every read, not stored.
            get
            {
                var library = EnumExtensions.GetDescription(LibraryType);
                // Only FileToLarge gets the size text; every other error type, new ones included,
                // falls to the generic line. For example, a library described as Serato with
                // FileToLarge gives "The Serato library file is too large to import."
                return ErrorType == ThirdPartyLibraryErrorTypes.FileToLarge
                    ? string.Format("The {0} library file is too large to import.", library)
                    : string.Format("The {0} library could not be imported.", library);
            }
        }
    }
}
