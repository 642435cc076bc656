/*
 * The entry class the installer engine creates (named by the assembly attribute below and by
 * BootstrapperCore.config). Run is called on the UI thread the engine library starts: it builds
 * the model there, and for the Full and Passive displays the view model and the window; then it
 * lets the model start detection, runs the dispatcher until the model shuts it down, and hands the
 * result back to the engine.
 */
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(SetupUI.Bootstrapper))]

namespace SetupUI
{
	public class Bootstrapper : BootstrapperApplication
	{
		/// <summary>
		/// The one model of this run; the window closes it down through here.
		/// </summary>
		public static Model Model { get; private set; }

		protected override void Run()
		{
			// Built on this thread, so the model captures the dispatcher that Dispatcher.Run
			// pumps below.
			Model = new Model(this);

			// The quiet display has no window, so nothing there shows a dialog either.
			if (Command.Display == Display.Full || Command.Display == Display.Passive)
			{
				ShowMainWindow();
			}

			Model.Initialize();

			Dispatcher.Run();

			Engine.Quit(Model.Result);
		}

		private static void ShowMainWindow()
		{
			var dialogService = new DialogService();
			var viewModel = new MainWindowViewModel(Model, dialogService);
			var window = new MainWindow { DataContext = viewModel };
			viewModel.WindowHandle = new WindowInteropHelper(window).EnsureHandle();
			dialogService.Owner = window;
			window.Show();
		}
	}
}
