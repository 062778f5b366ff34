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
                Process.Start(new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName)
                {
                    Verb = "runas",
                    UseShellExecute = true
                });
                Application.Current.Shutdown();
            }
        }

        public static bool IsAdmin()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
