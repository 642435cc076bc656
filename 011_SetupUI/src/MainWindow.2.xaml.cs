using System.Windows;
using SetupUI.Framework.UI;

namespace SetupUI
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			Loaded += (d,e) =>
			{
				Bootstrapper.Model.Engine.CloseSplashScreen();
			};
			Closed += (d,e) =>
			{
				Bootstrapper.Model.Shutdown();
			};
			MouseLeftButtonDown += (d,e) =>
			{
				DragMove();
			};
			DataContextChanged += HandleDataContextChanged;
			InitializeComponent();
		}

        protected MainWindowViewModel ViewModel
        {
            get
            {
                return DataContext as MainWindowViewModel;
            }
        }

        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ViewModel.CloseRequested += (d, s) => Close();
        }
	}
}
