/*
 * Shows a panel that reports clipped peaks and too-loud or too-quiet track counts, and on request
 * hands the affected files to an external repair tool. The host binds the three counts as
 * dependency properties. Their shared change callback raises PropertyChanged for Show and
 * IssuesMessage so that those computed properties are read again. Show combines AllowHide, the
 * user's hide choice, the audio-quality setting and whether any count is non-zero. The fix command
 * swaps the button text, runs the open call on a worker thread, shows and reports any exception
 * through the UI dispatcher, and always publishes a command-invoked message before restoring the
 * button text. Services come from the shared container in the constructor, so the container must
 * be built before this control is created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autofac;
using LANRAVAN.Integrations;
using LANRAVAN.Integrations.PlatinumNotes;
using LANRAVAN.Logging.Feedback;
using IxleLia.Domain;
using IxleLia.Framework;
using IxleLia.Framework.UI;
using IxleLia.Infrastructure;
using IxleLia.Messages;
using IxleLia.Services;
using Application = System.Windows.Application;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// Interaction logic for PlatinumNotesRecommender.xaml
    /// </summary>
    public partial class PlatinumNotesRecommender : UserControl, INotifyPropertyChanged
    {
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Both commands are created on the first read of their property, and every later read
        /// returns that same instance.
        /// </summary>
        private ICommand _showPlatinumNotesCommand;
        private ICommand _hideCommand;

        /// <summary>
        /// Defaults to true. When false, Show returns true whatever the counts, hide state or
        /// setting are.
        /// </summary>
        public static readonly DependencyProperty AllowHideProperty =
            DependencyProperty.Register("AllowHide", typeof(bool), typeof(PlatinumNotesRecommender), new UIPropertyMetadata(true));

        /// <summary>
        /// Read only when the fix command runs. That snapshot is what gets passed to the tool.
        /// </summary>
        public static readonly DependencyProperty SongsWithAudioIssuesFilePathsProperty =
            DependencyProperty.Register("SongsWithAudioIssuesFilePaths", typeof(IEnumerable<string>), typeof(PlatinumNotesRecommender), new UIPropertyMetadata(null));

        /// <summary>
        /// All three counts share OnAudioIssuePropertyChanged, so a change to any one of them
        /// refreshes Show and IssuesMessage.
        /// </summary>
        public static readonly DependencyProperty ClippedPeaksTotalProperty =
            DependencyProperty.Register("ClippedPeaksTotal", typeof(int), typeof(PlatinumNotesRecommender), new PropertyMetadata(0, OnAudioIssuePropertyChanged));

        public static readonly DependencyProperty SongsTooLoudCountProperty =
            DependencyProperty.Register("SongsTooLoudCount", typeof(int), typeof(PlatinumNotesRecommender), new PropertyMetadata(0, OnAudioIssuePropertyChanged));

        public static readonly DependencyProperty SongsTooQuietCountProperty =
            DependencyProperty.Register("SongsTooQuietCount", typeof(int), typeof(PlatinumNotesRecommender), new PropertyMetadata(0, OnAudioIssuePropertyChanged));

        private readonly Messenger _messenger;
        private readonly ISettingsProvider _settingsProvider;
        private readonly FeedbackService _feedbackService;

        /// <summary>
        /// Kept in step with FixButtonText by the IsOpeningPlatinumNotes setter, which switches
        /// between the two text constants.
        /// </summary>
        private bool _isOpeningPlatinumNotes;
        private const string FixButtonDefaultText = "FIX WITH PLATINUM NOTES";
        private string _fixButtonText = FixButtonDefaultText;
        private const string OpeningPlatinumNotesText = "OPENING PLATINUM NOTES...";
        private bool _isHidden;

        public PlatinumNotesRecommender()
        {
            InitializeComponent();
            // Autofac's Resolve throws if a service is not registered, so construction fails
            // unless all four services are registered.
            _dialogService = ContainerProvider.Container.Resolve<IDialogService>();
            _messenger = ContainerProvider.Container.Resolve<Messenger>();
            _settingsProvider = ContainerProvider.Container.Resolve<ISettingsProvider>();
            _feedbackService = ContainerProvider.Container.Resolve<FeedbackService>();
        }

        public bool AllowHide
        {
            get { return (bool)GetValue(AllowHideProperty); }
            set { SetValue(AllowHideProperty, value); }
        }

        public IEnumerable<string> SongsWithAudioIssuesFilePaths
        {
            get { return (IEnumerable<string>)GetValue(SongsWithAudioIssuesFilePathsProperty); }
            set { SetValue(SongsWithAudioIssuesFilePathsProperty, value); }
        }

        public int ClippedPeaksTotal
        {
            get { return (int)GetValue(ClippedPeaksTotalProperty); }
            set { SetValue(ClippedPeaksTotalProperty, value); }
        }

        public int SongsTooLoudCount
        {
            get { return (int)GetValue(SongsTooLoudCountProperty); }
            set { SetValue(SongsTooLoudCountProperty, value); }
        }

        public int SongsTooQuietCount
        {
            get { return (int)GetValue(SongsTooQuietCountProperty); }
            set { SetValue(SongsTooQuietCountProperty, value); }
        }

        public ICommand ShowPlatinumNotesCommand
        {
            get { return _showPlatinumNotesCommand ?? (_showPlatinumNotesCommand = new ActionInvokingCommand(HandleShowPlatinumNotes)); }
        }

        public ICommand HideCommand
        {
            get { return _hideCommand ?? (_hideCommand = new ActionInvokingCommand(HandleHide)); }
        }

        public bool AudioQualityWarningsEnabled
        {
            // Read from settings on every evaluation rather than cached, so Show picks up the
            // current value whenever it is re-read.
            get { return _settingsProvider.CheckAudioQuality; }
        }

        public bool Show
        {
            get
            {
                // Example: AllowHide true, not hidden, warnings enabled and ClippedPeaksTotal 3
                // gives true. The same state with all three counts at 0 gives false.
                if (!AllowHide)
                {
                    return true;
                }
                return !IsHidden && AudioQualityWarningsEnabled && AreSongsWithAudioIssues;
            }
        }

        public bool IsOpeningPlatinumNotes
        {
            get { return _isOpeningPlatinumNotes; }
            set
            {
                _isOpeningPlatinumNotes = value;
                // The button text is derived here, so setting the flag alone is enough to update
                // both bindings.
                FixButtonText = _isOpeningPlatinumNotes ? OpeningPlatinumNotesText : FixButtonDefaultText;
                NotifyPropertyChanged("IsOpeningPlatinumNotes");
            }
        }

        public string FixButtonText
        {
            get { return _fixButtonText; }
            set
            {
                _fixButtonText = value;
                NotifyPropertyChanged("FixButtonText");
            }
        }

        public string IssuesMessage
        {
            // Rebuilt from the three counts on every read. Bindings only refresh it because
            // OnAudioIssuePropertyChanged names it.
            get { return new PlatinumNotesIssues(ClippedPeaksTotal, SongsTooLoudCount, SongsTooQuietCount).CreateMessage(); }
        }

        public bool AreSongsWithAudioIssues
        {
            get { return ClippedPeaksTotal > 0 || SongsTooLoudCount > 0 || SongsTooQuietCount > 0; }
        }

        public bool IsHidden
        {
            get { return _isHidden; }
            set
            {
                // Raises Show rather than IsHidden, because Show is the value bindings use to
                // decide visibility. In the code shown, only HandleHide sets this, and it always
                // sets true.
                _isHidden = value;
                NotifyPropertyChanged("Show");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the caller's name when no argument is given. Every call in
        /// this file passes a name explicitly.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private static void OnAudioIssuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because the callback is only registered on properties owned by this
            // type.
            var recommender = (PlatinumNotesRecommender)d;
            recommender.NotifyPropertyChanged("Show");
            recommender.NotifyPropertyChanged("IssuesMessage");
        }

        private void HandleHide()
        {
            IsHidden = true;
        }

        private void HandleShowPlatinumNotes()
        {
            // Set before the task starts, so the button shows the opening text immediately.
            IsOpeningPlatinumNotes = true;

            // Captured on the UI thread because DependencyObject.GetValue checks thread access and
            // would throw if called inside Task.Run.
            IEnumerable<string> queuedFilesWithIssues = SongsWithAudioIssuesFilePaths;
            Task.Run(() =>
            {
                OpenSongsInAppResults results = null;
                try
                {
                    results = PlatinumNotesHelper.OpenSongsOrSendToWebsite(queuedFilesWithIssues);
                }
                catch (Exception exception)
                {
                    // Dispatcher.Invoke runs the dialog and feedback on the UI thread, and the
                    // worker waits until both finish.
                    Application.Current.Dispatcher.Invoke((Action)(()=>
                    {
                        _dialogService.ShowErrorMessage(
                           "An error occured opening Platinum Notes. This error will be sent to us for review." + Environment.NewLine + Environment.NewLine
                           + "Details:" + Environment.NewLine + (exception == null ? null : exception.ToString()));
                        _feedbackService.SendHandledExceptionFeedback(exception);
                    }));
                }
                finally
                {
                    // The finally block runs on success and on failure. After an exception results
                    // is still null, so the not-installed text is reported.
                    string furtherInfo = results != null && results.IsInstalled ? "PN Installed" : "PN Not Installed";
                    _messenger.Publish(new AnCommandInvoked{ CommandName = "Improve Song", FurtherInfo = furtherInfo });
                    IsOpeningPlatinumNotes = false;
                }
            });
        }
    }
}
