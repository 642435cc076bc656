/*
 * Represents one clickable piano key that publishes press and release messages through the
 * application messenger and shows a label for its key in the notation chosen in settings. Mouse
 * handlers on MainBorder publish DepressKeyMessage and ReleaseKeyMessage carrying CompositeKey.
 * The _released flag makes dragging off a held key end in exactly one release. Changing
 * SelectedMode raises a change notification for every property, so bindings to FormattedKeyLabel
 * read it again.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Autofac;
using IxleLia.Data;
using IxleLia.Framework;
using IxleLia.Infrastructure;
using IxleLia.Messages;
using Messenger = IxleLia.Framework.Messenger;

namespace IxleLia.UI.Controls
{
    public partial class PianoKey : UserControl, INotifyPropertyChanged
    {
        private readonly Messenger _messenger;
        /// <summary>
        /// Starts true, so leaving the key before it was ever pressed publishes nothing.
        /// Any release sets it true, so a later leave sends nothing.
        /// </summary>
        private bool _released = true;

        public PianoKey()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against the key's own properties.
            DataContext = this;
            // Resolved once from the static container, which must be available before any key is
            // constructed.
            _messenger = ContainerProvider.Container.Resolve<Messenger>();
            this.MainBorder.MouseLeftButtonDown += MainBorderMouseLeftButtonDown;
            this.MainBorder.MouseLeftButtonUp += MainBorderMouseLeftButtonUp;
            this.MainBorder.MouseLeave += MainBorderMouseLeave;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region CLR Properties

        public int Octave { get; set; }
        public string Identifier { get; set; }
        public string Key { get; set; }

        public string CompositeKey
        {
            get
            {
                // For Identifier "L" and Key "C#" this gives "L|C#", and both press and release
                // messages carry this value.
                return Identifier + "|" + Key;
            }
        }

        public CamelotKey CamelotKey
        {
            get
            {
                return CamelotKey.ToCamelot(this.Key);
            }
        }

        public string FormattedKeyLabel
        {
            get
            {
                // Single-note mode shows the key itself: in Custom format as configured, otherwise
                // always in Camelot notation whatever other format is set.
                if (SelectedMode == "Single Note")
                {
                    if (Properties.Settings.Default.KeySummaryFormat == KeyFormat.Custom)
                    {
                        return CamelotKey.ToCamelot(this.Key).ToString(Properties.Settings.Default.KeySummaryFormat);
                    }
                    return CamelotKey.ToCamelot(this.Key).ToString(KeyFormat.Camelot);
                }

                // major or minor chord
                CamelotKey selected;
                // Only Open Key format swaps the key for its tonic chord. Any mode other than
                // "Major Chord", including a null mode, takes the minor tonic. Other formats show
                // the key unchanged in the configured notation.
                if (Properties.Settings.Default.KeySummaryFormat == KeyFormat.OpenKey)
                {
                    selected = SelectedMode == "Major Chord" ? CamelotKey.ToCamelot(this.Key).GetTonicMajor() : CamelotKey.ToCamelot(this.Key).GetTonicMinor();
                }
                else
                {
                    selected = CamelotKey.ToCamelot(this.Key);
                }

                return selected.ToString(Properties.Settings.Default.KeySummaryFormat);
            }
        }

        #endregion

        #region Dependency Properties

        // IsBlackKey dependency property: Used to render a black key
        public static DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(PianoKey), new PropertyMetadata(null));

        public bool IsBlackKey
        {
            get { return (bool)GetValue(IsBlackKeyProperty); }
            set { SetValue(IsBlackKeyProperty, value); }
        }

        /// <summary>
        /// The change callback raises PropertyChanged with an empty name, which WPF treats as all
        /// properties changed, so FormattedKeyLabel is evaluated again.
        /// </summary>
        public static DependencyProperty SelectedModeProperty =
            DependencyProperty.Register("SelectedMode", typeof(string), typeof(PianoKey), new PropertyMetadata(null, (o, args) => (o as PianoKey).OnPropertyChanged(""))); 

        public static readonly DependencyProperty BorderlessProperty = DependencyProperty.Register("Borderless", typeof(bool), typeof(PianoKey), new PropertyMetadata(default(bool)));
        public static readonly DependencyProperty IsBlackKeyProperty = DependencyProperty.Register("IsBlackKey", typeof(bool), typeof(PianoKey), new PropertyMetadata(default(bool)));

        public bool Borderless
        {
            get { return (bool)GetValue(BorderlessProperty); }
            set { SetValue(BorderlessProperty, value); }
        }

        // Fill dependency property: Used to fill the black key
        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public string SelectedMode
        {
            get { return (string)GetValue(SelectedModeProperty); }
            set { SetValue(SelectedModeProperty, value); }
        }

        #endregion

        private void MainBorderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _messenger.Publish(new DepressKeyMessage { Key = this.CompositeKey });
            _released = false;
            // Marking the press handled stops it bubbling to parent elements, while the release is
            // left unhandled.
            e.Handled = true;
        }

        private void MainBorderMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _messenger.Publish(new ReleaseKeyMessage { Key = this.CompositeKey });
            _released = true;
        }

        private void MainBorderMouseLeave(object sender, MouseEventArgs e)
        {
            // Publishes a release only while the key is held, so dragging off a pressed key
            // releases it exactly once.
            if (!_released)
            {
                _messenger.Publish(new ReleaseKeyMessage { Key = this.CompositeKey });
                _released = true;
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
