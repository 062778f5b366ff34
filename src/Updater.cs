/*
 * Performs the launcher's self-update across two runs of the same program. A normal run asks
 * Model.Update for the latest release; if it is newer and the user accepts, it downloads that
 * release into the temp folder under this exe's file name. It then starts the download elevated
 * with "-update" followed by this exe's path, and shuts down. The downloaded copy recognizes that
 * argument, copies itself over the old exe, starts it and shuts down as well. Keeping the same
 * file name is what lets the second run recognize itself.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using S4Launcher.UI.Window;

namespace S4Launcher
{
    internal class Updater
    {
        internal static void Check()
        {
            // Parse command line arguments.
            var args = System.Environment.GetCommandLineArgs();
            var cl = new Dictionary<string, string>(); // keys and values may be NULL
            var freeKey = 0;
            // A "-key value" pair is stored under the key without its dash. Every other argument,
            // including a dash flag with no value and the program path in args[0], is stored as-is
            // under "0", "1", and so on. For example, {"app.exe", "-update", "C:\L\app.exe"} gives
            // {"0": "app.exe", "update": "C:\L\app.exe"}.
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith('-'))
                {
                    if (i + 1 < args.Length && !args[i + 1].StartsWith('-'))
                    {
                        cl[args[i].Substring(1)] = args[i + 1];
                        i++;
                    }
                    else
                    {
                        cl.Add($"{freeKey++}", args[i]);
                    }
                }
                else
                {
                    cl.Add($"{freeKey++}", args[i]);
                }
            }
            // Check if the app needs to update itself.
            var me = Process.GetCurrentProcess().MainModule.FileName;
            var exe = Path.GetFileName(me);
            // The update run is recognized only when the target exists and has the same file name
            // as this exe, compared case-sensitively.
            if (cl.TryGetValue("update", out var update) && File.Exists(update) && Path.GetFileName(update) == exe)
            {
                // This is the new copy of ourselves, we need to update our old half.
                bool success = false;
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                // Try to copy ourselves over. We'll wait until the origin-half closes.
                while (!success && stopwatch.ElapsedMilliseconds < 30 * 1000) // but if after 30 seconds, it still failed...
                {
                    try
                    {
                        // The copy fails while the old process still holds its exe, so it is
                        // retried every 500 ms for up to 30 seconds.
                        File.Copy(me, update, true);
                        success = true; // Don't keep hammering.
                    }
                    catch
                    {
                        Thread.Sleep(500);
                    }
                }
                stopwatch.Stop();
                var title = Application.ResourceAssembly.GetName().Name;
                if (success)
                {
                    MessageBox.Show(title + " will now restart.", "Update Complete", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Starts the replaced exe at its original path without arguments, so that run
                    // takes the normal branch.
                    Process.Start(update);
                }
                else
                {
                    MessageBox.Show("Please close all " + title + " windows, then try again.", "Update Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                Application.Current.Shutdown();
            }
            else
            {
                var onlineVersion = Model.Update.GetLatestUpdate();
                if (onlineVersion != null)
                {
                    var currentVersion = Application.ResourceAssembly.GetName().Version;
                    // Only a strictly newer version leads to the prompt.
                    if (onlineVersion.Version > currentVersion)
                    {
                        var updateView = new Update(onlineVersion);
                        if (updateView.ShowDialog().Value)
                        {
                            // GetTempPath ends in a separator, so this names a file directly in
                            // the temp folder with this exe's file name, which the -update check
                            // requires.
                            var toUpdate = Path.GetTempPath() + exe;
                            var progress = new UpdateProgress(onlineVersion.File, toUpdate);
                            // A failed or cancelled download, or a closed dialog, leaves this
                            // version running.
                            if (progress.ShowDialog() != true)
                            {
                                return;
                            }
                            try
                            {
                                // The copy is started with the elevation verb because it must
                                // write over this exe's file. The quotes keep a path with spaces
                                // as one argument.
                                Process.Start(new ProcessStartInfo
                                {
                                    FileName = toUpdate,
                                    Arguments = "-update \"" + me + "\"",
                                    Verb = "RunAs", // Run as admin.
                                    UseShellExecute = true,
                                });
                            }
                            catch (Win32Exception)
                            {
                                // The elevation prompt was declined; keep running this version.
                                return;
                            }
                            // This process exits so that its exe is released for the copy loop in
                            // the new run.
                            Application.Current.Shutdown();
                        }
                    }
                }
            }
        }
    }
}
