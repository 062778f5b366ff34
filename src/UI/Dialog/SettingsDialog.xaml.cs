/*
 * Edits the user settings, chiefly the ordered list of SWAT 4 installation folders, directly on
 * Settings.Default while the window is open. OK saves them; Cancel reloads the stored values, but
 * only when a folder handler here has set settingsChanged. Folders are picked with a WinForms
 * folder browser owned by this window through IWin32Window, and a folder is accepted only if one
 * of its direct subfolders passes InstallDir's checks.
 */
using S4Launcher.Model;
using S4Launcher.Properties;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Forms=System.Windows.Forms;

namespace S4Launcher.UI.Dialog {
    using Window=System.Windows.Window;

    /// <summary>
    /// Interaction logic for SettingsDialog.xaml
    /// </summary>
    public partial class SettingsDialog:Window,Forms.IWin32Window {
        /// <summary>
        /// Set only by the folder list handlers below.
        /// </summary>
        private bool settingsChanged=false;


        public SettingsDialog() {
            InitializeComponent();
        }


        /// <summary>
        /// Lets the folder picker be owned by this dialog.
        /// </summary>
        IntPtr Forms.IWin32Window.Handle=>new WindowInteropHelper(this).Handle;


        private void BtnOk_Click(object sender,RoutedEventArgs e) {
            Settings.Default.Save();
            DialogResult=true;
        }


        private void BtnCancel_Click(object sender,RoutedEventArgs e) {
            if(settingsChanged) {
                Settings.Default.Reload();
            }
        }

        public static bool ShowDialog(Window parent) {
            var dlg=new SettingsDialog { Owner=parent };
            return dlg.ShowDialog()==true;
        }


        #region Installation folder

        private void SwatInstallPathsAdd_Click(object sender,RoutedEventArgs e) {
            string path=SelectSwatInstallPath();
            // Null means the user cancelled or no installation was found; a folder already in the
            // list is not added again.
            if(path!=null && !Settings.Default.SwatInstallPaths.Contains(path)) {
                Settings.Default.SwatInstallPaths.Add(path);
                settingsChanged=true;
            }
        }


        private void SwatInstallPathsEdit_Click(object sender,RoutedEventArgs e) {
            int index=lstSwatInstallPaths.SelectedIndex;
            if(index!=-1) {
                string path=SelectSwatInstallPath(Settings.Default.SwatInstallPaths[index]);
                // Picking the same folder or one already listed leaves the list unchanged.
                if(path!=null && path!=Settings.Default.SwatInstallPaths[index] && !Settings.Default.SwatInstallPaths.Contains(path)) {
                    Settings.Default.SwatInstallPaths[index]=path;
                    settingsChanged=true;
                }
            }
        }


        private void SwatInstallPathsRemove_Click(object sender,RoutedEventArgs e) {
            int index=lstSwatInstallPaths.SelectedIndex;
            if(index!=-1) {
                Settings.Default.SwatInstallPaths.RemoveAt(index);
                settingsChanged=true;
            }
        }


        private void LstSwatInstallPaths_SelectionChanged(object sender,SelectionChangedEventArgs e) {
            // The context-menu Edit and Remove items and the Remove, Move Up and Move Down buttons
            // are enabled together, only while a row is selected.
            bool selectionIsValid=ctxSwatInstallPathsEdit.IsEnabled=ctxSwatInstallPathsRemove.IsEnabled=lstSwatInstallPaths.SelectedIndex>-1;
            btnSwatInstallPathsRemove.IsEnabled=selectionIsValid;
            btnSwatInstallPathsMoveDown.IsEnabled=selectionIsValid;
            btnSwatInstallPathsMoveUp.IsEnabled=selectionIsValid;
		}


        private string SelectSwatInstallPath(string currentPath=null) {
            var dialog=new Forms.FolderBrowserDialog {
                UseDescriptionForTitle=true,
                SelectedPath=currentPath ?? "",
                Description="Select SWAT 4 Installation Folder"
            };
            // Each OK scans the chosen folder's immediate subfolders; the first whose InstallDir
            // construction throws no missing file or directory error makes the chosen folder the
            // result, so the chosen folder is the parent of a game folder holding System and
            // Version.ini.
            while(dialog.ShowDialog(this)==Forms.DialogResult.OK) {
                foreach(string dir in Directory.GetDirectories(dialog.SelectedPath, "*", SearchOption.TopDirectoryOnly)) {
                    try {
                        new InstallDir(dir);
                        return dialog.SelectedPath;
                    } catch(Exception e) when(e is FileNotFoundException || e is DirectoryNotFoundException) {
                        continue;
                    }
                }
                // Only OK in the message box reopens the picker; anything else returns null.
                if(MessageBox.Show("SWAT 4 not found in selected installation directory.\nTry again?","Error",MessageBoxButton.OKCancel)!=MessageBoxResult.OK) {
                    break;
                }
            }
            return null;
        }

        private void SwatInstallPathsMoveUp_Click(object sender,RoutedEventArgs e) {
            int index=lstSwatInstallPaths.SelectedIndex;
            // Index 0 cannot move up, and the unselected value -1 also fails this test.
            if(index>0) {
                Settings.Default.SwatInstallPaths.Move(index,index-1);
                settingsChanged=true;
			}
		}


        private void SwatInstallPathsMoveDown_Click(object sender,RoutedEventArgs e) {
            int index=lstSwatInstallPaths.SelectedIndex;
            // The last row cannot move down; e.g. with 3 paths only indexes 0 and 1 move.
            if(index!=-1 && index<(Settings.Default.SwatInstallPaths.Count-1)) {
                Settings.Default.SwatInstallPaths.Move(index,index+1);
                settingsChanged=true;
			}
		}

		#endregion
	}
}
