/*
 * The main window's view model: the top-level pages (sections) in tab order, the activation panel
 * and the notification panel service. A page joins the window by being added to Sections here.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using IxleLia.Framework.UI;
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
            SoftwareViewModel software)
        {
            Activation = activation;
            NotificationPanel = notificationPanel;
            Sections = new ObservableCollection<SectionViewModel> { analyze, editTags, tutorial, newsFeed, software };
            SelectedSection = Sections[0];
        }

        public ActivationViewModel Activation { get; }

        public INotificationPanelService NotificationPanel { get; }

        public ObservableCollection<SectionViewModel> Sections { get; }

        public SectionViewModel SelectedSection
        {
            get { return _selectedSection; }
            set { SetValue(() => SelectedSection, ref _selectedSection, value); }
        }

        public ICommand CloseNotificationPanelCommand => Commands.GetOrCreateCommand(() => NotificationPanel.HidePanel());
    }
}
