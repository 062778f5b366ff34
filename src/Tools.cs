/*
 * Launcher helpers that act on a game installation. They resolve paths to the copy Windows
 * actually uses, flip settings in the game's INI file, add or remove a package file, convert
 * screenshots, start the game with a connect address, and read or rewrite a six-byte sequence in
 * the game executable. The settings and file helpers pass their paths through Virtualize first, so
 * edits reach the per-user VirtualStore copy when that copy is in effect. Access and security
 * failures go to HandleAccessError, which may relaunch the launcher elevated; other exceptions
 * reach the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using S4Launcher.Model;
using S4Launcher.Properties;

namespace S4Launcher
{
    public class Tools
    {
        /// <summary>
        /// The file positions checked in this order for the six-byte sequences below. The first
        /// position holding a recognized sequence decides the result.
        /// </summary>
        private static readonly long[] offsets = { 0x109BF, 0x10B5F, 0x10BDE };
        private static readonly byte[] toggleLowGPUMemWarnOriginal = { 0x0F, 0x85, 0x5C, 0x01, 0x00, 0x00 }; // Shows the warning.
        private static readonly byte[] toggleLowGPUMemWarnFixA     = { 0xE9, 0x5D, 0x01, 0x00, 0x00, 0x00 }; // Doesn't show the warning.
        private static readonly byte[] toggleLowGPUMemWarnFixB     = { 0x90, 0xE9, 0x5C, 0x01, 0x00, 0x00 }; // Doesn't show the warning.

        /// <summary>
        /// Combines the segments under the install directory and returns the VirtualStore copy when
        /// Windows would use it. For example, "C:\Program Files (x86)\Game\System\Swat4.ini" maps
        /// to "%LOCALAPPDATA%\VirtualStore\Program Files (x86)\Game\System\Swat4.ini", which is
        /// returned only when that file exists and is at least as new as the original.
        /// </summary>
        internal static string Virtualize(InstallDir installDir, params string[] paths)
        {
            string fullPath = Path.GetFullPath(Path.Combine(installDir.directory, Path.Combine(paths)));
            // Check if the path is within %ProgramFiles(x86)% using a relative path
            // and rooting against the Program Files path. If the result is a relative
            // path that doesnt climb above the program files path, it must be a
            // subdirectory and therefore location restricted to virtualisation. This
            // needs to use the relative path approach because we don't know if the
            // answer has to be %ProgramFiles(x86)% or %ProgramFiles% because this can
            // be a 32-bit process on a 64-bit machine or vice versa.
            string relativePath = Path.GetRelativePath(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86, Environment.SpecialFolderOption.DoNotVerify), fullPath);
            // The path lies outside Program Files when the relative path is "..", climbs with
            // "..\" or "../", or comes back rooted. A game on another drive, such as D:\, gives a
            // rooted result. "." means the path is the Program Files folder itself, which is also
            // excluded.
            if (relativePath != ".." && relativePath != "." &&
                !relativePath.StartsWith("../") && !relativePath.StartsWith("..\\") &&
                !Path.IsPathRooted(relativePath))
            {
                // The VirtualStore path mirrors the full path below its drive root.
                string virtualFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "VirtualStore", Path.GetRelativePath(Path.GetPathRoot(fullPath), fullPath));
                // If the VirtualStore entry doesn't exist, Windows will use the
                // Program Files entry. If it exists and is newer, it takes priority so
                // be respectful and use that version instead.
                if (File.Exists(virtualFile) && File.GetLastWriteTimeUtc(virtualFile) >= File.GetLastWriteTimeUtc(fullPath))
                {
                    return virtualFile;
                }
            }
            return fullPath;
        }

        internal static void ConvertScreenshots(InstallDir installDir)
        {
            try
            {
                var systemDir = Virtualize(installDir, "System");
                var converted = 0;
                foreach (string file in Directory.GetFiles(systemDir, "Shot*.bmp", SearchOption.TopDirectoryOnly))
                {
                    var bmp = new PngBitmapEncoder();
                    bmp.Frames.Add(BitmapFrame.Create(new Uri(file)));
                    string newName = Path.Combine(Directory.GetParent(file).FullName, Path.GetFileNameWithoutExtension(file) + ".png");
                    // Existing PNGs are never overwritten, so a rerun converts only new shots, and
                    // the count reflects only files written this time.
                    if (!File.Exists(newName))
                    {
                        using Stream stream = new FileStream(newName, FileMode.CreateNew);
                        bmp.Save(stream);
                        converted++;
                    }
                }
                // One conversion reads "Converted 1 screenshot in ..."; zero or two or more get
                // "screenshots".
                MessageBox.Show(string.Format("Converted {0} screenshot{1} in {2}.", converted, converted == 1 ? "" : "s", systemDir));
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is SecurityException)
            {
                HandleAccessError(ex);
            }
        }

        internal static void ToggleAutoDownload(InstallDir installDir)
        {
            try
            {
                // Swat4X.ini is used when installDir.tss is set. The INI is saved back to the same
                // resolved path it was read from, so the virtualized copy is the one edited when
                // it is in use.
                var ini = new SwatIniFile(Virtualize(installDir, "System", installDir.tss ? "Swat4X.ini" : "Swat4.ini"));
                var section = ini["IpDrv.TcpNetDriver"];
                // Only the exact text "True" turns into "False". Any other value, including a
                // missing key (null), becomes "True", and a missing key is appended to the
                // section.
                section["AllowDownloads"] = (section["AllowDownloads"] == "True") ? "False" : "True";
                ini.Save();
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is SecurityException)
            {
                HandleAccessError(ex);
            }
        }

        internal static void ToggleAntics(InstallDir installDir)
        {
            try
            {
                string file = Virtualize(installDir, "System", "antics_v1.u");
                // The file's presence is the toggle state: an existing file is deleted, and a
                // missing one is written from the embedded resource.
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                else
                {
                    File.WriteAllBytes(file, Resources.antics_v1);
                }
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is SecurityException)
            {
                HandleAccessError(ex);
            }
        }

        internal static void ToggleSpecialNicknameCharacters(InstallDir installDir)
        {
            try
            {
                var ini = new SwatIniFile(Virtualize(installDir, "System", installDir.tss ? "Swat4X.ini" : "Swat4.ini"));
                var section = ini["Engine.Engine"];
                // "eng" switches to "int", and any other value, or none, switches to "eng".
                section["Language"] = (section["Language"] == "eng") ? "int" : "eng";
                ini.Save();
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is SecurityException)
            {
                HandleAccessError(ex);
            }
        }

        internal static void LaunchGame(InstallDir installDir, string address = null, string password = null, string nickname = null)
        {
            var info = new ProcessStartInfo
            {
                ErrorDialog = true,
                UseShellExecute = true,
                FileName = installDir.exe,
                WorkingDirectory = Path.Combine(installDir.directory, "System"),
            };
            if (address != null)
            {
                if (password != null)
                {
                    address += "?Password=" + password;
                }
                if (nickname != null)
                {
                    address += "?Name=" + nickname;
                }
                // ?swatlauncher=1 distinguishes connections from launcher vs non-launcher
                // client.
                address += "?swatlauncher=1";
                info.ArgumentList.Add(address);
            }
            // Always add -nointro to ignore SWAT Authorized/Licensed messages.
            info.ArgumentList.Add("-nointro");
            Process.Start(info);
        }

        /// <summary>
        /// An administrator only sees the error, since elevating cannot add rights. Anyone else is
        /// offered a restart, and Windows.Elevate ends this process once the elevated copy has
        /// started.
        /// </summary>
        private static void HandleAccessError(Exception ex, string message = null)
        {
            if (message == null)
            {
                message = "Could not perform the selected operation";
            }
            if (Windows.IsAdmin())
            {
                MessageBox.Show(message + ": " + ex.Message, "Access Exception", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                if (MessageBox.Show(message + ": " + ex.Message + "\n\nDo you want to restart the launcher with admin privileges?", "Access Exception", MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
                {
                    Windows.Elevate();
                }
            }
        }

        /// <summary>
        /// Opens the exe with FileShare.ReadWrite so the check also works while another process has
        /// it open for writing. It returns true when the first recognized sequence is the
        /// warning-showing original, false when it is either non-warning sequence, and null when no
        /// position matches or the file cannot be read.
        /// </summary>
        public static bool? IsLowGPUMemWarn(string exeFile)
        {
            try
            {
                using FileStream fileStream = new FileStream(exeFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4096, FileOptions.SequentialScan);

                byte[] buffer = new byte[6];
                Span<byte> bufferSpan = buffer.AsSpan();
                foreach (var offset in offsets)
                {
                    fileStream.Seek(offset, SeekOrigin.Begin);
                    // A short read, such as a position past the end of a smaller file, skips that
                    // position.
                    if (fileStream.Read(buffer) == 6)
                    {
                        if (bufferSpan.SequenceEqual(toggleLowGPUMemWarnOriginal))
                        {
                            return true;
                        }
                        if (bufferSpan.SequenceEqual(toggleLowGPUMemWarnFixA) ||
                            bufferSpan.SequenceEqual(toggleLowGPUMemWarnFixB))
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is SecurityException)
            {
                HandleAccessError(ex, "Failed to check status of Low Video Card Memory Warning, unable to read EXE file");
            }
            catch (IOException)
            {
                // The exe is held elsewhere with no sharing; the status is unknown.
            }
            return null;
        }

        /// <summary>
        /// Opens the exe exclusively, so any other open handle makes the constructor throw and the
        /// method return false. Only the first position holding a recognized sequence is rewritten.
        /// The original becomes the toggleLowGPUMemWarnFixA bytes, and either non-warning sequence
        /// goes back to the original, so starting from toggleLowGPUMemWarnFixB, two toggles end at
        /// toggleLowGPUMemWarnFixA. It returns false when nothing matched.
        /// </summary>
        public static bool ToggleLowGPUMemWarn(string exeFile)
        {
            try
            {
                using FileStream fileStream = new FileStream(exeFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.SequentialScan);

                byte[] buffer = new byte[6];
                Span<byte> bufferSpan = buffer.AsSpan();
                foreach (var offset in offsets)
                {
                    fileStream.Seek(offset, SeekOrigin.Begin);
                    if (fileStream.Read(buffer) == 6)
                    {
                        // Rewind the stream to the previous 6 bytes so that we can
                        // write back any changes in-place.
                        fileStream.Seek(-6, SeekOrigin.Current);
                        if (bufferSpan.SequenceEqual(toggleLowGPUMemWarnOriginal))
                        {
                            fileStream.Write(toggleLowGPUMemWarnFixA);
                            return true;
                        }
                        if (bufferSpan.SequenceEqual(toggleLowGPUMemWarnFixA))
                        {
                            fileStream.Write(toggleLowGPUMemWarnOriginal);
                            return true;
                        }
                        if (bufferSpan.SequenceEqual(toggleLowGPUMemWarnFixB))
                        {
                            fileStream.Write(toggleLowGPUMemWarnOriginal);
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is SecurityException)
            {
                HandleAccessError(ex);
            }
            catch (IOException)
            {
                // The exe is open elsewhere, e.g. while the game runs.
            }
            return false;
        }
    }
}
