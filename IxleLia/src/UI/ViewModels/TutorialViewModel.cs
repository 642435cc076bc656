/*
 * Drives the tutorial section: a list of general tutorial pages and a list of DJ-software
 * integration guides, each mapped to a bundled HTML file, with one page selected at a time. The
 * constructor builds both lists, selects the first general page and then subscribes to
 * SwitchToTutorialViewMessage on the messenger. Other parts of the app can therefore jump to a
 * page by integration section or by file name. Loading the view records Tutorial as the current
 * view and publishes that change.
 */
using IxleLia.Framework;
using IxleLia.Framework.Extensions;
using IxleLia.Messages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using JetBrains.Annotations;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels
{
    /// <summary>
    /// A single local tutorial page: a display title plus a file name without extension, which
    /// PageUri turns into a path under Resources/Tutorial.
    /// </summary>
    public class TutorialSectionViewModel: IWebPageSectionViewModel
    {
        string _appDir;
        private string _fileName;
        private string _title;
        public TutorialSectionViewModel(string title, string fileName) :base()
        {
            _title = title;
            _fileName = fileName;

            // Captured once, so every PageUri of this instance uses the same base directory.
            _appDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
        }


        public string Title {
            get { return _title; }
            }
        public string FileName
        {
            get { return _fileName; }
        }

        /// <summary>
        /// A new Uri is built on each read; for the file name "startHere" the path ends in
        /// Resources/Tutorial/startHere.html.
        /// </summary>
        public Uri PageUri { get { return new Uri(Path.Combine(_appDir, "Resources/Tutorial/" + _fileName + ".html")); } }
    }

    [UsedImplicitly]
    internal class TutorialViewModel : SectionViewModel
    {
        private Messenger _messenger;

        private ObservableCollection<TutorialSectionViewModel> _sections;

        private ObservableCollection<IntegrationTutorialSectionViewModel> _integrationSections;

        /// <summary>
        /// Holds either a general or an integration section, since both lists share the
        /// IWebPageSectionViewModel type.
        /// </summary>
        private IWebPageSectionViewModel _selectedSection;


        public TutorialViewModel(Messenger messenger)
        {
            Title = "Tutorial";
            IconPath = "../Resources/Images/info@2x.png";
            IconPathSelected = "../Resources/Images/info-white@2x.png";
            _messenger    = messenger;
            SetupSections();
            // This must follow SetupSections, because Sections is null until then; it makes "Start
            // Here" the initial page.
            SelectedSection = Sections.First();
            // The subscription is made last, so the handler always has populated lists to search.
            SetupMessageHandlers();
        }

        private void SetupSections() {
            _sections = new ObservableCollection<TutorialSectionViewModel>
            {

                new TutorialSectionViewModel("Start Here","startHere"),
                new TutorialSectionViewModel("Harmonic Mixing 101", "harmonicMixing101")
            };

            // The first argument is the TutorialSections value that messages match on; the last is
            // the logo name.
            _integrationSections= new ObservableCollection<IntegrationTutorialSectionViewModel>
            {
                new IntegrationTutorialSectionViewModel(TutorialSections.Serato, "Serato", "seratoIntegration","SeratoLogo"),
                new IntegrationTutorialSectionViewModel(TutorialSections.Traktor, "Traktor", "traktorIntegration", "TraktorLogo"),
                new IntegrationTutorialSectionViewModel(TutorialSections.Pioneer, "Pioneer", "pioneerIntegration", "PioneerLogo"),
                new IntegrationTutorialSectionViewModel(TutorialSections.ITunes, "iTunes", "iTunesIntegration", "ITunesLogo"),
                new IntegrationTutorialSectionViewModel(TutorialSections.Ableton, "Ableton", "abletonIntegration", "LiveLogo")

            };
        }

        public void SetupMessageHandlers()
        {
            _messenger.Messages<SwitchToTutorialViewMessage>()
                .Subscribe(HandleSwitchToTutorialView);
        }

        private void HandleSwitchToTutorialView(SwitchToTutorialViewMessage message)
        {
            // A message may carry a Section, a PageName or both; when both are set, the PageName
            // lookup runs second and wins. Single throws unless exactly one entry matches.
            if (message.Section != null)
                SelectedSection = IntegrationSections.Single(s => s.Section == message.Section);             
            if (message.PageName != null)
                SelectedSection = AllSections.Single(s => s.FileName == message.PageName);
        }

        /// <summary>
        /// This is built from the location of App's assembly and points at Tutorial/Tutorial.html,
        /// which is separate from the per-section pages under Resources/Tutorial.
        /// </summary>
        public Uri TutorialUri => new Uri(Path.Combine(Path.GetDirectoryName(typeof(App).Assembly.Location), "Tutorial", "Tutorial.html"));

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            // App.CurrentView is set before publishing, so subscribers that read it see Tutorial.
            App.CurrentView = KnownView.Tutorial;
            _messenger.Publish(new CurrentViewChangedMessage
                               {
                                   CurrentView = App.CurrentView
                               });
        }

        public IEnumerable<IWebPageSectionViewModel> AllSections => Sections.Concat(IntegrationSections);

        public IEnumerable<TutorialSectionViewModel> Sections => _sections;

        public IEnumerable<IntegrationTutorialSectionViewModel> IntegrationSections => _integrationSections;

        public IWebPageSectionViewModel SelectedSection
        {
            get
            { 
                return _selectedSection; 
            }
            set
            {
                // The notification is raised on every assignment, even when the same section is
                // assigned again.
                _selectedSection = value;
                RaisePropertyChanged(() => SelectedSection);
            }
        }
    }
}
