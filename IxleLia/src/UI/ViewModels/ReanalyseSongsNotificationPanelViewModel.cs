/*
 * Notification panel whose command publishes a ReanalyseAllSongsMessage through the shared
 * messenger and then closes the panel.
 */
using IxleLia.Framework;
using System.Windows.Input;

namespace IxleLia.UI.ViewModels
{
    class ReanalyseSongsNotificationPanelViewModel : NotificationPanelViewModel
    {
        readonly Messenger _messenger;

        public ReanalyseSongsNotificationPanelViewModel(Messenger messenger)
        {
            this._messenger = messenger;
        }

        public ICommand ReanalyseSongs
        {
            get
            {
                return this.Commands.GetOrCreateCommand(() =>
                    {
                        // TagOnly stays false here, so the message asks for a full reanalysis of
                        // every song.
                        this._messenger.Publish(new ReanalyseAllSongsMessage());
                        this.Close();
                    }, "ReanalyseSongs");
            }
        }
    }
}
