using IxleLia.Audio.Traktor;
using IxleLia.Data;

namespace IxleLia.Services.ProgressReporting
{
    /// <summary>
    /// Progress reporter for syncing the Traktor library; all step logic lives in the base class.
    /// </summary>
    public class TraktorSynchronizeProgressReporter : ThirdPartySynchronizeProgressReporter
    {
        public TraktorSynchronizeProgressReporter(TraktorLibraryService libraryService) : base(libraryService)
        {
        }

        public override LibraryTypes LibraryType
        {
            get { return LibraryTypes.Traktor; }
        }
    }
}
