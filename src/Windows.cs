/*
 * Reports whether the current user token is in the Administrators role, and relaunches the
 * launcher elevated when it is not.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Principal;
using System.Windows;

namespace S4Launcher
{
    internal class Windows
    {
        public static void Elevate()
        {
            if (!IsAdmin())
            {
                try
                {
                    // Starting with the "runas" verb shows the elevation prompt. Declining it
                    // throws Win32Exception, and the current process keeps running.
                    Process.Start(new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName)
                    {
                        Verb = "runas",
                        UseShellExecute = true
                    });
                }
                catch (Win32Exception)
                {
                    // The elevation prompt was declined; keep running without admin rights.
                    return;
                }
                // Once the elevated copy has started, this instance shuts down so only that copy
                // remains.
                Application.Current.Shutdown();
            }
        }

        public static bool IsAdmin()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
