/*
 * Backs the section that showcases companion products. A fixed list of Software entries, each with
 * a caption, a logo name and a tracking link, is built once in the constructor. When the view runs
 * SelectSoftwareItemCommand with one of those entries as its parameter, the entry's Url is handed
 * to the dialog service to launch.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using JetBrains.Annotations;
using IxleLia.Domain;
using IxleLia.Framework.Conditions;
using IxleLia.Framework.Extensions;
using IxleLia.Messages;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels
{
    /// <summary>
    /// Marks the type for JetBrains code analysis as used even without explicit references.
    /// </summary>
    [UsedImplicitly]
    public class SoftwareViewModel : SectionViewModel
    {
        private readonly IDialogService _dialogService;

        public SoftwareViewModel(IDialogService dialogService)
        {
            _dialogService = dialogService;
            Title          = "Software";

            SetupSoftwareItems();
        }

        /// <summary>
        /// The setter raises no change notification, so a binding sees a replaced list only when it
        /// reads the property again.
        /// </summary>
        public IEnumerable<Software> SoftwareItems { get; set; }

        private void SetupSoftwareItems()
        {
            // The list order is the display order; the second argument is the logo name and the
            // third is the address opened when the entry is selected.
            SoftwareItems = new List<Software>
                            {
                               new Software("New software to help you produce hot tracks", "OdesiLogo", "http://songwriting.vendor.example/?utm_source=lanravan8_win&utm_medium=win&utm_campaign=lanravan"),
                               new Software("Make your music sound crisp and loud", "PlatinumNotesLogo", "http://www.mastering.example/?utm_source=lanravan8_win&utm_medium=win&utm_campaign=lanravan"),
                               new Software("Create your own harmonic mashups in minutes", "MashupLogo", "http://remix.vendor.example/?utm_source=lanravan8_win&utm_medium=win&utm_campaign=lanravan"),
                               new Software("Play a perfect DJ set with our DJ performance software", "FlowLogo", "http://performance.example/?utm_source=lanravan8_win&utm_medium=win&utm_campaign=lanravan"),
                               new Software("Learn all the pro DJ techniques from the makers of IxleLia", "BeyondBeatmatchingLogo", "http://www.vendor.example/Book/?utm_source=lanravan8_win&utm_medium=win&utm_campaign=lanravan"),
                            };
        }

        public ICommand SelectSoftwareItemCommand
        {
            get
            {
                // Commands caches the command under this property. The parameter is cast to
                // Software, so a parameter of another type throws InvalidCastException, and a null
                // parameter fails when the handler reads Url.
                return Commands.GetOrCreateCommand(() => SelectSoftwareItemCommand, selectedSoftware => HandleSelectSoftwareItemCommand((Software) selectedSoftware));
            }
        }

        private void HandleSelectSoftwareItemCommand(Software selectedSoftware)
        {
            _dialogService.LaunchUri(selectedSoftware.Url);
        }
    }
}
