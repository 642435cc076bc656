/*
 * Base class of the main window's sections (tabs): a view model with a title and the icons shown
 * for it when not selected and when selected.
 */
using IxleLia.Framework.UI;

namespace IxleLia.UI.ViewModels
{
    public class SectionViewModel : ViewModel, ISectionViewModel
    {
        private string _title;
        private string _iconPath;
        private string _iconPathSelected;

        public string Title
        {
            get { return _title; }
            protected set { SetValue(() => Title, ref _title, value); }
        }

        public string IconPath
        {
            get { return _iconPath; }
            protected set { SetValue(() => IconPath, ref _iconPath, value); }
        }

        public string IconPathSelected
        {
            get { return _iconPathSelected; }
            protected set { SetValue(() => IconPathSelected, ref _iconPathSelected, value); }
        }
    }
}
