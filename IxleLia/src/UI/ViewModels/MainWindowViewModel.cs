/*
 * The main window's view model: the top-level pages (sections) in tab order, the activation panel
 * and the notification panel service. A page joins the window by being added to Sections here.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using IxleLia.Framework;
using IxleLia.Framework.UI;
using IxleLia.Messages;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels
{
    internal class MainWindowViewModel : ViewModel
    {
        private SectionViewModel _selectedSection;

        public MainWindowViewModel(
            ActivationViewModel activation,
            INotificationPanelService notificationPanel,
            AnalyzeTabViewModel analyze,
            EditTagsTabViewModel editTags,
            TutorialViewModel tutorial,
            NewsFeedViewModel newsFeed,
            SoftwareViewModel software,
            PersonalizeViewModel personalize,
            UpgradeNotificationService upgradeNotifications,
            Messenger messenger)
        {
            Activation = activation;
            NotificationPanel = notificationPanel;
            UpgradeNotifications = upgradeNotifications;
            Sections = new ObservableCollection<SectionViewModel> { analyze, editTags, tutorial, newsFeed, software, personalize };
            SelectedSection = Sections[0];
            // A tutorial page asked for from elsewhere is shown on the Tutorial page.
            messenger.Messages<SwitchToTutorialViewMessage>().Subscribe(m => SelectedSection = tutorial);
        }

        public ActivationViewModel Activation { get; }

        public INotificationPanelService NotificationPanel { get; }

        /// <summary>
        /// The upgrade banners (bottom, right and overlay) and whether each is shown.
        /// </summary>
        public UpgradeNotificationService UpgradeNotifications { get; }

        public ObservableCollection<SectionViewModel> Sections { get; }

        public SectionViewModel SelectedSection
        {
            get { return _selectedSection; }
            set { SetValue(() => SelectedSection, ref _selectedSection, value); }
        }

        public ICommand CloseNotificationPanelCommand => Commands.GetOrCreateCommand(() => NotificationPanel.HidePanel());
    }
}
