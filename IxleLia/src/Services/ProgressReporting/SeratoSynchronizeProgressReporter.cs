using IxleLia.Audio.ITunes;
using IxleLia.Audio.Serato;
using IxleLia.Data;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.ProgressReporting;
using System.ComponentModel.Composition;
using Autofac.Features.Metadata;

namespace IxleLia.Services.ProgressReporting
{
    /// <summary>
    /// Progress reporter for syncing the Serato library; all step logic lives in the base class.
    /// </summary>
    public class SeratoSynchronizeProgressReporter : ThirdPartySynchronizeProgressReporter
    {
        public SeratoSynchronizeProgressReporter(SeratoLibraryService libraryService) : base(libraryService)
        {
        }

        public override LibraryTypes LibraryType
        {
            get { return LibraryTypes.Serato; }
        }
    }
}
