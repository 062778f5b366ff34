/*
 * Builds the launcher's main window: it finds SWAT 4 installs (saved paths, or registry lookups
 * when none are saved), lists each install's subfolders as selectable mods, and shows a
 * filterable, sortable server list that can be refreshed, edited and joined. The selected mod
 * drives the Tools menu: UpdateToolStates reads that mod's ini files and other files to set each
 * toggle and the nickname validation pattern. Every toggle handler changes files through Tools and
 * then calls UpdateToolStates again, so the checkboxes always reflect what is on disk. Selected
 * mod and nickname are written into Settings.Default as they change.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using S4Launcher.Model;
using S4Launcher.Properties;
using S4Launcher.UI.Dialog;
using S4Launcher.Validation;
using SWAT4Lib.Query;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;

namespace S4Launcher
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/////////////////////////////
		// Window
		/////////////////////////////

		public MainWindow()
		{
			Updater.Check();

			// Server Grid Setup
			if (Settings.Default.servers == null)
			{
				Settings.Default.servers = new Servers();
			}
			// The handler is attached once, here, so it stays attached for every later Refresh or
			// Update of the shared server list.
			Settings.Default.servers.RefreshComplete += Servers_RefreshComplete;

			// Install Dirs
			if (Settings.Default.SwatInstallPaths == null)
			{
				Settings.Default.SwatInstallPaths = new ObservableCollection<string>();
			}
			// Registry detection only runs while no install path is saved; once any path exists,
			// the saved list is used as is.
			if (Settings.Default.SwatInstallPaths.Count == 0)
			{
				// Each row of swatRegistryPaths gives a subkey under SOFTWARE (column 0) and the
				// value name holding the install folder (column 1), read from the 32-bit view of
				// HKLM.
				for (int i = 0; i < swatRegistryPaths.GetLength(0); i++)
				{
					// Errors are swallowed for each registry row, so one unreadable key does not
					// stop the remaining rows from being checked.
					try
					{
						using RegistryKey registryKeyBase = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
						using RegistryKey registryKey = registryKeyBase.OpenSubKey("SOFTWARE\\" + swatRegistryPaths[i, 0]);
						if (registryKey != null)
						{
							object obj = registryKey.GetValue(swatRegistryPaths[i, 1]);
							if (obj != null)
							{
								string path = Path.TrimEndingDirectorySeparator(obj.ToString());
								if (Directory.Exists(path))
								{
									// validate SWAT install directory
									if (File.Exists(Path.Combine(path, "Content", "System", "Swat4.exe")))
									{
										// Two registry rows can point at the same folder, so
										// duplicates are skipped.
										if (!Settings.Default.SwatInstallPaths.Contains(path))
										{
											Settings.Default.SwatInstallPaths.Add(path);
										}
									}
								}
							}
						}
					}
					catch (Exception)
					{

					}
				}
				if (Settings.Default.SwatInstallPaths.Count == 0)
				{
					// If still nothing was found, the settings dialog opens with no owner, because
					// this window is not built yet; its result is ignored and RefreshInstallDirs
					// later reads whatever paths it saved.
					_ = SettingsDialog.ShowDialog(null);
				}
			}

			// Server Grid Sorting
			ICollectionView defaultView = CollectionViewSource.GetDefaultView(Settings.Default.servers);
			defaultView.SortDescriptions.Add(new SortDescription(nameof(Server.SortPlayers), ListSortDirection.Descending));

			// NOTE: DEFER. CIRCULAR REFERENCES
			DataContext = this;

			// Main Window Setup
			InitializeComponent();

			// Server Grid Filter (could not assign in the defaultView variable because InitializeComponent sort of resets it)
			defaultView.Filter = ServerFilter;

			// Refresh Dirs
			RefreshInstallDirs();

			// Nickname
			txtNickname.Text = Settings.Default.nickname ?? "";

			// Refresh
			ServersRefresh();
		}

		/////////////////////////////
		// Values
		/////////////////////////////

		public string Nickname { get; set; }

		/// <summary>
		/// Rows are { registry subkey under SOFTWARE, value name holding the install path }.
		/// </summary>
		private static readonly string[,] swatRegistryPaths = new string[,]{
			{ @"GOG.com\Games\1409964317", "PATH" },
			{ @"Sierra\SWAT 4", "InstallPath" },
			{ @"Sierra\SWAT 4 - The Stetchkov Syndicate", "InstallPath" }
		};

		/////////////////////////////
		// Swat Install Directory
		/////////////////////////////

		private void RefreshInstallDirs()
		{
			string defaultMod = Settings.Default.defaultMod;

			cmbInstallDir.Items.Clear();
			int defaultModIndex = 0;
			// Every subfolder of every existing install path becomes one InstallDir entry in the
			// combo box.
			foreach (string swatInstallPath in Settings.Default.SwatInstallPaths)
			{
				if (Directory.Exists(swatInstallPath))
				{
					foreach (String modDir in Directory.GetDirectories(swatInstallPath, "*", SearchOption.TopDirectoryOnly))
					{
						try
						{
							InstallDir installDir = new InstallDir(modDir);
							_ = cmbInstallDir.Items.Add(installDir);
							// If several entries share the saved mod name, the last one added
							// wins; with no match the first entry is selected.
							if (defaultMod != null && defaultMod == installDir.name)
							{
								defaultModIndex = cmbInstallDir.Items.Count - 1;
							}
						}
						catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException)
						{

						}
					}
				}
			}
			cmbInstallDir.SelectedIndex = defaultModIndex;
		}

		private void CmbInstallDir_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			InstallDir installDir = (InstallDir)cmbInstallDir.SelectedItem;
			if (installDir != null)
			{
				// Saving the name here lets the next RefreshInstallDirs select the same mod again.
				Settings.Default.defaultMod = installDir.name;
				UpdateToolStates(installDir);
			}
		}

		/////////////////////////////
		// Tools Menu
		/////////////////////////////

		private void UpdateToolStates(InstallDir installDir = null)
		{
			// Toggle handlers call this without an argument, so the current selection is used.
			installDir = installDir ?? (InstallDir)cmbInstallDir.SelectedItem;

			Binding nameBinding = BindingOperations.GetBinding(txtNickname, TextBox.TextProperty);
			// The first validation rule on the nickname binding is expected to be a
			// RegexValidation; its pattern is reset to the built-in default each time and only
			// replaced if the mod defines its own character set.
			RegexValidation regexValidation = (RegexValidation)nameBinding.ValidationRules[0];
			regexValidation.Pattern = @"^[a-z0-9A-Z\(\)<>{}\|_!\^]*$";

			if (installDir != null)
			{
				string sourcePath = Path.Combine(installDir.directory, "System");

				// tss mods keep their settings in Swat4X.ini, others in Swat4.ini.
				string swatIniPath = Path.Combine(sourcePath, installDir.tss ? "Swat4X.ini" : "Swat4.ini");
				SwatIniFile swatIni = new SwatIniFile(swatIniPath);

				// Auto Map Download
				btnToggleAutoDownload.IsChecked = swatIni["IpDrv.TcpNetDriver"]["AllowDownloads"] == "True";

				// Antics
				btnToggleAntics.IsChecked = File.Exists(Path.Combine(sourcePath, "antics_v1.u"));

				// Low Video Card Memory Warning
				bool? toggle = Tools.IsLowGPUMemWarn(installDir.exe);
				if (toggle != null)
				{
					// The button is checked when the warning is off, so the result is inverted; a
					// null result leaves the button as it was.
					btnToggleLowGPUMemWarn.IsChecked = !toggle.Value;
				}

				// Special Nickname Characters
				btnToggleSpecialNicknameCharacters.IsChecked = swatIni["Engine.Engine"]["Language"] == "eng";

				// Swat Name Binding
				string swatGamePath = Path.Combine(sourcePath, swatIni["Engine.Engine"]["Language"] == "eng" ? "SwatGame.eng" : "SwatGame.int");
				if (File.Exists(swatGamePath))
				{
					SwatIniFile swatGameIni = new SwatIniFile(swatGamePath);
					string allowableChars = swatGameIni["SwatGUIConfig"]["MPNameAllowableCharSet"];
					if (allowableChars != null)
					{
						// The allowed characters are escaped and placed in a character class, e.g.
						// a set "ab_" gives the pattern ^[ab_]*$, which accepts names made only of
						// those characters, including the empty name.
						regexValidation.Pattern = @"^[" + Regex.Escape(allowableChars) + @"]*$";
					}
				}
			}
			else
			{
				// With no mod selected, every toggle is shown unchecked.
				btnToggleAutoDownload.IsChecked = false;
				btnToggleAntics.IsChecked = false;
				btnToggleLowGPUMemWarn.IsChecked = false;
				btnToggleSpecialNicknameCharacters.IsChecked = false;
			}
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			OpenURL(e.Uri.ToString());
		}

		private void BtnSStoPNG_Click(object sender, RoutedEventArgs e)
		{
			if (cmbInstallDir.SelectedItem == null) return;
			Tools.ConvertScreenshots((InstallDir)cmbInstallDir.SelectedItem);
		}

		private void BtnInstallAMC_Click(object sender, RoutedEventArgs e)
		{
			if (cmbInstallDir.SelectedItem == null) return;
			// The mod ID in the link depends on whether the selected install is a tss mod.
			OpenURL($@"https://www.markmods.com/The_Mods/viewmod&modcatID=3&modID={(((InstallDir)cmbInstallDir.SelectedItem).tss ? 55 : 54)}/");
		}

		private void BtnToggleAutoDownload_Click(object sender, RoutedEventArgs e)
		{
			if (cmbInstallDir.SelectedItem == null) return;
			// After changing files, the state is read back from disk instead of flipping the
			// checkbox locally.
			Tools.ToggleAutoDownload((InstallDir)cmbInstallDir.SelectedItem);
			UpdateToolStates();
		}

		private void BtnToggleAntics_Click(object sender, RoutedEventArgs e)
		{
			if (cmbInstallDir.SelectedItem == null) return;
			Tools.ToggleAntics((InstallDir)cmbInstallDir.SelectedItem);
			UpdateToolStates();
		}

		private void BtnToggleSpecialNicknameCharacters_Click(object sender, RoutedEventArgs e)
		{
			if (cmbInstallDir.SelectedItem == null) return;
			Tools.ToggleSpecialNicknameCharacters((InstallDir)cmbInstallDir.SelectedItem);
			UpdateToolStates();
		}

		private void BtnToggleLowGPUMemWarn_Click(object sender, RoutedEventArgs e)
		{
			if (cmbInstallDir.SelectedItem == null) return;
			// Refresh happens only when the toggle reports success; otherwise the user is warned
			// and the button state is left as it was.
			if (Tools.ToggleLowGPUMemWarn(((InstallDir)cmbInstallDir.SelectedItem).exe))
			{
				UpdateToolStates();
			}
			else
			{
				MessageBox.Show("Failed to toggle Low Video Card Memory Warning.", "Low Video Card Memory Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		/////////////////////////////
		// Launch
		/////////////////////////////

		private void BtnRun_Click(object sender, RoutedEventArgs e)
		{
			InstallDir installDir = (InstallDir)cmbInstallDir.SelectedItem;
			if (installDir != null)
			{
				string password = pwPassword.Password.Trim();
				string nickname = txtNickname.Text.Trim();
				// Empty nickname and password become null so LaunchGame receives no value rather
				// than an empty string.
				if (string.IsNullOrEmpty(nickname)) nickname = null;

				string address = ((Server)dataGridServers.SelectedItem)?.Address;
				string ip = address;
				int port = 10480;
				if (address != null)
				{
					string[] parts = ip.Split(':', 2);
					if (parts.Length == 2)
					{
						ip = parts[0];
						port = int.Parse(parts[1]);
					}
				}

				password = string.IsNullOrEmpty(password) ? null : password;

				bool? launch = true;
				if (address != null)
				{
					// The Unreal status query goes to the game port plus 2, matching QueryUtil's
					// queryPort + 1 when queryPort is the base port plus 1.
					Dictionary<string, string> serverInfo = new Unreal(ip, port + 2, Unreal.Command.STATUS).Query();
					// check if the lobby is full
					if (serverInfo != null && (int.TryParse(serverInfo["CurrentPlayers"], out int currentPlayers) && int.TryParse(serverInfo["MaxPlayers"], out int maxPlayers)))
					{
						if (currentPlayers >= maxPlayers)
						{
							// For a full server the joining dialog decides; a false or null result
							// cancels the launch.
							launch = new JoiningDialog(this, ip, port).ShowDialog();
						}
					}
					else
					{
						// could not query, launch anyway
						launch = true;
					}
				}

				// With no server selected, launch stays true and the game starts without an
				// address.
				if (launch == true)
				{
					Tools.LaunchGame(installDir, address, password, nickname);
				}
			}
		}

		/////////////////////////////
		// Universal
		/////////////////////////////

		public static void OpenURL(string url)
		{
			// The literal text "null" is rejected as well as empty strings, so a menu Tag holding
			// "null" opens nothing.
			if (!string.IsNullOrEmpty(url) && url != "null")
			{
				// UseShellExecute lets the system's default handler open the URL.
				_ = Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
			}
		}

		private void TxtNickname_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Saved on every keystroke; App writes Settings to disk when the application exits.
			Settings.Default.nickname = txtNickname.Text;
		}

		private void FileExit_Click(object sender, RoutedEventArgs e)
		{
			Application.Current.Shutdown();
		}

		private void MenuSocial_Click(object sender, RoutedEventArgs e)
		{
			// Each social menu item carries its URL in its Tag.
			OpenURL((string)((FrameworkElement)sender).Tag);
		}

		private void FileSettings_Click(object sender, RoutedEventArgs e)
		{
			// Only a confirmed dialog reloads the install list, since the saved paths may have
			// changed.
			if (SettingsDialog.ShowDialog(this) == true)
			{
				RefreshInstallDirs();
				InstallDir installDir = (InstallDir)cmbInstallDir.SelectedItem;
				if (installDir != null)
				{
					Settings.Default.defaultMod = installDir.name;
					UpdateToolStates(installDir);
				}
			}
		}

		/////////////////////////////
		// Server Buttons
		/////////////////////////////

		private bool ServerFilter(object item)
		{
			// Empty search shows every server; otherwise a server stays visible when its name
			// contains the search text, ignoring case.
			return string.IsNullOrEmpty(txtServerSearch.Text) || !((item as Server).Name.IndexOf(txtServerSearch.Text, StringComparison.OrdinalIgnoreCase) == -1);
		}

		private void TxtServerSearch_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Refresh makes the view run ServerFilter again against the new text.
			CollectionViewSource.GetDefaultView(dataGridServers.ItemsSource).Refresh();
		}

		private void BtnRefresh_Click(object sender, RoutedEventArgs e)
		{
			ServersRefresh();
		}

		private void ServersRefresh(bool update = false)
		{
			// Both buttons stay disabled until Servers_RefreshComplete fires, so a second refresh
			// cannot start during one in progress.
			btnRefresh.IsEnabled = btnUpdate.IsEnabled = false;
			if (update)
			{
				// On Update, the server list is updated first and then refreshed.
				Settings.Default.servers.Update();
			}
			Settings.Default.servers.Refresh();
		}

		private void Servers_RefreshComplete()
		{
			// Button states are set on the UI thread, whichever thread raises RefreshComplete.
			Dispatcher.Invoke(() =>
			{
				btnRefresh.IsEnabled = btnUpdate.IsEnabled = true;
			});
		}

		private void BtnUpdate_Click(object sender, RoutedEventArgs e)
		{
			ServersRefresh(true);
		}

		/////////////////////////////
		// DataGridServers
		/////////////////////////////

		private void DataGridServersCM_Add(object sender, RoutedEventArgs e)
		{
			AddServerDialog.Server set = AddServerDialog.ShowDialog(this, true);
			if (set != null)
			{
				CustomServer customServer = new CustomServer(set.address);
				Settings.Default.servers.Add(customServer);
				// Only the new entry is queried, not the whole list.
				customServer.Refresh();
			}
		}

		private void DataGridServersCM_Edit(object sender, RoutedEventArgs e)
		{
			Server server = (Server)dataGridServers.SelectedItem;
			// Only CustomServer entries can be edited; other servers are ignored.
			if (server != null && server is CustomServer)
			{
				AddServerDialog.Server set = AddServerDialog.ShowDialog(this, true, server.Address);
				if (set != null)
				{
					server.Address = set.address;
				}
			}
		}

		private void DataGridServersCM_Delete(object sender, RoutedEventArgs e)
		{
			Server server = (Server)dataGridServers.SelectedItem;
			if (server == null)
			{
				_ = MessageBox.Show(this, "There is no IP address on the list to remove.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			else
			{
				Settings.Default.servers.Remove(server);
			}
		}

		// control editability
		private void DataGridServers_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
		{
			// Edits on read-only columns are cancelled unless the row's server is editable; other
			// columns are always editable.
			e.Cancel = e.Column.IsReadOnly && !((Server)e.Row.Item).IsEditable;
		}

		private void DataGridServers_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			Server server = (Server)dataGridServers.SelectedItem;
			if (server != null)
			{
				int foundIndex = -1;
				for (int i = 0; i < cmbInstallDir.Items.Count; i++)
				{
					InstallDir installDir = (InstallDir)cmbInstallDir.Items[i];
					// The first mod whose name and version both match the server is selected; with
					// no match the index becomes -1, clearing the selection, and
					// CmbInstallDir_SelectionChanged then does nothing.
					if (server.mod.Equals(installDir.name) && server.ver.Equals(installDir.version))
					{
						foundIndex = i;
						break;
					}
				}
				cmbInstallDir.SelectedIndex = foundIndex;
			}
		}
	}
}
