/*
 * Starts the desktop application as a single instance and routes every unhandled exception,
 * whether from the dispatcher, the AppDomain, unobserved tasks or the audio engine, into one crash
 * path that logs it, reports it and shows a dialog on its own thread. OnStartup runs in a fixed
 * order: it checks the named mutex, prepares the data and temp folders and the database watcher,
 * merges the branding dictionary, builds the Autofac container, migrates settings, creates the
 * shared task schedulers, runs the ordered initialisation tasks and then shows the main window.
 * Closing the main window broadcasts a shutdown message and queues the cleanup that stops the
 * audio core and the export writers before the explicit Shutdown call. The container, the
 * messenger and the crash flag are instance state shared across these steps. Helper types supply
 * the version, platform, branded product name, file extension lists and the application exception
 * type.
 */
namespace IxleLia
{
    using Autofac;
    using Autofac.Features.Metadata;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Resources;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Threading.Tasks.Schedulers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using IxleLia.Audio.Pioneer;
    using IxleLia.Audio.Traktor;
    using IxleLia.CuePointDev;
    using IxleLia.Data;
    using IxleLia.Domain;
    using IxleLia.Framework;
    using IxleLia.Framework.Extensions;
    using IxleLia.Framework.UI.Win32;
    using IxleLia.Helpers;
    using IxleLia.Infrastructure;
    using IxleLia.InitialisationTasks;
    using IxleLia.Messages;
    using IxleLia.Properties;
    using IxleLia.Query;
    using IxleLia.Services;
    using IxleLia.UI;
    using IxleLia.UI.Helpers;
    using IxleLia.UI.ViewModels;
    using Danceability.AudioEngine;
    using LANRAVAN.Logging;
    using LANRAVAN.Logging.Feedback;
    using Sentry;

    /// <summary>
    /// Interaction logic for App.xaml.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The currently displayed view.
        /// </summary>
        public static KnownView CurrentView { get; set; }

        /// <summary>
        /// Held while one crash dialog is showing; a second crash that cannot take it goes straight
        /// to FailFast instead of opening another dialog.
        /// </summary>
        private readonly object _errorWindowLock = new object();
        /// <summary>
        /// Used as both key and value in Exception.Data to mark an exception whose dialog has
        /// already been shown, so a later handler that sees the same exception does not prompt
        /// again.
        /// </summary>
        private static readonly object _exceptionHandledMarker = new object();

        /// <summary>
        /// Created for each crash prompt; the dialog thread sets it once feedback has been sent,
        /// which releases the thread that is waiting on it.
        /// </summary>
        private EventWaitHandle _threadCompleted;
        /// <summary>
        /// Set by the crash prompt; OnStartup reads it so that the main window stays hidden when an
        /// initialisation task crashed.
        /// </summary>
        private bool _hasCrashed;

        /// <summary>
        /// Null until OnStartup builds it, so crash reporting that runs earlier falls back to the
        /// emergency analytics log.
        /// </summary>
        private IContainer _container;
        /// <summary>
        /// Resolved at the end of OnStartup and used by the Space key handler to toggle playback.
        /// </summary>
        private Messenger _messenger;

        /// <summary>
        /// The date and time of the start of this session.
        /// </summary>
        public DateTime StartupTime { get; set; }

        /// <summary>
        /// The number of songs in the users library at startup.
        /// </summary>
        public int TotalSongsCount { get; set; }

        /// <summary>
        /// The last loaded song.
        /// </summary>
        public Song LastLoadedSong { get; set; }

        /// <summary>
        /// The structure for the last loaded song.
        /// </summary>
        public SongStructure LastLoadedStructure { get; set; }

        /// <summary>
        /// Gets whether there is an existing instance running and therefore this second instance should close.
        /// </summary>
        private static readonly Mutex _appMutex = new Mutex(true, "{BC9D738F-6626-475D-B63D-98CB8BD76380} - LANRAVAN8");

        /// <summary>
        /// The number of songs analyzed in the current session.
        /// </summary>
        private int _songsAnalyzedInSession;

        /// <summary>
        /// The number of analysis errors encountered in the current session.
        /// </summary>
        private int _analysisErrorsInSession;

        /// <summary>
        /// Prop to watch the database files
        /// </summary>
        private static FileSystemWatcher _watcher;

        /// <summary>
        /// Returns false when the current application is not an App or the container has not been
        /// built yet.
        /// </summary>
        public static bool CueDevMode => (Current as App)?._container?.Resolve<ISettingsProvider>()?.CueDevMode ?? false;

        /// <summary>
        /// Created in the constructor, so it exists before OnStartup reads the theme from settings.
        /// </summary>
        public static ApplicationThemeService ThemeService;
        protected CuePointDevView _cueDevWindow;

        /// <summary>
        /// Gets the dependency injection container.
        /// </summary>
        public IContainer Container => _container;

        /// <summary>
        /// The number of songs analyzed in the current session.
        /// </summary>
        public int SongsAnalyzedInSession
        {
            // Plain read and write; counting goes through the Interlocked increment methods below.
            get { return _songsAnalyzedInSession; }
            set { _songsAnalyzedInSession = value; }
        }

        /// <summary>
        /// The number of analysis errors encountered in the current session.
        /// </summary>
        public int AnalysisErrorsInSession
        {
            get { return _analysisErrorsInSession; }
            set { _analysisErrorsInSession = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="App"/> class.
        /// </summary>
        public App()
        {
            // With explicit shutdown, closing the last window does not end the process, so
            // PerformShutdownOperations must call Shutdown itself.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // Hooked up before anything else so that exceptions thrown during startup also reach
            // the crash dialog.
            InitialiseErrorHandling();
            InitializationHelper.ResetFp();
            ThemeService = new ApplicationThemeService();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var isAnotherInstanceRunning = false;

            try
            {
                // A zero timeout tests the named mutex without blocking; false means another
                // process holds it.
                isAnotherInstanceRunning = !_appMutex.WaitOne(TimeSpan.Zero, true);
                if (!isAnotherInstanceRunning)
                {
                    // Only releases the acquisition that WaitOne just made.
                    _appMutex.ReleaseMutex();
                }
            }
            catch (AbandonedMutexException)
            {
                // Swallow if we aquired the abandoned mutex.
                isAnotherInstanceRunning = false;
            }

            if (isAnotherInstanceRunning)
            {
                // 0xFFFF is the Win32 broadcast handle, so WM_SHOWME goes to all top-level
                // windows; this second instance then shuts down before any container or window
                // exists.
                NativeMethods.PostMessage((IntPtr)0xFFFF, NativeMethods.WM_SHOWME, IntPtr.Zero, IntPtr.Zero);
                Shutdown();
                return;
            }

            StartupTime = DateTime.Now;

            // The data directory must exist before RunWatcher points a FileSystemWatcher at it,
            // which would throw otherwise.
            ApplicationPaths.EnsureDataDirectoryExists();
            // Runs before the container is built, so anything that later asks for a temp path gets
            // the application folder.
            SetupTempFolder();

            try
            {
                // A watcher failure is only logged; startup goes on without monitoring the
                // database files.
                RunWatcher();
            }
            catch (Exception exception)
            {
                Tracing.TraceInformation($"Could not run watcher at startup {exception.Message}", exception);
            }

            // The branding dictionary is merged before any window is created so branded resources
            // and strings resolve; it throws if the assembly has no branding resources.
            AddBrandingThemeDictionaryToApplicationResources();

            // The IStartables and the feedback service start below, once the settings are migrated.
            _container = new LanraVanContainerBuilder().BuildContainer(Autofac.Builder.ContainerBuildOptions.IgnoreStartableComponents);
            // Also exposes the container statically to code that cannot receive it by injection.
            ContainerProvider.Container = _container;
            // Needs the container for the settings provider.
            EnableSupportTabIfKeyComboIsPressed();

            // Settings are migrated before schedulers and initialisation tasks read them.
            EnsureSettingsAreUpgraded(_container);
            foreach (var startable in _container.Resolve<IEnumerable<IStartable>>())
                startable.Start();
            _container.Resolve<FeedbackService>();
            InitialiseSchedulers();

            Core.WaveformDataCachePath = ApplicationPaths.GetAudioAnalysisCachePath();
            Core.SetAudioFileReaderSettings(true, true);
            // The theme dictionary holds resources dialogs need (DialogWindow reads
            // DefaultSectionBorderPadding when first used), and initialisation tasks may show one.
            ThemeService.InitializeThemeFromSettings();
            // Any task returning false stops startup, and no main window is created.
            if (!DoInitialisationTasks(_container))
            {
                Shutdown();
                return;
            }

            var mainWindow = CreateMainWindow(_container);
            this.MainWindow = mainWindow;
            MainWindow.KeyDown += MainWindow_KeyDown;

            // we only want to show the main window if it wasn't because of a crash during initialisation
            if (!_hasCrashed)
            {
                // On a crash the window is still created and assigned but not shown; the crash
                // path itself queues Shutdown.
                mainWindow.Show();
            }

            if (CueDevMode)
            {
                _cueDevWindow = CreateCueDevWindow(_container);
                _cueDevWindow.Show();
            }

            // Leads to the shutdown sequence, which is the only place that ends the process after
            // a normal close.
            mainWindow.Closed += (o, args) => HandleMainWindowClosed();

            _messenger = _container.Resolve<Messenger>();
        }

        private static void SetupTempFolder()
        {
            try
            {
                string tempFolder = ApplicationPaths.GetTempFolder();

                // Setting variable for all parts of application that have access to the application
                Environment.SetEnvironmentVariable("TMP", tempFolder);
            }
            catch (Exception exception)
            {
                Tracing.TraceInformation($"Could not set temporary folder {exception.Message}", exception);
                // Without a temp folder, cleanup is skipped.
                return;
            }

            // Remove temp file whose delete process was not carried out when the program was exited
            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(ApplicationPaths.GetTempFolder());

                FileInfo[] tmpFiles = directoryInfo.GetFiles();
                // First pass: each delete failure, such as a file still locked, is swallowed so
                // the loop continues.
                foreach (FileInfo currentFile in tmpFiles)
                {
                    try
                    {
                        currentFile.Delete();
                    }
                    catch (Exception)
                    {
                        // swallow
                    }
                }

                // Second pass over what is left has no per-file catch, so the first file that
                // still fails ends the pass and is logged by the outer catch.
                FileInfo[] remainingFiles = directoryInfo.GetFiles();
                foreach (FileInfo remainingFile in remainingFiles)
                {
                    remainingFile.Delete();
                }
            }
            catch (Exception exception)
            {
                Tracing.TraceInformation($"Failed to delete a temporary file {exception.Message}", exception);
            }
        }

        /// <summary>
        /// Monitors the database files (*.db) directly in the data directory for the session; the
        /// watcher is kept in a static field so it stays alive and can be disposed during shutdown.
        /// </summary>
        public static void RunWatcher()
        {
            _watcher = new FileSystemWatcher
            {
                Path = ApplicationPaths.DataDirectory,
                NotifyFilter = NotifyFilters.LastWrite
                    | NotifyFilters.FileName
                    | NotifyFilters.DirectoryName
                    | NotifyFilters.LastAccess,
                Filter = "*.db"
            };

            _watcher.Changed += OnChanged;
            _watcher.Created += OnChanged;
            _watcher.Deleted += OnChanged;
            _watcher.Renamed += OnRenamed;

            _watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Receives Changed, Created and Deleted events, but only Created and Deleted are logged.
        /// </summary>
        private static void OnChanged(object source, FileSystemEventArgs e)
        {
            // Plain changes happen almost continuously, so they are not logged.
            if (e.ChangeType != WatcherChangeTypes.Changed)
            {
                Tracing.TraceInformation($"File: {e.FullPath} {e.ChangeType.ToString()}");
            }
        }

        /// <summary>
        /// Logs both the old and new full paths of a renamed database file.
        /// </summary>
        private static void OnRenamed(object source, RenamedEventArgs e) =>
            Tracing.TraceInformation($"File: {e.OldFullPath} renamed to {e.FullPath}");

        private void InitialiseErrorHandling()
        {
            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += HandleUnobservedTaskException;
            // The audio engine reports its own failures through this event, which feeds the same
            // crash path as the other handlers.
            ErrorHandling.GlobalUnhandledException += AudioEngine_GlobalUnhandledException;

            // Sentry tags each report with the build environment read from settings.
            SentrySdk.Init(new SentryOptions
            {
                Dsn = Settings.Default.SentryDsn,
                Environment = Settings.Default.BuildEnvironment
            });
        }

        private void HandleUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            Tracing.TraceHandledError(8, e.Exception);
            // Marking it observed keeps it at a handled-error log entry instead of sending it to
            // the crash dialog.
            e.SetObserved();
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject can be a non-Exception object, and such objects are ignored.
            var exception = e.ExceptionObject as Exception;
            if (exception != null)
            {
                ReportUnhandledException(exception);
            }
        }

        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Dispatcher exceptions and audio engine exceptions go to Sentry; AppDomain exceptions
            // only take the local report path.
            ReportExceptionToSentry(e.Exception);
            ReportUnhandledException(e.Exception);
            // Marked handled so the dispatcher does not rethrow; the crash dialog later queues the
            // application shutdown.
            e.Handled = true;
        }

        private void AudioEngine_GlobalUnhandledException(object sender, GlobalUnhandledExceptionEventArgs e)
        {
            // The info string is split at its first CRLF, for example "Decode failed\r\ndetails"
            // becomes message "Decode failed" with an inner exception message of "details".
            // An info string without a CRLF is the message alone.
            int lineBreakIndex = e.InfoString.IndexOf("\r\n", 0, e.InfoString.Length, StringComparison.Ordinal);
            var exception = lineBreakIndex < 0 ? new Exception(e.InfoString) : new Exception(
                e.InfoString.Substring(0, lineBreakIndex),
                new Exception(e.InfoString.Substring(lineBreakIndex + 2)));

            ReportExceptionToSentry(exception);
            ReportUnhandledException(exception);
        }

        private void ReportExceptionToSentry(Exception ex)
        {
            try
            {
                // A failure to send to Sentry is swallowed so it cannot interrupt the local crash
                // handling.
                SentrySdk.CaptureException(ex);
            }
            catch
            {
                // swallow
            }
        }

        private void ReportUnhandledException(Exception exception)
        {
            // Set before anything else so the audio engine's error handling is switched before
            // logging and the dialog begin.
            ErrorHandling.SuppressAllExceptions = true;

            try
            {
                Tracing.TraceUnhandledError(2, exception);

                try
                {
                    ReportExceptionToAnalytics(exception);
                    // Every visible window is hidden through the UI thread before the dialog
                    // opens.
                    ExecuteOnUiThread<IList<Window>>(HideVisibleWindows);
                }
                catch (TimeoutException)
                {
                    // swallow
                }

                // Blocks until the dialog thread has finished, or ends the process when another
                // dialog is already showing.
                PromptUserAboutUnhandledException(exception);
            }
            catch (Exception reportException)
            {
                Tracing.TraceUnhandledError(2, reportException);
                MessageBox.Show("An error occured whilst showing an error report.", "IxleLia", MessageBoxButton.OK, MessageBoxImage.Error);
                // If reporting itself fails, the user sees a plain message box and the process is
                // terminated immediately.
                Environment.FailFast("Fatal error: " + reportException);
            }
        }

        private void ReportExceptionToAnalytics(Exception exception)
        {
            try
            {
                // With a container, the exception is published as a message and the emergency log
                // is skipped; the emergency log is used only when there is no container or
                // publishing threw.
                if (_container != null)
                {
                    _container.Resolve<Messenger>().Publish(new AnExceptionOccured { Exception = exception });
                    return;
                }
            }
            catch
            {
                // swallow
            }

            try
            {
                AnalyticsService.EmergencyExceptionLog(exception);
            }
            catch
            {
                // swallow
            }
        }

        private IList<Window> HideVisibleWindows()
        {
            var hiddenWindows = new List<Window>();

            // Returns the windows it hid, in the order the application lists them.
            foreach (Window window in Windows.OfType<Window>())
            {
                if (window.IsVisible)
                {
                    window.Hide();
                    hiddenWindows.Add(window);
                }
            }

            return hiddenWindows;
        }

        public void PromptUserAboutUnhandledException(Exception exception)
        {
            // Set even for an exception that was already shown, so a crash during startup always
            // keeps the main window hidden.
            _hasCrashed = true;

            if (exception.Data.Contains(_exceptionHandledMarker))
            {
                return;
            }

            // TryEnter returns at once; when another thread already holds the dialog lock, or
            // there is no application, control falls through to FailFast.
            if (Monitor.TryEnter(_errorWindowLock) && Application.Current != null)
            {
                try
                {
                    using (_threadCompleted = new EventWaitHandle(false, EventResetMode.ManualReset))
                    {
                        // The centre is read on the UI thread so the dialog thread can place its
                        // window over the main window; the value is null when the UI thread does
                        // not answer in time.
                        Point? mainWindowCenter = ExecuteOnUiThread(() => WindowLocationHelper.GetWindowCenter(Application.Current.MainWindow));

                        // The dialog runs on its own STA thread with its own dispatcher, so it can
                        // show even while the calling thread, possibly the UI thread, is blocked
                        // waiting below.
                        var dialogThread = new Thread(() => ShowExceptionDialog(exception, mainWindowCenter));
                        dialogThread.SetApartmentState(ApartmentState.STA);
                        dialogThread.Name = "UnhandledExceptionThread";
                        // As a background thread it does not keep the process alive if the
                        // application shuts down first.
                        dialogThread.IsBackground = true;
                        dialogThread.Start();

                        // Waits without a timeout until ShowExceptionDialog sets the handle; the
                        // exception is marked only after that.
                        WaitHandle.WaitAll(new WaitHandle[] { _threadCompleted });
                        exception.Data.Add(_exceptionHandledMarker, _exceptionHandledMarker);
                        return;
                    }
                }
                finally
                {
                    Monitor.Exit(_errorWindowLock);
                }
            }

            // Reached when the dialog lock is busy or there is no application.
            Environment.FailFast("Fatal error: " + exception);
        }

        private void ShowExceptionDialog(Exception exception, Point? mainWindowCenter)
        {
            var errorWindow = new ErrorWindow();
            errorWindow.SetException(exception);
            WindowLocationHelper.CenterWindowAtPoint(errorWindow, mainWindowCenter);
            // Modal on the dialog thread; the code below runs after the user closes it, using any
            // feedback entered.
            errorWindow.ShowDialog();

            // A crash before the container exists (e.g. no branding resources) has no feedback
            // service to report to; the dialog still closes the program and releases the caller.
            var feedbackService = _container?.Resolve<FeedbackService>();
            if (feedbackService != null)
            {
                ReportExceptionToFeedbackService(feedbackService, exception, errorWindow.Feedback);
            }

            // Shutdown is queued on the application dispatcher, while InvokeShutdown stops this
            // dialog thread's own dispatcher.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => Application.Current.Shutdown()));
            Dispatcher.CurrentDispatcher.InvokeShutdown();

            // Gives the feedback service up to 5000 ms to finish sending before its client is
            // disposed and the waiting thread is released.
            feedbackService?.Wait(5000);
            feedbackService?.DisposeClient();
            _threadCompleted.Set();
        }

        private void ReportExceptionToFeedbackService(FeedbackService feedbackService, Exception exception, Feedback feedback)
        {
            try
            {
                // The feedback message is published only after the crash feedback call returns
                // without throwing.
                feedbackService.SendCrashFeedback(exception, feedback);
                _container.Resolve<Messenger>().Publish(new PublishFeedbackMessage());
            }
            catch (Exception reportException)
            {
                Tracing.TraceHandledError("Erroring trying to report error to feedback service", reportException);
            }
        }

        /// <summary>
        /// Off the UI thread the action is queued at Send priority and this method returns without
        /// waiting for it.
        /// </summary>
        private void ExecuteOnUiThread(Action method)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Send, method);
                return;
            }

            method();
        }

        private T ExecuteOnUiThread<T>(Func<T> method)
        {
            if (!Dispatcher.CheckAccess())
            {
                T result = default(T);
                // Waits at most 100 ms for the UI thread; when the function has not run by then,
                // result keeps default(T).
                Dispatcher.Invoke(DispatcherPriority.Send, TimeSpan.FromMilliseconds(100), new Action(() => { result = method(); }));
                return result;
            }

            return method();
        }

        private void AddBrandingThemeDictionaryToApplicationResources()
        {
            // The absolute pack URI from GetBrandResourceDictionaryUri loads the compiled branding
            // dictionary from this assembly.
            var brandingDictionary = new ResourceDictionary { Source = new Uri(GetBrandResourceDictionaryUri(), UriKind.Absolute) };
            Resources.MergedDictionaries.Add(brandingDictionary);
        }

        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F12)
            {
                // F12 copies a screenshot from any view.
                CopyScreenshotToClipboard();
                e.Handled = true;
            }

            // Space only toggles playback while the current view is unset (the enum default) or
            // Browse.
            if (CurrentView == default(KnownView) || CurrentView == KnownView.Browse)
            {
                if (e.Key == Key.Space)
                {
                    var mainWindow = sender as UI.MainWindow;
                    // Skipped when a TextBox has focus; focus is otherwise moved to the outer grid
                    // before the toggle message is published.
                    if (!(FocusManager.GetFocusedElement(mainWindow) is TextBox))
                    {
                        Keyboard.ClearFocus();
                        mainWindow.OuterGrid.Focus();
                        _messenger.Publish(new TogglePlayMessage { FocusAudioPlayer = true });
                    }

                    e.Handled = true;
                }
            }
        }

        public void CopyScreenshotToClipboard()
        {
            UIElement mainWindow = MainWindow;
            if (mainWindow != null)
            {
                // Ideal formatting is set so text is laid out independent of the pixel grid before
                // the window is rendered at a higher DPI.
                TextOptions.SetTextFormattingMode(mainWindow, TextFormattingMode.Ideal);

                int width = (int)mainWindow.RenderSize.Width;
                int height = (int)mainWindow.RenderSize.Height;
                // Scales from 96 DPI to 150 DPI, for example an 800 by 600 window gives 150*800/96
                // = 1250 by 150*600/96 = 937 pixels with integer division.
                int pixelWidth = 150 * width / 96;
                int pixelHeight = 150 * height / 96;

                var bitmap = new RenderTargetBitmap(pixelWidth, pixelHeight, 150, 150, PixelFormats.Pbgra32);
                bitmap.Render(MainWindow);
                Clipboard.SetImage(bitmap);
                MessageBox.Show("Copied high-resolution screenshot to clipboard.");
            }
        }

        private void EnableSupportTabIfKeyComboIsPressed()
        {
            // Checks that left Shift, left Ctrl, left Alt and S are all in the Down state at the
            // moment startup reaches this call.
            if (Keyboard.GetKeyStates(Key.LeftShift) == KeyStates.Down
                && Keyboard.GetKeyStates(Key.LeftCtrl) == KeyStates.Down
                && Keyboard.GetKeyStates(Key.LeftAlt) == KeyStates.Down
                && Keyboard.GetKeyStates(Key.S) == KeyStates.Down)
            {
                ContainerProvider.Container.Resolve<ISettingsProvider>().ShowSupportTab = true;
            }
        }

        private void EnsureSettingsAreUpgraded(IContainer container)
        {
            try
            {
                var migrationService = container.Resolve<IStartupMigrationService>();
                // The major-release migration runs only when the minor-release migration returns
                // false.
                if (!migrationService.TryMigrateSettingsFromPreviousMinorRelease())
                {
                    migrationService.TryMigrateSettingsFromPreviousMajorRelease();
                }
            }
            catch (ConfigurationErrorsException exception)
            {
                // Only configuration errors are logged and ignored; any other exception from the
                // migration propagates out of OnStartup.
                Tracing.TraceHandledError(9, exception);
            }
        }

        public void IncrementSongsAnalyzedInSession()
        {
            // Atomic so concurrent callers cannot lose an increment.
            Interlocked.Increment(ref _songsAnalyzedInSession);
        }

        public void IncrementAnalysisErrorsInSession()
        {
            Interlocked.Increment(ref _analysisErrorsInSession);
        }

        private void InitialiseSchedulers()
        {
            int maxWorkerThreads = 0;
            int maxCompletionPortThreads = 0;
            ThreadPool.GetMaxThreads(out maxWorkerThreads, out maxCompletionPortThreads);
            // Raises the thread pool minimum to three threads per processor plus nine, capped by
            // the maximum; with 4 processors that is 4*3+9 = 21 for both worker and completion
            // port threads.
            ThreadPool.SetMinThreads(
                Math.Min(Environment.ProcessorCount * 3 + 9, maxWorkerThreads),
                Math.Min(Environment.ProcessorCount * 3 + 9, maxCompletionPortThreads));

            // The UI schedulers capture the current dispatcher and synchronization context, so
            // this must run on the UI thread, as it does from OnStartup.
            UI.Schedulers.UIThreadLowPriority = new DispatcherTaskScheduler(Dispatcher.CurrentDispatcher, DispatcherPriority.Background);
            UI.Schedulers.UIThread = TaskScheduler.FromCurrentSynchronizationContext();
            // Database updates and file adds each run one task at a time, while analysis allows
            // three concurrent tasks per processor.
            UI.Schedulers.DatabaseUpdate = new LimitedConcurrencyLevelTaskScheduler(1);
            UI.Schedulers.Analysis = new LimitedConcurrencyLevelTaskScheduler(Environment.ProcessorCount * 3);
            UI.Schedulers.HighPriorityUIThread = new DispatcherTaskScheduler(Dispatcher.CurrentDispatcher, DispatcherPriority.Send);
            UI.Schedulers.WaveformRender = new WorkStealingTaskScheduler(1);
            UI.Schedulers.AddFiles = new LimitedConcurrencyLevelTaskScheduler(1);
        }

        private bool DoInitialisationTasks(IContainer container)
        {
            // Tasks run in ascending order of their "Order" metadata value, and All stops at the
            // first task that returns false, so later tasks never run.
            return container.Resolve<IEnumerable<Meta<IInitialisationTask>>>()
                .OrderBy(v => v.Metadata["Order"])
                .All(initialisationTask => initialisationTask.Value.DoTask());
        }

        private UI.MainWindow CreateMainWindow(IContainer container)
        {
            var viewModel = container.Resolve<MainWindowViewModel>();
            // The view model comes from the container, and the window receives the shared
            // messenger.
            return new UI.MainWindow(container.Resolve<Messenger>()) { DataContext = viewModel };
        }

        private CuePointDevView CreateCueDevWindow(IContainer container)
        {
            var viewModel = container.Resolve<CuePointDevViewModel>();
            container.Resolve<Messenger>();
            return new CuePointDevView { DataContext = viewModel };
        }

        private void HandleMainWindowClosed()
        {
            BroadcastShutdownMessage();
            // Subscribers handle the shutdown message first; ContextIdle then lets pending
            // higher-priority dispatcher work finish before cleanup begins.
            Dispatcher.BeginInvoke(new Action(PerformShutdownOperations), DispatcherPriority.ContextIdle);
        }

        private void BroadcastShutdownMessage()
        {
            _container.Resolve<Messenger>().Publish(new ApplicationShuttingDownMessage());
        }

        private void PerformShutdownOperations()
        {
            if (_watcher != null)
            {
                // Stops database file events before the audio core shuts down.
                _watcher.Dispose();
            }

            Core.Shutdown();
            // May show a modal warning dialog, which delays the exit until the user closes it.
            RetryPendingFileUpdates();

            try
            {
                // Each writer and the background query manager shut down in their own try block,
                // so one failure does not skip the others or the final Shutdown.
                _container.Resolve<ITraktorXmlFileWriter>().Shutdown();
            }
            catch (Exception)
            {
                // swallow
            }

            try
            {
                _container.Resolve<IPioneerXmlFileWriter>().Shutdown();
            }
            catch (Exception)
            {
                // swallow
            }

            try
            {
                _container.Resolve<IBackgroundQueryManager>().Shutdown();
            }
            catch (Exception)
            {
                // swallow
            }

            try
            {
                // Keeps the feedback reports still queued on disk; the next start sends them.
                _container.Resolve<FeedbackService>().DisposeClient();
            }
            catch (Exception)
            {
                // swallow
            }

            // Required because the shutdown mode is explicit.
            Shutdown();
        }

        private void RetryPendingFileUpdates()
        {
            // The warning dialog is shown only when at least one pending file operation remained
            // after the retry.
            if (_container.Resolve<IFileUpdateManager>().RetryPendingOperations() > 0)
            {
                var viewModel = _container.Resolve<PendingUpdatesWarningDialogViewModel>();
                _container.Resolve<IDialogService>().ShowDialogForViewModel(viewModel);
            }
        }

        private string GetBrandResourceDictionaryUri()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string assemblyName = assembly.GetName().Name;

            // Scans the assembly's compiled ".g" resources for the first entry whose name matches
            // branding/<folder>/resources.baml and swaps the five-character ".baml" suffix for
            // ".xaml", so branding/x/resources.baml becomes branding/x/resources.xaml.
            string brandResourcePath = new ResourceManager(assemblyName + ".g", assembly)
                .GetResourceSet(CultureInfo.CurrentUICulture, true, true)
                .OfType<DictionaryEntry>()
                .Select(entry => new { entry, fileName = (string)entry.Key })
                .Where(item => Regex.IsMatch(item.fileName, "branding/.*/resources.baml", RegexOptions.IgnoreCase))
                .Select(item => item.fileName.Substring(0, item.fileName.Length - 5) + ".xaml")
                .FirstOrDefault();

            if (brandResourcePath.IsNullOrWhiteSpace())
            {
                // With no branding resource, startup stops here, before the container is built.
                throw new IxleLiaException("Compilation Fail! IxleLia.exe does not contain the necessary resources for the Brand");
            }

            return "pack://application:,,,/" + assemblyName + ";component/" + brandResourcePath;
        }

        public string GetBrandedString(string key)
        {
            // Looks up "String_Branding_" plus the key in the application resources, which include
            // the merged branding dictionary, so it depends on
            // AddBrandingThemeDictionaryToApplicationResources having run.
            return (string)Resources["String_Branding_" + key];
        }
    }

    /// <summary>
    /// An empty message published on the messenger after crash feedback has been sent.
    /// </summary>
    class PublishFeedbackMessage { }

    /// <summary>
    /// An empty message type that carries no data.
    /// </summary>
    class FeedbackPanelDismissedMessage { }

    internal static class ApplicationHelpers
    {
        public static Version GetApplicationVersion()
        {
            // The program is the entry assembly; when another host runs its code (a test runner),
            // there is no managed entry assembly, and the program's own version is used.
            var entryAssembly = Assembly.GetEntryAssembly() ?? typeof(ApplicationHelpers).Assembly;

            return entryAssembly.GetName().Version;
        }

        public static String GetPlatform() => "Windows";

        /// <summary>
        /// Needs the running App with the branding dictionary already merged, otherwise the cast or
        /// the lookup fails.
        /// </summary>
        public static String GetProductName() => ((App)App.Current).GetBrandedString("ProductTypeIdentifier");
    }

    /// <summary>
    /// A compilation of common utilized constants.
    /// </summary>
    public static class CommonConstants
    {
        /// <summary>
        /// The list of music file extensions
        /// </summary>
        public static readonly IList<String> RecognisedAudioFileExtensions = new[] { ".wav", ".mp3", ".m4a", ".mp4", ".wma", ".wmv", ".flac", ".aiff", ".aif" }.ToList().AsReadOnly();

        /// <summary>
        /// The Audio File Extensions Filter Specification.
        /// </summary>
        public static readonly String AudioFileExtensionsFilterSpecification = "All Media Files|*.wmv;*.mp4;*.wav;*.mp3;*.m4a;*.wma;*.flac;*.aif;*.aiff|Music Files|*.wav;*.mp3;*.m4a;*.wma;*.flac;*.aif;*.aiff|Video Files|*.wmv;*.mp4";

        /// <summary>
        /// This sets the maximum rate that a column width can be saved.
        /// </summary>
        public static readonly TimeSpan ColumnWidthThrottle = TimeSpan.FromSeconds(1);

        /// <summary>
        /// The list of music file extensions
        /// </summary>
        public static readonly HashSet<String> MusicFileExtensions = new HashSet<String>(RecognisedAudioFileExtensions, StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Tagable music file extensions
        /// </summary>
        public static readonly HashSet<String> TagableMusicFileExtensions = new HashSet<String>(new[] { ".mp3", ".m4a", ".mp4", ".wma", ".wmv", ".flac", ".aiff", ".aif" }, StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// The name of the product.
        /// </summary>
        public static readonly String ProductName = "IxleLia";

    }

    /// <summary>
    /// A IxleLia Exception.
    /// </summary>
    [Serializable]
    public class IxleLiaException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IxleLiaException" /> class.
        /// </summary>
        public IxleLiaException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IxleLiaException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public IxleLiaException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IxleLiaException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public IxleLiaException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IxleLiaException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected IxleLiaException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Static logging entry points; every public method prefixes the payload with a version string
    /// before writing to the shared trace source.
    /// </summary>
    internal static class Tracing
    {
        /// <summary>
        /// Events below Information, such as Verbose, are filtered out by this source's level.
        /// </summary>
        public static readonly TraceSource Source =
            new TraceSource(nameof(IxleLia), SourceLevels.Information);

        public static void TraceInformation(params object[] data)
        {
            data = PrependApplicationVersion(data);
            Source.TraceData(TraceEventType.Information, 0, data);
        }

        public static void TraceHandledError(int errorId, params object[] data)
        {
            data = PrependApplicationVersion(data);
            Source.TraceData(TraceEventType.Error, errorId, data);
        }

        /// <summary>
        /// Without an error id the event id is 0; a ReflectionTypeLoadException passed first is
        /// expanded with its Types and LoaderExceptions.
        /// </summary>
        public static void TraceHandledError(params object[] data)
        {
            data = AnnotateWithAdditionalDetails(data);
            Source.TraceData(TraceEventType.Error, 0, data);
        }

        public static void TraceUnhandledError(int errorId, params object[] data)
        {
            data = PrependApplicationVersion(data);
            Source.TraceData(TraceEventType.Critical, errorId, data);
        }

        private static object[] PrependApplicationVersion(object[] data)
        {
            var prependedData = new List<object>
            {
                $"Version: {ApplicationHelpers.GetApplicationVersion()?.ToString()}"
            };
            prependedData.AddRange(data);
            data = prependedData.ToArray();

            return data;
        }

        private static object[] AnnotateWithAdditionalDetails(object[] data)
        {
            var annotatedData = new List<object>(data);

            // The version goes in before the exception is checked, so the check reads the original
            // array, not the copy.
            annotatedData.Insert(0, $"Version: {ApplicationHelpers.GetApplicationVersion()?.ToString()}");

            // Types may hold nulls for classes that failed to load; they are appended as they are.
            if (data.Length > 0 && data[0] is ReflectionTypeLoadException rte)
            {
                annotatedData.AddRange(rte.Types);
                annotatedData.AddRange(rte.LoaderExceptions);
            }

            data = annotatedData.ToArray();

            return data;
        }

        /// <summary>
        /// Fixed event ids for TraceHandledError and TraceUnhandledError; changing a value changes
        /// what existing log filters match.
        /// </summary>
        public static class EventCodes
        {
            public const int AnalysisError = 1;
            public const int UnhandledException = 2;
            public const int LicenseCheckFailure = 3;
            public const int AudioPeaksCacheWriteError = 4;
            public const int AudioFileReadTagsError = 5;
            public const int FileTagCleanup = 6;
            public const int AddFilesToQueue = 7;
            public const int UnhandledTaskException = 8;
            public const int Generic = 9;
            public const int PreviousLicenseRetrieveAndCheck = 10;
            public const int TraktorReadError = 11;
        }
    }
}
