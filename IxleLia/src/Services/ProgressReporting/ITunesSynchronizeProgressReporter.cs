using System.ComponentModel.Composition;
using Autofac.Features.Metadata;
using IxleLia.Audio.ITunes;
using IxleLia.Data;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.ProgressReporting;

namespace IxleLia.Services.ProgressReporting
{
    /// <summary>
    /// Progress reporter for syncing the iTunes library; all step logic lives in the base class.
    /// </summary>
    public class ITunesSynchronizeProgressReporter : ThirdPartySynchronizeProgressReporter
    {
        public ITunesSynchronizeProgressReporter(ITunesLibraryService libraryService) : base(libraryService)
        {
        }

        public override LibraryTypes LibraryType
        {
            get { return LibraryTypes.ITunes; }
        }
    }
}
