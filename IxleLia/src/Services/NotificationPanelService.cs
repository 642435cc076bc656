/*
 * Holds the one notification panel the main window shows. Showing a panel replaces the current
 * one; a panel that asks to close (CloseRequested) is hidden.
 */
using System;
using IxleLia.Framework.UI;

namespace IxleLia.Services
{
    internal class NotificationPanelService : NotifyingObject, INotificationPanelService, IService
    {
        /// <summary>
        /// The panel on show, or null for none; the three public properties are all computed from
        /// it.
        /// </summary>
        private INotificationPanelViewModel _viewModel;

        public bool IsVisible => _viewModel != null;

        public bool IsManualCloseEnabled => _viewModel?.IsManualCloseEnabled ?? false;

        public INotificationPanelViewModel ViewModel => _viewModel;

        public void ShowPanel(INotificationPanelViewModel viewModel)
        {
            SetPanel(viewModel);
        }

        public void HidePanel()
        {
            SetPanel(null);
        }

        /// <summary>
        /// ShowPanel and HidePanel both come here, so the CloseRequested subscription always
        /// follows the current panel.
        /// </summary>
        private void SetPanel(INotificationPanelViewModel viewModel)
        {
            if (_viewModel != null)
            {
                // Detaching first means a replaced panel's CloseRequested no longer reaches this
                // service.
                _viewModel.CloseRequested -= HandleCloseRequested;
            }

            _viewModel = viewModel;

            if (_viewModel != null)
            {
                _viewModel.CloseRequested += HandleCloseRequested;
            }

            // All three are raised on every change, because each is computed from _viewModel.
            RaisePropertyChanged(nameof(ViewModel));
            RaisePropertyChanged(nameof(IsVisible));
            RaisePropertyChanged(nameof(IsManualCloseEnabled));
        }

        private void HandleCloseRequested(object sender, EventArgs e)
        {
            // A request from any panel but the current one is ignored.
            if (ReferenceEquals(sender, _viewModel))
            {
                HidePanel();
            }
        }
    }
}
