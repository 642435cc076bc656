/*
 * Backs the setup wizard window by turning the install model's state into bindable flags, texts
 * and commands. Each command is enabled by a condition over the model's state, or over this view
 * model for Install, and the handlers pass the user's choice to the model's install, repair,
 * uninstall and cancel operations along with the window handle. Model property changes are caught
 * in one handler and re-raised as change notifications for every view-model property derived from
 * them. Closing is not done here: the handlers raise CloseRequested and leave it to the window.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using SetupUI.Framework.Conditions;
using SetupUI.Framework.UI;

namespace SetupUI
{
	//------------------------------------------------------------------------------
	public class MainWindowViewModel : ViewModel
	{
		//------------------------------------------------------------------------------
		public event EventHandler CloseRequested;


		//------------------------------------------------------------------------------
		public IntPtr WindowHandle { get; set; }

		//------------------------------------------------------------------------------
		public ICommand Exit { get
			{
				// Exit is enabled in every state except Applying, so the window cannot be closed
				// through this command while packages are being applied.
				return Commands.GetOrCreateCommand(() => Exit, HandleExit, EventDrivenDynamicCondition.CreateForPropertyChanged(
					_model,
					() => (_model.State != InstallState.Applying)
					));
			}
		}

		//------------------------------------------------------------------------------
		public bool LicenseTermsAccepted { get { return _licenseTermsAccepted; }
			set
			{
				_licenseTermsAccepted = value;
				RaisePropertyChanged(() => LicenseTermsAccepted);
			}
		}

		//------------------------------------------------------------------------------
		public bool PrivacyTermsAccepted { get { return _privacyTermsAccepted; }
			set
			{
				_privacyTermsAccepted = value;
				RaisePropertyChanged(() => PrivacyTermsAccepted);
			}
		}


		//------------------------------------------------------------------------------
		public ICommand LaunchApplication
		{
			// Launch is offered only after a successful install that needs no reboot; when a
			// restart is required the RestartWindows command is offered instead.
			get { return Commands.GetOrCreateCommand(() => LaunchApplication, HandleLaunchApplication, 
				EventDrivenDynamicCondition.CreateForPropertyChanged(_model, 
					() => (_model.WasInstalled && !_model.IsRestartRequired)));
			}
		}

		//------------------------------------------------------------------------------
		public ICommand RestartWindows
		{
			get { return Commands.GetOrCreateCommand(() => RestartWindows, HandleRestartWindows,
				EventDrivenDynamicCondition.CreateForPropertyChanged(_model,
					() => (_model.IsRestartRequired)));
			}
		}

		//------------------------------------------------------------------------------
		private void HandleRestartWindows()
		{
			// The flag is set on the model before the close request so that it is already in place
			// when the window shuts down.
			_model.RestartOnShutdown = true;
			OnCloseRequested();
		}

		//------------------------------------------------------------------------------
		public bool IsRestartRequired
		{
			get
			{
				return _model.IsRestartRequired;
			}
		}
		//------------------------------------------------------------------------------
		private void HandleLaunchApplication()
		{
			// The per-user key is tried first and the machine-wide key only as a fallback; a
			// registry value counts only if it is non-empty and names a file that exists on disk.
			string path = Registry.GetValue("HKEY_CURRENT_USER\\Software\\IxleLia\\IxleLia 10", "Path", "") as string;
			if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path)) { 
				path = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\IxleLia\\IxleLia 10", "Path", "") as string;
				if(string.IsNullOrEmpty(path) || !System.IO.File.Exists(path)) {
					_dialogService.ShowError("Oops - we can't find IxleLia", MessageBoxButton.OK);
					return;
				}
			}

			try
			{
			Process.Start(path)?.Dispose();
			// The model is shut down only after Process.Start has returned, so the installer keeps
			// running when the start throws.
			_model.Shutdown();
			}
			catch {
			}
		}

		//------------------------------------------------------------------------------
		private void HandleExit()
		{
			OnCloseRequested();
		}


		//------------------------------------------------------------------------------
		public bool IsAlreadyInstalled
		{
			get
			{
				// The same two detected states enable Uninstall and Repair below, so this flag
				// matches whether those commands can run.
				return _model.State == InstallState.DetectedPresent || _model.State == InstallState.DetectedDifferentBuildWithSameVersion;
			}
		}


		//------------------------------------------------------------------------------
		public bool AreInstallOptionsVisible
		{
			get
			{
				// Equals IsInstallVisible with the advanced panel closed, so the basic install
				// options and the advanced options are never shown together.
				return (_model.State == InstallState.DetectedAbsent || _model.State == InstallState.DetectedNewer) && !IsAdvancedOptionsShowing;
			}
		}


		//------------------------------------------------------------------------------
		public bool IsProgressVisible
		{
			get
			{
				return (_model.State == InstallState.Applying);
			}
		}


		//------------------------------------------------------------------------------
		public bool IsComplete
		{
			get
			{
				return _model.State == InstallState.Applied;
			}
		}


		//------------------------------------------------------------------------------
		public bool IsError
		{
			get
			{
				return (_model.State == InstallState.Failed || _model.State == InstallState.PreconditionCheckFailed);
			}
		}


		//------------------------------------------------------------------------------
		public string ErrorTitle
		{
			get
			{
				// PreconditionCheckFailed gets its own title; every other error state, which
				// IsError limits to Failed, gets the generic one.
				return _model.State == InstallState.PreconditionCheckFailed ? "Installation cannot continue" : "Something went wrong";
			}
		}


		//------------------------------------------------------------------------------
		public string Message
		{
			get
			{
				return _model.Message;
			}
		}


		//------------------------------------------------------------------------------
		public bool WasInstalled
		{
			get
			{
				return _model.WasInstalled;
			}
		}


		//------------------------------------------------------------------------------
		public ICommand Cancel
		{
			get
			{
				// Enabled only while applying and not already cancelling, so a second cancel
				// request cannot be sent once the model is cancelling.
				return Commands.GetOrCreateCommand(() => Cancel, HandleCancel,
					EventDrivenDynamicCondition.CreateForPropertyChanged(_model, () => (_model.State == InstallState.Applying && !_model.IsCancelling)));
			}
		}


		//------------------------------------------------------------------------------
		public bool IsCancelling
		{
			get
			{
				return _model.IsCancelling;
			}
		}


		//------------------------------------------------------------------------------
		public ICommand Install
		{
			get
			{
				// The condition watches this view model rather than the model, because the licence
				// and privacy flags raise change events here; model State changes also reach it,
				// as HandleModelPropertyChanged re-raises the state-derived properties on this
				// object.
				return Commands.GetOrCreateCommand(() => Install, HandleInstall,
					EventDrivenDynamicCondition.CreateForPropertyChanged(this, () => ((_model.State == InstallState.DetectedAbsent || _model.State == InstallState.DetectedNewer)
							&& LicenseTermsAccepted && PrivacyTermsAccepted)));
			}
		}


		//------------------------------------------------------------------------------
		public ICommand Uninstall
		{
			get
			{
				return Commands.GetOrCreateCommand(() => Uninstall, HandleUninstall,
					EventDrivenDynamicCondition.CreateForPropertyChanged(_model, () => (_model.State == InstallState.DetectedPresent || _model.State == InstallState.DetectedDifferentBuildWithSameVersion)));
			}
		}


		//------------------------------------------------------------------------------
		public ICommand Repair
		{
			get
			{
				return Commands.GetOrCreateCommand(() => Repair, HandleRepair,
					EventDrivenDynamicCondition.CreateForPropertyChanged(_model, () => (_model.State == InstallState.DetectedPresent || _model.State == InstallState.DetectedDifferentBuildWithSameVersion)));
			}
		}


		//------------------------------------------------------------------------------
		public ICommand ShowLogFile
		{
			get
			{
				return Commands.GetOrCreateCommand(() => ShowLogFile, HandleShowLog);
			}
		}


		//------------------------------------------------------------------------------
		private void HandleShowLog()
		{
			// Explorer's /select switch opens the folder holding the log with the log file itself
			// highlighted.
			string args = string.Format("/select, \"{0}\"", _model.LogPath);

			Process.Start("explorer.exe", args)?.Dispose();
		}


		//------------------------------------------------------------------------------
		public string ApplyAction
		{
			get
			{
				return _model.ApplyingAction;
			}
		}


		//------------------------------------------------------------------------------
		public string ProgressText
		{
			get
			{
				// A package being downloaded takes priority; a known package id is swapped for a
				// readable framework name before the percentage is appended, giving text such as
				// "Downloading .Net Framework : 40 %.".
				string component = _model.AcquiringPackage;
				if(component != "")
				{
					if (component == "NetFx472Redist")
						component = ".Net Framework";

					return $"Downloading {component} : {_model.AcquiringPackageOverallPercentage} %.";
				}
				// With no download under way, only execution of the framework package produces a
				// message; any other state gives an empty string.
				if (_model.ExecutingPackage == "NetFx472Redist")
					return $"Updating .Net framework, this could take a few minutes...";

				return "";
			}
		}


		//------------------------------------------------------------------------------
		public string InstallationMessage
		{
			get
			{
				string message = "";
				// The result, including an empty message, is cached in the field, so the registry
				// is read and logged only on the first access.
				if (_installationMessage == null)
				{
					// check if we need to install the new framework
					var val = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\NET Framework Setup\NDP\v4\Full", "Release", "");
					_model.Log(LogLevel.Verbose, "Framework detection value: "+val);
					if (val != null)
					{
						// The framework message appears when the release number is missing or below
						// 461808, the first release of .NET Framework 4.7.2 (the NetFx472Redist package).
						if (!(val is int release) || release < 461808)
						{
							message = "A new version of the .NET Framework will be downloaded and installed. This could take several minutes.";
						}
					}
					_installationMessage = message;
				}
				return _installationMessage;
			}
		}



		//------------------------------------------------------------------------------
		public string ProductName
		{
			get
			{
				return "IxleLia";
			}
		}


		//------------------------------------------------------------------------------
		public string WindowTitle
		{
			get
			{
				return "IxleLia Setup";
			}
		}


		//------------------------------------------------------------------------------
		public bool CreateDesktopShortcut
		{
			get
			{
				// The checkbox is stored as a numeric bootstrapper variable, 1 for checked and 0
				// for unchecked; any positive value reads back as true.
				return _model.GetBootstrapperNumericVariable("CreateDesktopShortcut") > 0;
			}
			set
			{
				_model.SetBootstrapperNumericVariable("CreateDesktopShortcut", value ? 1 : 0);
				RaisePropertyChanged(() => CreateDesktopShortcut);
			}
		}


		//------------------------------------------------------------------------------
		public string InstallFolder
		{
			get
			{
				// The folder lives in the bootstrapper variable rather than a field, so the chosen
				// path is the one the install uses.
				return _model.GetBootstrapperVariable("InstallFolder");
			}
			set
			{
				_model.SetBootstrapperVariable("InstallFolder", value);
				RaisePropertyChanged(() => InstallFolder);
			}
		}


		//------------------------------------------------------------------------------
		public ICommand BrowseForFolder
		{
			get
			{
				return Commands.GetOrCreateCommand(() => BrowseForFolder, HandleBrowseForFolder);
			}
		}


		//------------------------------------------------------------------------------
		private void HandleBrowseForFolder()
		{
			// The current folder seeds the dialog, and a chosen path is assigned through the
			// InstallFolder setter so the bootstrapper variable and the binding are both updated.
			_dialogService.ShowChooseFolderDialog(
				dialogTitle: "Choose Installation Folder",
				showNewFolderButton: true,
				initialFolder: InstallFolder).WhenHasValue(path =>
				{
					InstallFolder = path;
				});
		}


		//------------------------------------------------------------------------------
		public bool IsAdvancedOptionsShowing
		{
			get
			{
				return _isAdvancedOptionsShowing;
			}
			private set
			{
				_isAdvancedOptionsShowing = value;
				RaisePropertyChanged(() => IsAdvancedOptionsShowing);
				// AreInstallOptionsVisible depends on this flag, so it is raised as well or the
				// basic options would keep their old visibility.
				RaisePropertyChanged(() => AreInstallOptionsVisible);
			}
		}


		//------------------------------------------------------------------------------
		public ICommand ShowAdvancedOptions
		{
			get
			{
				return Commands.GetOrCreateCommand(() => ShowAdvancedOptions, () => { IsAdvancedOptionsShowing = true; });
			}
		}


		//------------------------------------------------------------------------------
		public ICommand HideAdvancedOptions
		{
			get
			{
				return Commands.GetOrCreateCommand(() => HideAdvancedOptions, () => { IsAdvancedOptionsShowing = false; });
			}
		}


		//------------------------------------------------------------------------------
		public bool IsInstallVisible
		{
			get
			{
				return (_model.State == InstallState.DetectedAbsent || _model.State == InstallState.DetectedNewer);
			}
		}


		//------------------------------------------------------------------------------
		public int Progress
		{
			get
			{
				double progress = _model.Progress;
				// Values strictly between 0 and 100 are bent by a power of 1.5 so the bar moves
				// slowly early and faster near the end: 25 becomes 100 * 0.25^1.5 = 12.5, shown as
				// 12, and 64 becomes 51; 0 and 100 pass through unchanged before truncation to
				// int.
				if(progress > 0 && progress < 100)
					progress = 100 * Math.Pow(progress / 100, 1.5);
				return (int)progress;
			}
		}


		//------------------------------------------------------------------------------
		public ICommand ShowLicenseAgreement
		{
			get
			{
				return Commands.GetOrCreateCommand(() => ShowLicenseAgreement, HandleShowLicenseAgreement);
			}
		}

		//------------------------------------------------------------------------------
		public ICommand ShowPrivacyPolicy
		{
			get
			{
				return Commands.GetOrCreateCommand(() => ShowPrivacyPolicy, HandleShowPrivacyPolicy);
			}
		}

		//------------------------------------------------------------------------------
		private void HandleShowLicenseAgreement()
		{
			var license = new LicenseDialog();
			// The licence text is shown in a dialog through the dialog service rather than in the
			// main window.
			_dialogService.ShowDialog(license);
		}

		private void HandleShowPrivacyPolicy()
		{
			Process.Start("https://ixlelia.com/privacy-policy/")?.Dispose();
		}

		//------------------------------------------------------------------------------
		public MainWindowViewModel(Model model, IDialogService dialogService)
		{
			_model = model;
			// The view model subscribes for its whole lifetime; both handlers below depend on
			// these subscriptions to keep the UI in step with the model.
			_model.PropertyChanged += this.HandleModelPropertyChanged;
			_model.UserInteractionRequired += this.HandleUserInteractionRequired;

			this._dialogService = dialogService;
		}

		//------------------------------------------------------------------------------
		private void HandleUserInteractionRequired(object sender, UserInteractionEventArgs e)
		{
			// The dialog result is written back into the event args, so the model code that raised
			// the event reads the user's answer once the handler returns.
			e.Result = _dialogService.ShowError(e.Message, e.Buttons);
		}


		//------------------------------------------------------------------------------
		private void HandleModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Maps each model property name to the view-model properties computed from it; a model
			// property missing from this switch gives the UI no update for the properties that
			// depend on it.
			switch (e.PropertyName)
			{
				case "Progress":
					RaisePropertyChanged("Progress");
					break;
				// A state change can alter every visibility flag, the error title and the progress
				// text, so all of them are raised together.
				case "State":
					RaisePropertyChanged(() => IsInstallVisible);
					RaisePropertyChanged(() => IsAlreadyInstalled);
					RaisePropertyChanged(() => IsProgressVisible);
					RaisePropertyChanged(() => AreInstallOptionsVisible);
					RaisePropertyChanged(() => IsComplete);
					RaisePropertyChanged(() => WasInstalled);
					RaisePropertyChanged(() => IsError);
					RaisePropertyChanged(() => ErrorTitle);
					RaisePropertyChanged(() => ProgressText);
					break;
				case "Message":
					RaisePropertyChanged(() => Message);
					RaisePropertyChanged(() => ProgressText);
					break;
				case "ApplyingAction":
					RaisePropertyChanged(() => ApplyAction);
					RaisePropertyChanged(() => ProgressText);
					break;
				case "IsRestartRequired":
					RaisePropertyChanged(() => IsRestartRequired);
					RaisePropertyChanged(() => ProgressText);
					break;
				case "IsCancelling":
					RaisePropertyChanged(() => IsCancelling);
					break;
				case "ExecutingPackage":
					RaisePropertyChanged(() => ProgressText);
					// Progress is raised here too, so the bar is redrawn when execution moves to
					// another package.
					RaisePropertyChanged("Progress");

					break;
				case "AcquiringPackage":
				// Both the package name and its percentage feed ProgressText, so either change
				// refreshes it.
				case "AcquiringPackageOverallPercentage":
					RaisePropertyChanged(() => ProgressText);
					break;
			}


		}


		//------------------------------------------------------------------------------
		private void HandleRepair()
		{
			if (this.CheckAlreadyRunning())
				return;

			_model.DoRepair(WindowHandle);
		}


		//------------------------------------------------------------------------------
		private void HandleUninstall()
		{
			if (this.CheckAlreadyRunning())
				return;

			_model.DoUninstall(WindowHandle);
		}


		//------------------------------------------------------------------------------
		private void HandleInstall()
		{
			if (this.CheckAlreadyRunning())
				return;

			// Installing over a newer detected version requires an explicit Yes; any other answer
			// leaves the state untouched and starts nothing.
			if (_model.State == InstallState.DetectedNewer && MessageBox.Show(
				string.Format("A newer version of {0} is already installed.\r\n\r\nAre you sure you want to proceed?", ProductName),
				WindowTitle, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
			{
				return;
			}

			// The advanced panel is closed before the install starts so that
			// AreInstallOptionsVisible is recalculated.
			this.IsAdvancedOptionsShowing = false;
			_model.DoInstall(WindowHandle);
		}


		//------------------------------------------------------------------------------
		private void HandleCancel()
		{
			// Cancelling is handed to the model, and its IsCancelling change disables this command
			// through the Cancel condition.
			_model.CancelCurrentAction();
		}


		//------------------------------------------------------------------------------
		private bool CheckAlreadyRunning()
		{
			return false;
		}


		//------------------------------------------------------------------------------
		protected virtual void OnCloseRequested()
		{
			// The null check skips raising when nobody has subscribed, for example before the
			// window attaches its handler.
			if (CloseRequested != null)
				CloseRequested(this, EventArgs.Empty);
		}

		//------------------------------------------------------------------------------
		private readonly Model _model;
		private readonly IDialogService _dialogService;
		private bool _licenseTermsAccepted;
		private bool _privacyTermsAccepted;
		private string _applyAction;
		private bool _isAdvancedOptionsShowing;
		private string _installationMessage;
	}
}
