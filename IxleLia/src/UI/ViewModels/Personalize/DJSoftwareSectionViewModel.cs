/*
 * The "Connect with DJ Software" section of Personalize: it tracks which sub-section is expanded
 * and reports a page view through the messenger each time its view loads.
 */
using IxleLia.Framework;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.UI;
using IxleLia.Messages;
using IxleLia.Properties;
using NHibernate.Criterion;
using IxleLia.Services;
using JetBrains.Annotations;
using System.Windows.Input;

namespace IxleLia.UI.ViewModels.Personalize
{
    public class DJSoftwareSectionViewModel : PersonalizeSectionViewModelBase
    {
        /// <summary>
        /// Typed as object, so whatever the view binds is stored as it is; the initial value is the
        /// string "5".
        /// </summary>
        private object _ExpandedSection = "5";
        private readonly Messenger _messenger;

        public DJSoftwareSectionViewModel(ISettingsProvider settings, Messenger messenger) : base(settings, "Connect with DJ Software")
        {
            _messenger = messenger;
        }

        /// <summary>
        /// Opens the tutorial page about the DJ program given as the parameter (a TutorialSections
        /// value).
        /// </summary>
        public ICommand ShowTutorialCommand
        {
            get { return Commands.GetOrCreateCommand(() => ShowTutorialCommand, section => _messenger.Publish(new SwitchToTutorialViewMessage((TutorialSections)section))); }
        }

        public object ExpandedSection
        {
            get
            {
                return _ExpandedSection;
            }
            set
            {
                _ExpandedSection = value;
                RaisePropertyChanged(() => ExpandedSection);
            }
        }

        protected override void OnViewLoaded()
        {
            // This override does not call base.OnViewLoaded; it only publishes an AnPageViewed
            // message whose name matches the section title.
            _messenger.Publish(new AnPageViewed { PageName = "Connect with DJ Software"});
        }
    }
}
