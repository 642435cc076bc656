/*
 * The program's main window: the top-level pages as tabs, the activation panel above them and the
 * notification panel below. While a modal dialog is open (DialogActive) the window is dimmed.
 */
using System.Windows;
using System.Windows.Documents;
using IxleLia.Framework;
using IxleLia.Messages;
using IxleLia.UI.Controls;

namespace IxleLia.UI
{
    public partial class MainWindow : Window
    {
        private readonly Messenger _messenger;
        private ModalScreenAdorner _modalScreenAdorner;
        private bool _dialogActive;

        public MainWindow(Messenger messenger)
        {
            _messenger = messenger;
            InitializeComponent();
            // The analytics service reports the window size with each hit.
            SizeChanged += (sender, args) => _messenger.Publish(new AnWindowSizeChanged { NewSize = args.NewSize });
        }

        /// <summary>
        /// Set by the dialog service around each modal dialog the main window owns.
        /// </summary>
        public bool DialogActive
        {
            get { return _dialogActive; }
            set
            {
                if (_dialogActive == value)
                {
                    return;
                }

                _dialogActive = value;
                var adornerLayer = AdornerLayer.GetAdornerLayer(OuterGrid);
                if (adornerLayer == null)
                {
                    return;
                }

                if (value)
                {
                    _modalScreenAdorner = new ModalScreenAdorner(OuterGrid) { Window = this, ExcludeModalControlFromLayout = false };
                    adornerLayer.Add(_modalScreenAdorner);
                }
                else if (_modalScreenAdorner != null)
                {
                    adornerLayer.Remove(_modalScreenAdorner);
                    _modalScreenAdorner = null;
                }
            }
        }
    }
}
