/*
 * Hosts the setup window. Once loaded it closes the engine's splash screen, closing it shuts down
 * the model's dispatcher, dragging anywhere moves it, and a MainWindowViewModel set as DataContext
 * can close it by raising CloseRequested.
 */
using SetupUI.Framework;
using System.Windows;

namespace SetupUI
{
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			Loaded += (d, e) => Bootstrapper.Model.Engine.CloseSplashScreen();

			// NOTE: Force closing the window down the Burn Bootstrapper, this will lead to the host process terminating.
			Closed += (d, e) => Bootstrapper.Model.Shutdown();

			MouseLeftButtonDown += (d, e) => DragMove();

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
			ViewModel.CloseRequested += (d, s) =>
			{
			    Close();
			};
		}
	}
}
