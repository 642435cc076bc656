/*
 * The Camelot wheel beside the results: picking a key limits the results to songs in that key
 * (main or second key); clearing it shows every key again.
 */
using System.Windows.Input;
using IxleLia.Data;
using IxleLia.Framework;
using IxleLia.Framework.UI;
using IxleLia.Messages;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels
{
    public class CamelotWheelSearchViewModel : ViewModel
    {
        private readonly Messenger _messenger;
        private readonly ISettingsProvider _settingsProvider;
        /// <summary>
        /// None, not null, stands for no key; the setter maps null to None, so this field and the
        /// getter never hold null.
        /// </summary>
        private CamelotKey _selectedKey = CamelotKey.None;

        public CamelotWheelSearchViewModel(Messenger messenger, ISettingsProvider settingsProvider)
        {
            _messenger = messenger;
            _settingsProvider = settingsProvider;
        }

        /// <summary>
        /// Read from the settings on every access, so no copy is kept here.
        /// </summary>
        public KeyFormat KeyDisplayFormat => _settingsProvider.KeySummaryFormat;

        public CamelotKey SelectedKey
        {
            get { return _selectedKey; }
            set
            {
                var key = value ?? CamelotKey.None;
                // Setting a key equal to the current one publishes nothing and raises no change.
                if (Equals(_selectedKey, key))
                {
                    return;
                }

                _selectedKey = key;
                RaisePropertyChanged(nameof(SelectedKey));
                // Both messages carry the same key and go out after the change notification, in
                // this order.
                _messenger.Publish(new SelectedKeyChangedMessage { Key = key });
                _messenger.Publish(new CamelotSelectionChangedMessage { Key = key });
            }
        }

        /// <summary>
        /// Clearing goes through the setter, so it publishes both messages unless no key was
        /// selected.
        /// </summary>
        public ICommand ClearSelectedKeyCommand => Commands.GetOrCreateCommand(() => SelectedKey = CamelotKey.None);
    }
}
