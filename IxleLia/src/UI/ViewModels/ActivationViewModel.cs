using System;
using System.Reactive.Linq;
using System.Windows.Input;
using IxleLia.Framework;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.UI;
using IxleLia.Services;
using IxleLia.UI.ViewModels;
using Newtonsoft.Json;

namespace IxleLia.UI.ViewModels
{
	/// <summary>
	/// Drives the membership panel: loads or entering a code, checking it, and showing buy, upgrade
	/// or postpone choices.
	/// </summary>
	public class ActivationViewModel : Framework.UI.ViewModel
	{
		#region States
		private static class States
		{
			public static readonly string Checking = "Checking";
			public static readonly string Idle = "Idle";
			public static readonly string Completed = "Completed";
		}
		#endregion

		readonly ISettingsProvider _settingsProvider;
		readonly ILicensingService _licensingService;
		readonly INotificationPanelService _notificationPanelService;
		readonly NetworkErrorNotificationPanelViewModel _networkErrorNotificationPanelViewModel;
		string _vipCode;
		string _state;
		bool _isActivatePanelVisible;
		string _licenseCheckMessage;
		ActivationStatus _previousActivationStatus;
		bool _isBuyButtonVisible;
		string _buyText;
		string _buyIxleLiaUrl;
		bool _isPostponeButtonVisible;

		public ActivationViewModel(ISettingsProvider settingsProvider, ILicensingService licensingService,
			INotificationPanelService notificationPanelService, NetworkErrorNotificationPanelViewModel networkErrorNotificationPanelViewModel)
		{
			_settingsProvider = settingsProvider;
			_licensingService = licensingService;
			_notificationPanelService = notificationPanelService;
			_networkErrorNotificationPanelViewModel = networkErrorNotificationPanelViewModel;
			State = States.Idle;
		}

		public bool IsActivatePanelVisible
		{
			get { return _isActivatePanelVisible; }
			private set
			{
				_isActivatePanelVisible = value;
				RaisePropertyChanged(() => IsActivatePanelVisible);
			}
		}

		public bool IsBuyButtonVisible
		{
			get { return _isBuyButtonVisible; }
			set
			{
				_isBuyButtonVisible = value;
				RaisePropertyChanged(nameof(IsBuyButtonVisible));
			}
		}

		public string BuyText
		{
			get { return _buyText; }
			set
			{
				_buyText = value;
				RaisePropertyChanged(nameof(BuyText));
			}
		}

		/// <summary>
		/// Raises change for every property, not only this one.
		/// </summary>
		public string BuyIxleLiaUrl
		{
			get { return _buyIxleLiaUrl; }
			set
			{
				_buyIxleLiaUrl = value;
				RaiseAllPropertiesChanged();
			}
		}

		public bool IsPostponeButtonVisible
		{
			get { return _isPostponeButtonVisible; }
			set
			{
				_isPostponeButtonVisible = value;
				RaisePropertyChanged(() => IsPostponeButtonVisible);
			}
		}

		public bool EnableEliteServices
		{
			get { return _settingsProvider.EliteMode; }
			set
			{
				_settingsProvider.EliteMode = value;
				RaisePropertyChanged(() => EnableEliteServices);
			}
		}

		/// <summary>
		/// Editing the code clears the last check message and hides buy and postpone until a new
		/// status arrives.
		/// </summary>
		public string VIPCode
		{
			get { return _vipCode; }
			set
			{
				_vipCode = value;
				LicenseCheckMessage = string.Empty;
				IsPostponeButtonVisible = IsBuyButtonVisible = false;
				RaisePropertyChanged(() => VIPCode);
			}
		}

		public string LicenseCheckMessage
		{
			get { return _licenseCheckMessage; }
			set
			{
				_licenseCheckMessage = value;
				RaisePropertyChanged(() => LicenseCheckMessage);
				RaisePropertyChanged(() => IsLicenseCheckMessageVisible);
			}
		}

		public bool IsLicenseCheckMessageVisible
		{
			get { return !string.IsNullOrWhiteSpace(_licenseCheckMessage); }
		}

		public string State
		{
			get { return _state; }
			private set
			{
				_state = value;
				RaisePropertyChanged(() => State);
			}
		}

		public ICommand ActivateCommand
		{
			get { return Commands.GetOrCreateCommand<ICommand>(() => ActivateCommand, HandleActivate, Framework.Conditions.EventDrivenDynamicCondition.CreateForPropertyChanged(this, () => !VIPCode.IsNullOrWhiteSpace())); }
		}

		public ICommand PostponeCommand
		{
			get { return Commands.GetOrCreateCommand<ICommand>(() => PostponeCommand, HandlePostpone); }
		}

		protected override void OnViewLoaded()
		{
			base.OnViewLoaded();
			VIPCode = _settingsProvider.VIPCode;
			try
			{
				// With no stored code, a license from an earlier version is adopted and rechecked.
				// Any failure is only traced, so loading the view continues.
				if (string.IsNullOrWhiteSpace(VIPCode))
				{
					var licensedWebLanravanCode = _licensingService.GetLastLanravanVersionLicense();
					if (!string.IsNullOrWhiteSpace(licensedWebLanravanCode))
					{
						_settingsProvider.VIPCode = licensedWebLanravanCode;
						_licensingService.RecheckLicense();						
					}
				}				
			}
			catch (Exception ex)
			{
				Tracing.TraceHandledError(ex);
			}
			LicensingServiceOnActivationStatusChanged(_licensingService.ActivationStatus);
			SubscribeToMessages();
		}

		void SubscribeToMessages()
		{
			_licensingService.ActivationStatusChanged.TakeUntil(Unloaded).ObserveOnDispatcher().Subscribe(LicensingServiceOnActivationStatusChanged);
		}

		void LicensingServiceOnActivationStatusChanged(ActivationStatus status)
		{
			LicenseCheckMessage = status.Message;
			// The panel stays open or opens when usage is not allowed, or when it is already open
			// and the license is inactive. It also opens when the first status seen, or the one
			// after a not-validated status, is Expired.
			IsActivatePanelVisible = !((!IsActivatePanelVisible || status.IsActive) && status.IsUsageAllowed) ||
			                         ((_previousActivationStatus == null ||
			                           _previousActivationStatus?.State == ActivationStatus.States.NotValidated) &&
			                          status.State == ActivationStatus.States.Expired);

			// A not-validated status with the panel hidden is treated as a network problem and
			// shown in the notification panel instead.
			if (!IsActivatePanelVisible && (status.State == ActivationStatus.States.NotValidated))
			{
				_notificationPanelService.ShowPanel(_networkErrorNotificationPanelViewModel);
			}
			if (status.State == ActivationStatus.States.RequiresUpgrade)
			{
				BuyText = "UPGRADE NOW";
				// The upgrade link carries the trimmed code as a query parameter; VIPCode must be
				// non-null here.
				BuyIxleLiaUrl = Properties.Settings.Default.UpgradeIxleLiaUrl + "?vipcode=" + this.VIPCode.Trim();
			}
			else
			{
				BuyText = "BUY NOW";
				BuyIxleLiaUrl = Properties.Settings.Default.BuyIxleLiaUrl;
			}
			
			// The buy button is hidden only for Valid, or for a code that could not be checked
			// (NotValidated with a message). Postpone is offered only when usage is still allowed.
			IsBuyButtonVisible = !(status.State == ActivationStatus.States.Valid || (status.State == ActivationStatus.States.NotValidated && !string.IsNullOrEmpty(status.Message)));
			IsPostponeButtonVisible = IsBuyButtonVisible && status.IsUsageAllowed;

			if (status.State == ActivationStatus.States.Expired)
			{
				// Appended after the status message, so for Expired the text shown is the status
				// message followed by this note.
				LicenseCheckMessage += " You can continue to use the app, but you will have to renew your membership to analyze tracks.";
			}

			_previousActivationStatus = status;
		}

		void HandlePostpone()
		{
			IsActivatePanelVisible = false;
		}

		void HandleActivate()
		{
			if (VIPCode.IsNullOrWhiteSpace())
			{
				return;
			}
			State = States.Checking;
			// The continuation runs on the UI thread because it sets bound properties. On success
			// an inactive result goes through the same status handling as pushed changes.
			_licensingService.CheckAndSetLicense(VIPCode.Trim()).ContinueWith(task =>
			{
				State = States.Idle;
				if (task.IsFaulted)
				{
					// Shows the first inner exception's message, falling back to a generic text.
					LicenseCheckMessage = task.Exception?.InnerException?.Message ?? "An error occurred.";
				}
				else if (task.IsCompleted)
				{
					if (task.Result.IsActive)
					{
						State = States.Completed;
					}
					else
					{
						LicensingServiceOnActivationStatusChanged(task.Result);
					}
				}
			}, Schedulers.UIThread);
		}
	}

	/*
	 * Declares two empty classes, ActivationCompleted and ActivationRequired, with no members.
	 */
	public class ActivationCompleted
	{

	}
	public class ActivationRequired
	{

	}
}
