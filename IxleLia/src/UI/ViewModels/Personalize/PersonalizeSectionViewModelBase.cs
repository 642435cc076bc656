/*
 * Base of the sections of the Personalize (settings) page: a title, and the settings the
 * section's view binds to and changes.
 */
using IxleLia.Framework.UI;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels.Personalize
{
    public abstract class PersonalizeSectionViewModelBase : ViewModel
    {
        protected PersonalizeSectionViewModelBase(ISettingsProvider settings, string title)
        {
            Settings = settings;
            Title = title;
        }

        public ISettingsProvider Settings { get; }

        public string Title { get; }
    }
}
