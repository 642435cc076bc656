/*
 * Trigger action that asks the dialog service to open the URI held in Path, doing nothing when
 * Path is null, empty or whitespace.
 */
using System.Windows;
using IxleLia.Framework.Extensions;
using IxleLia.Services;

namespace IxleLia.UI.Interactivity
{
    class LaunchUriAction : DependencyInjectedTriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register("Path", typeof(string), typeof(LaunchUriAction), new UIPropertyMetadata(null));
        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        /// <summary>
        /// Must be assigned before Invoke runs with a non-blank Path, because Invoke calls it
        /// without a null check.
        /// </summary>
        public IDialogService DialogService { get; set; }

        protected override void Invoke(object parameter)
        {
            if (Path.IsNullOrWhiteSpace())
                return;

            DialogService.LaunchUri(Path);
        }
    }
}
