using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using SetupUI.Framework.UI;
using Debug = System.Diagnostics.Debug;
using ErrorEventArgs = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs;
using Microsoft.Tools.WindowsInstallerXml;
using System.Windows;

namespace SetupUI
{
    public class Model : NotifyingObject
    {
        private const int UserCancelledBurnError = 1223;
        private const int UserCancelledMsiError = 1602;
        private readonly Bootstrapper _bootstrapper;
        private System.Windows.Threading.Dispatcher _dispatcher;
        private InstallState _state;
        private IntPtr _windowHandle;
        private int _progress;
        private string _message;
        private bool _cancellationRequested;
        private double _executeProgress;
        private double _cacheProgress;
        private object _gate = new object();
        private string _applyingAction;
        private bool _isRestartRequired;
        private bool _restartOnShutdown;

        public event EventHandler<UserInteractionEventArgs> UserInteractionRequired;

        private Dictionary<uint,string> _errorDictionary = new Dictionary<uint, string>
        {
            { 0x80072EE7, "We need to download some additional files, but there was a problem with your internet connection.\n\nPlease check that you are connected and try again." },
            { 0x80070490, "There was a problem verifying some additional files.\n\nTry moving this setup file into an empty folder, then run it again." },
            { 0x80070652, "There is another installer already running.\n\nPlease wait until it has finished, then try again." },
            {0x800700E8, "Your anti-virus software may be blocking installation."}
        };

        public Model(Bootstrapper bootstrapper)
        {
            _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        	_bootstrapper = bootstrapper;
            ApplyingAction = "";
        }
        
        protected virtual void OnUserInteractionRequired(UserInteractionEventArgs e)
        {
            var handler = UserInteractionRequired;
            if (handler != null) handler(this, e);
        }

        public Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Engine Engine { get { return _bootstrapper.Engine; } }

        public int Result { get; set; }

        public int Progress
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
                lock (_gate)
                {
                    _progress = value;
                }
                DispatcherSafeRaisePropertyChanged(() => Progress);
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

        public bool RestartOnShutdown
        {
            get
            {
                lock (_gate)
                {
                    return _restartOnShutdown;
                }
            }
            set
            {
                lock (_gate)
                {
                    _restartOnShutdown = value;
                }
            }
        }

        private void DispatcherSafeRaisePropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> expression)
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

        public string LogPath { get { return GetBootstrapperVariable("WixBundleLog"); } }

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
                lock (_gate)
                {
                    _state = value;
                }
                DispatcherSafeRaisePropertyChanged(() => State);
            }
        }

        public Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Command Command { get { return _bootstrapper.Command; } }

        public void Shutdown()
        {
            _dispatcher.InvokeShutdown();
        }

        public void Log(LogLevel level, string message)
        {
            Engine.Log(level, message);
        }
        
        public void Initialize()
        {
            Log(LogLevel.Verbose, "Begin");
            State = InstallState.Initializing;
            _bootstrapper.DetectBegin += HandleDetectBegin;
            _bootstrapper.DetectRelatedBundle += HandleDetectRelatedBundle;
            _bootstrapper.DetectComplete += HandleDetectComplete;
            _bootstrapper.PlanComplete += HandlePlanComplete;
            _bootstrapper.Progress += HandleProgress;
            _bootstrapper.CacheAcquireProgress += HandleCacheAquireProgress;
            _bootstrapper.ExecuteProgress += HandleExecuteProgress;
            _bootstrapper.Error += HandleError;
            _bootstrapper.ApplyComplete += HandleApplyComplete;
            _bootstrapper.ResolveSource += HandleResolveSource;
            _bootstrapper.ExecuteFilesInUse += HandleFilesInUse;
            _bootstrapper.RestartRequired += HandleRestartRequired;
            _bootstrapper.Shutdown += HandleShutdown;
            
            Engine.Detect();
        }
        
        private void HandleShutdown(object sender, ShutdownEventArgs e)
        {
            if (RestartOnShutdown)
            {
                e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Restart;
            }
        }

        private void HandleRestartRequired(object sender, RestartRequiredEventArgs e)
        {
        }
        
        private void HandleFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
            Log(LogLevel.Verbose, "Detected Files in Use: "+     string.Join(", ", e.Files.ToArray()));
        }

        private void HandleResolveSource(object sender, ResolveSourceEventArgs e)
        {
            if (System.IO.File.Exists(e.LocalSource) == false && string.IsNullOrEmpty(e.DownloadSource) == false)
            { 
                e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Download;   
            }
        }

        private void HandleApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
             Result = e.Status;

             if (State != PreApplyState)
             {
                 State = Framework.HResult.Succeeded(e.Status) ? InstallState.Applied : InstallState.Failed;
                 UpdateMessageIfFailed((uint)e.Status);
             }
             
             if (e.Restart == ApplyRestart.RestartRequired)
             {
                 IsRestartRequired = true;
             }
             
            if (Command.Display != Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full || (Command.Display == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Passive && !Framework.HResult.Succeeded(e.Status)))
             {
                 Shutdown();
             }
        }

        private void UpdateMessageIfFailed(uint status)
        {
            if (State == InstallState.Failed && string.IsNullOrEmpty(Message))
            {
                if(_errorDictionary.ContainsKey(status))
                {
                    Message = _errorDictionary[status] + string.Format("\n\n(Error code 0x{0:x})",status);    
                }
                else
                {
                    Message = string.Format("The error code is 0x{0:x} - sorry we can't be more helpful.", status);
                }
                
                Log(LogLevel.Verbose, "Updated Message: "+Message);
            }
            
        }

        private void HandleError(object sender, ErrorEventArgs e)
        {
        	bool cancellationRequested = false;
            lock (_gate)
            {
            	cancellationRequested = _cancellationRequested;
            }
            if(cancellationRequested)
            {
            	e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Cancel;	
            }
            else
            {
                if (State == InstallState.Applying)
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
                    var args = new UserInteractionEventArgs { Buttons=TranslateUIHintToButtons(e.UIHint), Message=e.ErrorMessage, Result=MessageBoxResult.None};
                    _dispatcher.Invoke(new Action(()=> OnUserInteractionRequired(args)));
                    	
            	    if((e.UIHint & 0xf) == (int)args.Buttons)
	        	    {
		        	    e.Result = args.Result;
		            } 
            	}
            	
            }
        }
        public void SetBootstrapperNumericVariable(string variable, int value)
        {
            Engine.NumericVariables[variable] = value;
        }
        
        public long GetBootstrapperNumericVariable(string variable)
        {
            return Engine.NumericVariables[variable];
        }

        private MessageBoxButton TranslateUIHintToButtons(int uiHint)
        {
            switch (uiHint & 0x0f)
            {
                case 0x00:
                    return MessageBoxButton.OK;
                case 0x01:
                    return MessageBoxButton.OKCancel;
                case 0x03:
                    return MessageBoxButton.YesNoCancel;
                case 0x04:
                    return MessageBoxButton.YesNo;
                default:
                    return MessageBoxButton.OK;
            }
        }

        private void ResetUIAfterCancellation()
        {
            lock (_gate)
            {
                _cacheProgress = 0;
                _executeProgress = 0;
            }
            Message = "";
            UpdateProgress();
            State = PreApplyState;
        }

        private void HandleExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            lock (_gate)
            {
            	_executeProgress = e.OverallPercentage;
            	UpdateProgress();
                ApplyProgressResult(e);
            }
        }

        private void UpdateProgress()
        {
            if (PreApplyState == InstallState.DetectedPresent)
            {
                Progress = (int) (_executeProgress);
            }
            else
            {
                Progress = (int)(_executeProgress + _cacheProgress)/2;    
            }
        }

        private void HandleCacheAquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
            lock (_gate)
            {
                _cacheProgress = e.OverallPercentage;
                UpdateProgress();
                ApplyProgressResult(e);
            }
        }

        private void HandleProgress(object sender, ProgressEventArgs e)
        {
            Progress = e.OverallPercentage;
            ApplyProgressResult(e);
        }

        private void ApplyProgressResult(ResultEventArgs e)
        {
            e.Result = _cancellationRequested ? Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Cancel : Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Ok;
        }

        private void HandlePlanComplete(object sender, PlanCompleteEventArgs e)
        {
        	if (Framework.HResult.Succeeded(e.Status))
        	{
                PreApplyState = State;
        		State = InstallState.Applying;
        		Engine.Apply(_windowHandle);
        	}
        	else
        	{
        		State = InstallState.Failed;
        	}
        }

        private InstallState PreApplyState 
        { 
            get; 
            set;
        }

		public string ApplyingAction
		{
		  get { return _applyingAction; }
		  set
		  {
			_applyingAction = value;
			RaisePropertyChanged(()=>ApplyingAction);
		  }	
		}

        public bool WasInstalled
        {
            get
            {
                return (this.PreApplyState == InstallState.DetectedAbsent) && (this.State == InstallState.Applied);
            }
        }

        private void HandleDetectComplete(object sender, DetectCompleteEventArgs e)
        {
           if (Command.Action == LaunchAction.Uninstall)
	        {
	            Log(LogLevel.Verbose, "Doing automatic uninstall");
	            Plan(LaunchAction.Uninstall);
	        }
            else if (!Framework.HResult.Succeeded(e.Status)) 
        	{
        		State = InstallState.Failed;
        	}
        }
        
        private void Plan(LaunchAction launchAction)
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
            ResetCancellation();
            Engine.Plan(launchAction);
        }

        private void HandleDetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            Log(LogLevel.Verbose, string.Format("Detected related bundle: {0}, Operation: {1}, Relation: {2}, Version: {3}", e.BundleTag, e.Operation, e.RelationType, e.Version));
            if (e.Operation == RelatedOperation.Downgrade)
            {
                State = InstallState.DetectedNewer;
            } else if (e.Operation == RelatedOperation.None)
            {
                State = InstallState.DetectedDifferentBuildWithSameVersion;
            }
            
        }

        private void HandleDetectBegin(object sender, DetectBeginEventArgs e)
        {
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

        private void ResetCancellation()
        {
            lock (_gate)
            {
                _cancellationRequested = false;
            }
        }
 		
        public void CancelCurrentAction()
        {
            lock (_gate)
            {
                _cancellationRequested = true;
            }
        }

        public string GetBootstrapperVariable(string variable)
        {
            return Engine.FormatString(Engine.StringVariables[variable]);
        }

        public void SetBootstrapperVariable(string variable, string value)
        {
            Engine.StringVariables[variable] = value;
        }
    }
}
