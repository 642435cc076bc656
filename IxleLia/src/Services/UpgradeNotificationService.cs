/*
 * Chooses and shows upgrade notification banners in three screen slots (bottom, right and
 * overlay). Each slot's current view model and visibility are exposed for binding. A random pick
 * or an index selects a banner. Showing it moves the slot's CloseRequested handler from the old
 * view model to the new one and makes the slot visible; the view model's close request hides the
 * slot again. Bottom banners are left out of random picks unless the licensing service reports no
 * update available. Every setter raises PropertyChanged, even when the value is unchanged.
 */
using IxleLia.UI.ViewModels.UpgradeNotifications;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace IxleLia.Services
{
    public class UpgradeNotificationService : INotifyPropertyChanged
    {
        private UpgradeNotificationPanelBaseViewModel _bottomPanelViewModel;
        private UpgradeNotificationPanelBaseViewModel _rightPanelViewModel;
        private UpgradeNotificationPanelBaseViewModel _overlayPanelViewModel;
        private readonly ILicensingService _licensingService;
        private readonly Random random = new Random();
        private bool _isBottomPanelVisible;
        private bool _isRightPanelVisible;
        private bool _isOverlayPanelVisible;
        private readonly IList<UpgradeBanner> _upgradeBanners;

        public enum Placement { Bottom, Right, Overlay }

        public class UpgradeBanner
        {
            public UpgradeBanner(Placement placement, UpgradeNotificationPanelBaseViewModel viewModel)
            {
                Placement = placement;
                ViewModel = viewModel;
            }

            public Placement Placement { get; }
            public UpgradeNotificationPanelBaseViewModel ViewModel { get; }
        }

        public UpgradeNotificationService(UpgradeNotificationBottomPanelViewModel upgradeNotificationPanelViewModel, UpgradeNotificationBottomPanel2ViewModel upgradeNotificationPanel2ViewModel,
            UpgradeNotificationSidePanelViewModel upgradeNotificationSidePanelViewModel, UpgradeNotificationOverlayPanelViewModel upgradeNotificationOverlayPanelViewModel, UpgradeNotificationOverlayPanel2ViewModel upgradeNotificationOverlayPanel2ViewModel,
            ILicensingService licensingService)
        {
            _licensingService = licensingService;
            // This order defines the indexes ShowBanner(int) accepts: 0 and 1 are bottom panels, 2
            // is the side panel, and 3 and 4 are overlay panels.
            _upgradeBanners = new[] { new UpgradeBanner(Placement.Bottom, upgradeNotificationPanelViewModel), new UpgradeBanner(Placement.Bottom, upgradeNotificationPanel2ViewModel),
                new UpgradeBanner(Placement.Right, upgradeNotificationSidePanelViewModel), new UpgradeBanner(Placement.Overlay, upgradeNotificationOverlayPanelViewModel), new UpgradeBanner(Placement.Overlay, upgradeNotificationOverlayPanel2ViewModel) };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public UpgradeNotificationPanelBaseViewModel BottomPanelViewModel
        {
            get => _bottomPanelViewModel;

            private set
            {
                _bottomPanelViewModel = value;
                OnPropertyChanged();
            }
        }

        public bool IsBottomPanelVisible
        {
            get => _isBottomPanelVisible;
            set
            {
                _isBottomPanelVisible = value;
                OnPropertyChanged();
            }
        }

        public UpgradeNotificationPanelBaseViewModel RightPanelViewModel
        {
            get => _rightPanelViewModel;
            private set
            {
                _rightPanelViewModel = value;
                OnPropertyChanged();
            }
        }

        public bool IsRightPanelVisible
        {
            get => _isRightPanelVisible;
            set
            {
                _isRightPanelVisible = value;
                OnPropertyChanged();
            }
        }

        public UpgradeNotificationPanelBaseViewModel OverlayPanelViewModel
        {
            get => _overlayPanelViewModel;
            private set
            {
                _overlayPanelViewModel = value;
                OnPropertyChanged();
            }
        }

        public bool IsOverlayPanelVisible
        {
            get => _isOverlayPanelVisible;
            set
            {
                _isOverlayPanelVisible = value;
                OnPropertyChanged();
            }
        }

        public void ShowRandomUpgradeBanner()
        {
            // When update availability is anything other than NoneAvailable, only the right and
            // two overlay banners remain, each with one chance in three. With none available, all
            // five are candidates, each with one chance in five.
            var availableBanners = _upgradeBanners.Where(b => _licensingService.UpdateInfo.Availability == UpdateAvailability.NoneAvailable || b.Placement != Placement.Bottom).ToList();
            // Next(0, 0) returns 0, which would index past an empty list, so an empty candidate
            // list returns early.
            if (availableBanners.Count <= 0)
                return;
            // The upper bound is exclusive, so index falls between 0 and Count - 1.
            var index = random.Next(0, availableBanners.Count);
            ShowBanner(availableBanners[index]);
        }

        private void ShowBanner(UpgradeBanner banner)
        {
            // Each placement feeds one slot. Showing a banner replaces what that slot showed and
            // leaves the other slots alone.
            switch (banner.Placement)
            {
                case Placement.Bottom:
                    ShowBottomBanner(banner.ViewModel);
                    break;

                case Placement.Right:
                    ShowRightBanner(banner.ViewModel);
                    break;

                case Placement.Overlay:
                    ShowOverlayBanner(banner.ViewModel);
                    break;
            }
        }

        public void ShowBanner(int index)
        {
            // Out-of-range indexes are ignored without notice. Unlike the random pick, this path
            // does not filter bottom banners by update availability.
            if (index < 0 || index >= _upgradeBanners.Count)
                return;

            ShowBanner(_upgradeBanners[index]);
        }

        private void ShowRightBanner(UpgradeNotificationPanelBaseViewModel viewModel)
        {
            // Unsubscribing first stops a replaced view model from hiding the slot later;
            // otherwise an old panel's close request would hide the new one.
            if (RightPanelViewModel != null)
            {
                RightPanelViewModel.CloseRequested -= RightPanelViewModelOnCloseRequested;
            }
            RightPanelViewModel = viewModel;
            // A null view model clears the slot but leaves the visibility flag as it was.
            if (RightPanelViewModel != null)
            {
                RightPanelViewModel.CloseRequested += RightPanelViewModelOnCloseRequested;
                IsRightPanelVisible = true;
            }
        }

        private void ShowBottomBanner(UpgradeNotificationPanelBaseViewModel viewModel)
        {
            if (BottomPanelViewModel != null)
            {
                BottomPanelViewModel.CloseRequested -= BottomPanelViewModelOnCloseRequested;
            }
            BottomPanelViewModel = viewModel;
            if (BottomPanelViewModel != null)
            {
                BottomPanelViewModel.CloseRequested += BottomPanelViewModelOnCloseRequested;
                IsBottomPanelVisible = true;
            }
        }

        private void ShowOverlayBanner(UpgradeNotificationPanelBaseViewModel viewModel)
        {
            if (OverlayPanelViewModel != null)
            {
                OverlayPanelViewModel.CloseRequested -= OverlayPanelViewModelOnCloseRequested;
            }
            OverlayPanelViewModel = viewModel;
            if (OverlayPanelViewModel != null)
            {
                OverlayPanelViewModel.CloseRequested += OverlayPanelViewModelOnCloseRequested;
                IsOverlayPanelVisible = true;
            }
        }

        /// <summary>
        /// Only hides the slot. The view model stays assigned and subscribed until another banner
        /// replaces it.
        /// </summary>
        private void BottomPanelViewModelOnCloseRequested(object sender, EventArgs args)
        {
            IsBottomPanelVisible = false;
        }

        private void RightPanelViewModelOnCloseRequested(object sender, EventArgs args)
        {
            IsRightPanelVisible = false;
        }

        private void OverlayPanelViewModelOnCloseRequested(object sender, EventArgs args)
        {
            IsOverlayPanelVisible = false;
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so the setters above pass no
        /// string.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
