/*
 * Drives the installer engine for the setup UI. Initialize rejects 32-bit systems, attaches
 * handlers to the engine's detect, plan, cache, execute and apply events, then starts detection.
 * DoInstall, DoUninstall and DoRepair plan an action, and a successful plan is applied straight
 * away. Engine callbacks can arrive off the UI thread, so shared fields are read and written under
 * one lock, and change notifications are sent to the dispatcher captured at construction.
 * Cancellation is a flag set by the UI: progress and error handlers answer the engine with Cancel
 * while it is set, and the UI then returns to the state it had before applying.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using SetupUI.Framework;
using SetupUI.Framework.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Threading;

namespace SetupUI
{
	public class Model : NotifyingObject
	{
        /// <summary>
        /// Single lock guarding every field shared between engine callbacks and UI callers.
        /// </summary>
        private object _gate = new object();
        /// <summary>
        /// Maps an apply status to a plain-language message. Keys are unsigned, so
        /// UpdateMessageIfFailed casts the signed status before looking it up. Codes that are not
        /// listed get a generic message that shows the code.
        /// </summary>
        private Dictionary<uint, string> _errorDictionary = new Dictionary<uint, string>()
        {
            { 0x80072EE7, "We need to download some additional files, but there was a problem with your internet connection.\n\nPlease check that you are connected and try again." },
            { 0x80070490, "There was a problem verifying some additional files.\n\nTry moving this setup file into an empty folder, then run it again." },
            { 0x80070652, "There is another installer already running.\n\nPlease wait until it has finished, then try again." },
            { 0x800700E8, "Your anti-virus software may be blocking installation." }
        };

        /// <summary>
        /// Codes the engine reports when the user declines; while applying, HandleError treats
        /// either one as a cancellation instead of showing an error.
        /// </summary>
        private const int UserCancelledBurnError = 1223;
        private const int UserCancelledMsiError = 1602;

		private readonly Bootstrapper _bootstrapper;

		/// <summary>
		/// Dispatcher of the thread that built the model; notifications raised from other threads
		/// are posted to it.
		/// </summary>
		private Dispatcher _dispatcher;

		private InstallState _state;

        /// <summary>
        /// Owner window passed to Engine.Apply. The Do* methods store it before planning, because
        /// Apply is called later from HandlePlanComplete.
        /// </summary>
        private IntPtr _windowHandle;

		private double _progress;
		private string _message;

	    /// <summary>
	    /// Set by CancelCurrentAction and cleared by ResetCancellation; read by the progress and
	    /// error handlers to answer the engine.
	    /// </summary>
	    private bool _cancellationRequested;
	    /// <summary>
	    /// Percentages for the execute and cache stages, combined into Progress by UpdateProgress.
	    /// </summary>
	    private double _executeProgress;
	    private double _cacheProgress;

		private string _executingPackage = "";
		private string _acquiringPackage = "";
		private string _applyingAction;
	    private bool _isRestartRequired;
	    private bool _restartOnShutdown;
	    private double _acquiringPackageOverallPercentage;
		
		/// <summary>
		/// Apply phase count reported by the engine, kept at 1 or more; it picks the formula in
		/// UpdateProgress.
		/// </summary>
		private int _phaseCount = 1;

		/// <summary>
		/// Must be constructed on the UI thread, since it captures that thread's dispatcher.
		/// </summary>
		public Model(Bootstrapper bootstrapper)
		{
			_dispatcher = Dispatcher.CurrentDispatcher;
			_bootstrapper = bootstrapper;
			ApplyingAction = "";
		}

		public event EventHandler<UserInteractionEventArgs> UserInteractionRequired;
		protected virtual void OnUserInteractionRequired(UserInteractionEventArgs e)
		{
			// The handler is copied to a local first, so an unsubscribe between the null check and
			// the call cannot leave a null delegate to invoke.
			EventHandler<UserInteractionEventArgs> handler = UserInteractionRequired;
			if (handler != null) 
			{
				handler(this, e);
			}
		}
		
		public Engine Engine
		{
			get { return _bootstrapper.Engine; }
		}

		public int Result { get; set; }

		/// <summary>
		/// Combined apply progress; the setter raises a notification only when the value actually
		/// changes.
		/// </summary>
		public double Progress 
		{
			get
			{
				lock (_gate)
				{
					return _progress;
				}
			}
			set
			{
				double oldValue;
				lock (_gate)
				{
					oldValue = _progress;
					_progress = value;
				}
				if (_progress != oldValue)
				{
					DispatcherSafeRaisePropertyChanged(() => Progress);
				}
			}
		}

		public bool IsRestartRequired
		{
			get 
            {
                lock (_gate)
                {
                    return _isRestartRequired;
                }
            }
			set
			{
                lock (_gate)
			    {
                    _isRestartRequired = value;
                }
				DispatcherSafeRaisePropertyChanged(() => IsRestartRequired);
			}
		}

        /// <summary>
        /// Carries no change notification; HandleShutdown reads it to ask the engine for a restart.
        /// </summary>
        public bool RestartOnShutdown
        {
            get
            {
                lock(_gate)
                {
                    return _restartOnShutdown;
                }
            }

            set
            {
                lock(_gate)
                {
                    _restartOnShutdown = value;
                }
            }
        }

		public string ExecutingPackage
		{
			get 
            {
                lock (_gate)
                {
                    return _executingPackage;
                }
            }
			set
			{
                lock (_gate)
                {
                    _executingPackage = value;
                }
				DispatcherSafeRaisePropertyChanged(() => ExecutingPackage);
			}
		}

		public string AcquiringPackage
		{
			get
			{
                lock (_gate)
                {
                    return _acquiringPackage;
                }
			}

			set
			{
                lock (_gate)
                {
                    _acquiringPackage = value;
                }                
				DispatcherSafeRaisePropertyChanged(() => AcquiringPackage);
			}
		}

        public double AcquiringPackageOverallPercentage
        {
			get
			{
                lock (_gate)
                {
                    return _acquiringPackageOverallPercentage;
                }
			}

			set
			{
                lock (_gate)
                {
                    _acquiringPackageOverallPercentage = value;
                }                
				DispatcherSafeRaisePropertyChanged(() => AcquiringPackageOverallPercentage);
            }
        }

		/// <summary>
		/// On the UI thread the event is raised directly. Otherwise it is queued with BeginInvoke,
		/// so the engine thread does not wait for the UI.
		/// </summary>
		private void DispatcherSafeRaisePropertyChanged<T>(Expression<Func<T>> expression)
		{
			if (_dispatcher.CheckAccess())
			{
				RaisePropertyChanged(expression);
			}
			else
			{
				_dispatcher.BeginInvoke(new Action(() => RaisePropertyChanged(expression)));
			}
		}

		public string Message
		{
			get
			{
                lock (_gate)
                {
                    return _message;
                }
			}
			set
			{
                lock (_gate)
                {
                    _message = value;
                }                
				DispatcherSafeRaisePropertyChanged(() => Message);
			}
		}
		
		/// <summary>
		/// Log file path taken from the engine variable, with embedded variable references expanded
		/// by GetBootstrapperVariable.
		/// </summary>
		public string LogPath
		{
			get { return GetBootstrapperVariable("WixBundleLog"); }
		}
	    
		/// <summary>
		/// Only the engine handlers in this class change the state. Every set raises a
		/// notification, but only real transitions are logged.
		/// </summary>
		public InstallState State
		{
			get
			{
                lock (_gate)
                {
                    return _state;
                }
			}
			private set
			{
				InstallState oldValue;
                lock (_gate)
                {
                    oldValue = _state;
                    _state = value;
                }
				if (oldValue != value) {
					Engine.Log (LogLevel.Verbose, string.Format("State changed: {0} => {1}", oldValue.ToString(), value.ToString ()));	
				}

				DispatcherSafeRaisePropertyChanged(() => State);
			}
		}

		public Command Command
		{
			get { return _bootstrapper.Command; }
		}

		/// <summary>
		/// Stops the dispatcher loop the model was created on.
		/// </summary>
		public void Shutdown()
		{
		    _dispatcher.InvokeShutdown();
		}

		public void Log(LogLevel level, string message)
		{
			Engine.Log(level, message);
		}

		/// <summary>
		/// Must run before any Do* call, since the engine handlers are only attached here. On a
		/// 32-bit OS it returns before subscribing, so detection never starts and State stays
		/// PreconditionCheckFailed with Message set.
		/// </summary>
		public void Initialize()
		{
			Log(LogLevel.Verbose, "Begin");

			if (!Environment.Is64BitOperatingSystem)
			{
				State = InstallState.PreconditionCheckFailed;
				Log(LogLevel.Error, "Cannot continue: IxleLia 10 requires a 64-bit operating system.");
				Message = String.Format("IxleLia 10 requires a 64-bit operating system.");
				return;
			}

			State = InstallState.Initializing;

			_bootstrapper.DetectBegin += HandleDetectBegin;
			_bootstrapper.DetectRelatedBundle += HandleDetectRelatedBundle;
			_bootstrapper.DetectComplete += HandleDetectComplete;
			_bootstrapper.PlanComplete += HandlePlanComplete;
			_bootstrapper.Progress += HandleProgress;

			// Two handlers are attached to CacheAcquireProgress: this one updates combined
			// progress and the cancel answer, and HandleCacheAcquireProgress updates the
			// per-package percentage.
			_bootstrapper.CacheAcquireProgress += HandleCacheAquireProgress;
			_bootstrapper.ExecuteProgress += HandleExecuteProgress;
			_bootstrapper.Error += HandleError;
			_bootstrapper.ApplyComplete += HandleApplyComplete;
			_bootstrapper.ResolveSource += HandleResolveSource;
			_bootstrapper.ExecuteFilesInUse += HandleFilesInUse;
			_bootstrapper.RestartRequired += HandleRestartRequired;
			_bootstrapper.Shutdown += HandleShutdown;
			_bootstrapper.PlanRelatedBundle += HandlePlanRelatedBundle;

			_bootstrapper.ExecutePackageBegin += HandleExecutePackageBegin;
			_bootstrapper.ExecutePackageComplete += HandleExecutePackageComplete;

			_bootstrapper.CacheAcquireBegin += HandleCacheAcquireBegin;
			_bootstrapper.CacheAcquireComplete += HandleCacheAcquireComplete;
			_bootstrapper.CacheAcquireProgress += HandleCacheAcquireProgress;

			_bootstrapper.ApplyPhaseCount += HandleApplyPhaseCount;

		    // Detection results come back through HandleDetectBegin, HandleDetectRelatedBundle and
		    // HandleDetectComplete, in that order.
		    Engine.Detect();
		}

		private void HandleApplyPhaseCount(object sender, ApplyPhaseCountArgs e)
		{
			// Clamped so a reported count of 0 still uses the single-phase progress formula.
			_phaseCount = Math.Max(e.PhaseCount, 1);
		}

        private void HandleCacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
            AcquiringPackageOverallPercentage = e.OverallPercentage;
        }

        private void HandleCacheAcquireBegin(object sender, CacheAcquireBeginEventArgs e)
		{
			AcquiringPackageOverallPercentage = 0;
			// "Unknown" is shown when the engine supplies no package or container id.
			AcquiringPackage = String.IsNullOrEmpty(e.PackageOrContainerId) ? "Unknown" : e.PackageOrContainerId;
		}

		private void HandleCacheAcquireComplete(object sender, CacheAcquireCompleteEventArgs e)
		{
			AcquiringPackageOverallPercentage = 100;
			AcquiringPackage = "";
		}

		private void HandleExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
		{
			// Only packages that actually run are shown; a skipped package leaves the current name
			// in place.
			if (e.ShouldExecute)
				ExecutingPackage = e.PackageId;
		}

		private void HandleExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
		{
			ExecutingPackage = "";
		}

		void HandlePlanRelatedBundle(object sender, PlanRelatedBundleEventArgs e)
		{
			Log(LogLevel.Verbose, string.Format("Plan related bundle: {0}, State: {1}", e.BundleId, e.State));
            // Every related bundle is planned for removal, whatever state the engine proposed.
            e.State = RequestState.Absent;
		}

		void HandleShutdown(object sender, ShutdownEventArgs e)
		{
			// Asks the engine to restart the machine as it shuts down, but only when
			// RestartOnShutdown was set; otherwise the engine's default result stands.
			if(RestartOnShutdown)
			{
				e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Restart;
			}
		}

		void HandleRestartRequired(object sender, RestartRequiredEventArgs e)
		{
		}

		void HandleFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
		{
			Log(LogLevel.Verbose, "Detected Files in Use: "+string.Join(", ",e.Files.ToArray()));
		}

		void HandleResolveSource(object sender, ResolveSourceEventArgs e)
		{
			// Local source found, offline install
			if (File.Exists (e.LocalSource))
				return;
			// If download source is empty => do not try to resolve any thing
			if (String.IsNullOrEmpty (e.DownloadSource))
				return;
			
			// No local or missing source, proceed to download
			e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Download; 
		}

		void HandleApplyComplete(object sender, ApplyCompleteEventArgs e)
		{
			// The raw status is kept in Result. When State already equals PreApplyState, a
			// cancellation has reset the UI, so state and message are left alone while restart and
			// shutdown handling still run.
			Result = e.Status;
			Log(LogLevel.Verbose, string.Format("Apply complete: Status 0x{0:x}, State :  {1}", e.Status, State.ToString ()));

		    if (State != PreApplyState)
		    {
                // These two statuses are treated as a cancellation: the UI returns to its
                // pre-apply state and no failure message is shown.
                if (e.Status == unchecked((int)0x800704C7) || e.Status == unchecked((int)0x80070642))
                {
                    Log(LogLevel.Verbose, "Operation cancelled");
                    ResetUIAfterCancellation();
                }
                else
                {
                    // Any non-negative status counts as success, per HResult.Succeeded.
                    State = HResult.Succeeded(e.Status) ? InstallState.Applied : InstallState.Failed;
                    Log(LogLevel.Verbose, String.Format("Final state : {0}", State.ToString()));

                    // The cast reinterprets the bits to match the dictionary keys, e.g. status
                    // -2147012889 becomes 0x80072EE7.
                    UpdateMessageIfFailed((uint)e.Status);
                }
            }

            if( e.Restart == ApplyRestart.RestartRequired )
            {
                Log(LogLevel.Verbose, "Restart required");
                IsRestartRequired = true;
            }

		    // Outside full display mode the model shuts down once the apply finishes; in full mode
		    // the window stays open to show the outcome.
		    if (Command.Display != Display.Full || (Command.Display == Display.Passive && !HResult.Succeeded(e.Status)))
		    {
		        Shutdown();
		    }
		}

	    private void UpdateMessageIfFailed(uint status)
	    {
	        // Only an empty message is replaced, so text already set by HandleError is kept. A
	        // known code produces its text followed by "(Error code 0x80070652)", and other codes
	        // produce the generic line.
	        if (State == InstallState.Failed && String.IsNullOrEmpty(Message))
	        {
	            if (_errorDictionary.ContainsKey(status))
	            {
	                Message = _errorDictionary[status] + $"\n\n(Error code 0x{status:x})";
	            }
	            else
	            {
	                Message = $"The error code is 0x{status:x} - sorry we can't be more helpful.";
	            }

                Log(LogLevel.Verbose, "Updated Message: " + Message);
            }
	    }

	    /// <summary>
	    /// Checks run in order: a pending cancel request wins, then user-cancel codes during apply,
	    /// then proxy or server authentication errors, which are silently retried. Any other error
	    /// is shown to the user through UserInteractionRequired.
	    /// </summary>
	    void HandleError(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
		{
		    bool cancel;
		    lock (_gate)
		    {
		        cancel = _cancellationRequested;
		    }

		    if (cancel)
		    {
		        e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Cancel;
		        return;
		    }

            if( State is InstallState && State == InstallState.Applying)
            {
                if (e.ErrorCode == UserCancelledBurnError || e.ErrorCode == UserCancelledMsiError)
                {
                    ResetUIAfterCancellation();
                    return;
                }
            }

            Message = e.ErrorMessage;

		    if (ErrorType.HttpServerAuthentication == e.ErrorType || ErrorType.HttpProxyAuthentication == e.ErrorType)
		    {
		        e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.TryAgain;
		    }
		    else
		    {
                var args = new UserInteractionEventArgs
                {
                    Buttons = TranslateUIHintToButtons(e.UIHint),
                    Message = e.ErrorMessage,
                    Result = MessageBoxResult.None
                };

                // Invoke blocks this engine thread until the UI handler returns, so args.Result
                // holds the user's choice when it is read below.
                _dispatcher.Invoke(new Action(() => OnUserInteractionRequired(args)));

		        // The user's answer is passed back only when the buttons shown match the hint. For
		        // hint 2 the low nibble is 2 but OK (0) was shown, so the engine's default result
		        // is left unchanged.
		        if ((e.UIHint & 0x000F) == (int) args.Buttons)
		        {
		            e.Result = (Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result)args.Result;
		        }
            }
		}

		public void SetBootstrapperNumericVariable(string variable, int value)
		{
			Engine.NumericVariables[variable] = value;
		}

	    public long GetBootstrapperNumericVariable(string variable)
	    {
            return  Engine.NumericVariables[variable];
        }

		/// <summary>
		/// Uses only the low four bits. Values 0, 1, 3 and 4 map to the button sets with the same
		/// numeric values, and anything else shows OK.
		/// </summary>
		private MessageBoxButton TranslateUIHintToButtons(int uiHint)
		{
			switch (uiHint & 0x000F)
			{
			case 0:
				return MessageBoxButton.OK;
			case 1:
				return MessageBoxButton.OKCancel;
			case 3:
				return MessageBoxButton.YesNoCancel;
			case 4:
				return MessageBoxButton.YesNo;
			}
			return MessageBoxButton.OK;
		}

        /// <summary>
        /// Zeroes both stage percentages, clears the cancel flag and the message, recomputes
        /// progress, and restores the state recorded before the apply.
        /// </summary>
        private void ResetUIAfterCancellation()
		{
		    lock (_gate)
		    {
		        _cacheProgress = 0;
		        _executeProgress = 0;
		    }

		    ResetCancellation();
		    Message = "";
		    UpdateProgress();
		    State = PreApplyState;
		}

		void HandleExecuteProgress(object sender, ExecuteProgressEventArgs e)
		{
		    // Holding the lock keeps the stage values and the cancel flag consistent while
		    // progress is recomputed and the engine is answered.
		    lock (_gate)
		    {
		        _executeProgress = e.OverallPercentage;
		        UpdateProgress();
		        ApplyProgressResult(e);
		    }
		}

        /// <summary>
        /// The progress handlers call this under the lock. With one phase the two stages are
        /// summed, capped at 100 for an engine that never reported the phase count. Otherwise
        /// caching is weighted 20% and executing 80%, e.g. cache 100 and execute 50 gives
        /// 20 + 40 = 60.
        /// </summary>
        void UpdateProgress()
        {
            if (_phaseCount == 1)
            {
                Progress = Math.Min(_cacheProgress + _executeProgress, 100);
            }
            else
            {
                Progress = 0.2 * _cacheProgress + 0.8 * _executeProgress;
            }
        }

		void HandleCacheAquireProgress(object sender, CacheAcquireProgressEventArgs e)
		{
		    lock (_gate)
		    {
		        _cacheProgress = e.OverallPercentage;
		        UpdateProgress();
		        ApplyProgressResult(e);
		    }
		}

		void HandleProgress(object sender, ProgressEventArgs e)
		{
			ApplyProgressResult(e);
		}

	    /// <summary>
	    /// Answering Cancel to a progress callback is how a cancel request reaches the engine; Ok
	    /// lets it continue.
	    /// </summary>
	    void ApplyProgressResult(ResultEventArgs e)
	    {
	        e.Result = _cancellationRequested ? Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Cancel : Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Ok;
	    }

	    void HandlePlanComplete(object sender, PlanCompleteEventArgs e)
		{
            if (HResult.Succeeded(e.Status) )
            {
                // The pre-apply state is captured only when not already applying, so re-planning
                // during an apply keeps the original state for cancellation and WasInstalled.
                if (State != InstallState.Applying)
                {
                    PreApplyState = State;
                }

				State = InstallState.Applying;
				// The apply starts immediately, using the window handle stored by the Do* method
				// that requested the plan.
				Engine.Apply(_windowHandle);
            }
            else
            {
                State = InstallState.Failed;
            }
		}

	    /// <summary>
	    /// State seen before the last apply began; cancellation returns to it, and WasInstalled
	    /// compares against it.
	    /// </summary>
	    private InstallState PreApplyState { get; set; }

		/// <summary>
		/// Label for the planned action, set by Plan; unlike the other properties it uses no lock
		/// and raises its notification directly.
		/// </summary>
		public string ApplyingAction
		{
			get
			{
				return _applyingAction;
			}
			set
			{
				_applyingAction = value;
				RaisePropertyChanged(() => ApplyingAction);
			}
		}

	    public bool WasInstalled
	    {
	        get
	        {
	            // True only when detection found nothing installed and the apply then succeeded.
	            return PreApplyState == InstallState.DetectedAbsent 
                    && State == InstallState.Applied;
	        }
	    }

		void HandleDetectComplete(object sender, DetectCompleteEventArgs e)
		{
			Log(LogLevel.Verbose, string.Format("DetectComplete : Code {0}", (int)Command.Action));

			// A command-line uninstall is planned straight away, before the detection status is
			// checked. Without the full UI nobody clicks Install or Repair, so a successful
			// detection plans the command-line action; with it the state set by the earlier detect
			// handlers stays until the UI calls a Do* method.
			if (Command.Action == LaunchAction.Uninstall)
			{
				Log(LogLevel.Verbose, "Doing automatic uninstall");
					
				Plan(LaunchAction.Uninstall);
				return;
			}

			if (!HResult.Succeeded(e.Status))
			{
				State = InstallState.Failed;
				return;
			}

			if (Command.Display != Display.Full && (Command.Action == LaunchAction.Install || Command.Action == LaunchAction.Repair))
			{
				Plan(Command.Action);
			}
		}

		void Plan(LaunchAction launchAction)
		{
			switch(launchAction)
			{
			case LaunchAction.Uninstall:
				ApplyingAction = "Uninstalling";
				break;
			case LaunchAction.Install:
				ApplyingAction = "Installing";
				break;
			case LaunchAction.Modify:
				ApplyingAction = "Modifying";
				break;
			case LaunchAction.Repair:
				ApplyingAction = "Repairing";
				break;
			case LaunchAction.UpdateReplace:
			case LaunchAction.UpdateReplaceEmbedded:
				ApplyingAction = "Updating";
				break;
			default:
				ApplyingAction = "";
				break;
			}
            // Clearing a leftover cancel request keeps the new plan from being cancelled at its
            // first progress callback; planning continues in HandlePlanComplete.
            ResetCancellation();
			Engine.Plan(launchAction);
		}

		void HandleDetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
		{
			Log(LogLevel.Verbose, string.Format ("Detected related bundle: {0}, Operation: {1}, Relation: {2}, Version: {3}", e.BundleTag, e.Operation, e.RelationType, e.Version));

		    // This runs after HandleDetectBegin, so it overrides DetectedPresent or
		    // DetectedAbsent; other operations leave that state as it was.
		    if( e.Operation == RelatedOperation.Downgrade )
		    {
                // When a newer version is installed, we get this event, so go to DetectedNewer state
                State = InstallState.DetectedNewer;
            }
		    else if (e.Operation == RelatedOperation.None)
		    {
		        // When downgraded on another build of the same major version installed, we get this event without the Operation == Downgrade
		        State = InstallState.DetectedDifferentBuildWithSameVersion;
            }
        }

		void HandleDetectBegin(object sender, DetectBeginEventArgs e)
		{
		    // The first detection callback sets the baseline state from whether the bundle is
		    // already installed.
		    State = e.Installed ? InstallState.DetectedPresent : InstallState.DetectedAbsent;
		}

		public void DoInstall(IntPtr windowHandle)
		{
			_windowHandle = windowHandle;
			Plan(LaunchAction.Install);
		}

		public void DoUninstall(IntPtr windowHandle)
		{
			_windowHandle = windowHandle;
			Plan(LaunchAction.Uninstall);
		}

		public void DoRepair(IntPtr windowHandle)
		{
		    ResetCancellation();
            _windowHandle = windowHandle;
			Plan(LaunchAction.Repair);
		}

        void ResetCancellation()
	    {
            lock (_gate)
            {
                _cancellationRequested = false;
            }

	        DispatcherSafeRaisePropertyChanged(() => IsCancelling);
        }

	    /// <summary>
	    /// Only raises the flag; the engine is stopped the next time it calls a progress or error
	    /// handler.
	    /// </summary>
	    public void CancelCurrentAction()
	    {
            lock (_gate)
            {
                _cancellationRequested = true;
            }

	        DispatcherSafeRaisePropertyChanged(() => IsCancelling);
        }

	    public bool IsCancelling
	    {
	        get
	        {
                lock (_gate)
                {
                    return _cancellationRequested;
                }
            }
	    }

	    public string GetBootstrapperVariable(string variable)
		{
			// Engine.FormatString expands variable references in the stored value before it is
			// returned.
			return Engine.FormatString(Engine.StringVariables[variable]); 
		}

		public void SetBootstrapperVariable(string variable, string value)
		{
			Engine.StringVariables[variable] = value;
		}
	}
}
