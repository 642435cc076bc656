/*
 * The Personalize page (KnownView.Personalize): the settings sections, one after the other, and
 * the switch between the light and the dark theme. Changed settings are saved when the page is
 * left.
 */
using System.Collections.Generic;
using IxleLia.Framework;
using IxleLia.Messages;
using IxleLia.Services;
using IxleLia.UI.ViewModels.Personalize;
using JetBrains.Annotations;

namespace IxleLia.UI.ViewModels
{
    /// <summary>
    /// Tells JetBrains code analysis that the class is used although it is not constructed directly
    /// in code.
    /// </summary>
    [UsedImplicitly]
    internal class PersonalizeViewModel : SectionViewModel
    {
        private readonly Messenger _messenger;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IApplicationThemeService _themeService;

        public PersonalizeViewModel(Messenger messenger, ISettingsProvider settingsProvider, IApplicationThemeService themeService,
            DJSoftwareSectionViewModel djSoftwareSection)
        {
            _messenger = messenger;
            _settingsProvider = settingsProvider;
            _themeService = themeService;
            Title = "Personalize";
            // Only the DJ-software section is shown; a new section joins the page by being added
            // to this array.
            Sections = new PersonalizeSectionViewModelBase[] { djSoftwareSection };
        }

        public IEnumerable<PersonalizeSectionViewModelBase> Sections { get; }

        public bool IsDarkMode
        {
            // No field holds the theme; dark mode is read back from the theme service as the
            // opposite of light mode.
            get { return !_themeService.IsLightMode(); }
            set
            {
                // ToggleDarkMode switches the theme rather than setting it, so it is called only
                // when the requested value differs; otherwise setting true twice would switch back
                // to light.
                if (value != IsDarkMode)
                {
                    _themeService.ToggleDarkMode();
                    RaisePropertyChanged(() => IsDarkMode);
                }
            }
        }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            // App.CurrentView is set before the message goes out, so listeners that read it
            // instead of the message see the new page.
            App.CurrentView = KnownView.Personalize;
            _messenger.Publish(new CurrentViewChangedMessage { CurrentView = App.CurrentView });
        }

        protected override void OnViewUnloaded()
        {
            base.OnViewUnloaded();
            // Settings changed on the page are written once, when its view unloads, rather than on
            // every change.
            _settingsProvider.Save();
        }
    }
}
