using S4Launcher.Properties;
using S4Launcher.UI.Dialog;
using System;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Threading;
using static S4Launcher.UI.Dialog.ExceptionDialog;

namespace S4Launcher
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		public App()
		{
			// Registered in the constructor so exceptions from any thread reach the dialog,
			// including those thrown while the main window is being built.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(AppUnhandledException);
		}

		void AppUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// The dialog is owned by the main window only once it has finished initializing.
			ExceptionDialog.ShowDialog(MainWindow.IsInitialized ? MainWindow : null, (Exception)e.ExceptionObject);
		}

		/// <summary>
		/// Carries user settings over from the previous application version so saved servers, paths
		/// and nickname survive an update.
		/// </summary>
		private void Application_Startup(object sender, StartupEventArgs e)
		{
			// Preserve previous & Upgrade settings
			Settings.Default.Upgrade();
		}

		private void Application_Exit(object sender, ExitEventArgs e)
		{
			// Save Settings
			Settings.Default.Save();
		}
	}
}
