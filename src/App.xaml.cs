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
			AppDomain.CurrentDomain.UnhandledException += AppUnhandledException;
		}

		void AppUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// Shown on the UI thread; the dialog is owned by the main window only once it exists and
			// has finished initializing.
			Dispatcher.Invoke(() => ExceptionDialog.ShowDialog(MainWindow?.IsInitialized == true ? MainWindow : null, (Exception)e.ExceptionObject));
		}

		/// <summary>
		/// Carries user settings over from the previous application version so saved servers, paths
		/// and nickname survive an update.
		/// </summary>
		private void Application_Startup(object sender, StartupEventArgs e)
		{
			// Preserve previous & Upgrade settings, once after each version change
			if (Settings.Default.upgradeRequired)
			{
				Settings.Default.Upgrade();
				Settings.Default.upgradeRequired = false;
			}
		}

		private void Application_Exit(object sender, ExitEventArgs e)
		{
			// Save Settings
			Settings.Default.Save();
		}
	}
}
