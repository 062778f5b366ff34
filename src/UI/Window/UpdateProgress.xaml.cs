/*
 * Dialog that downloads one file to a given path and starts the download as soon as it is
 * constructed. Progress events drive the progress bar. The completion event sets DialogResult,
 * which closes the window, so ShowDialog returns true only when the download ended without error
 * or cancellation.
 */
using System.ComponentModel;
using System.Net;
using System.Windows;

namespace S4Launcher.UI.Window
{
    public partial class UpdateProgress
    {
        public UpdateProgress(string address, string fileName)
        {
            InitializeComponent();
            DataContext = this;
            // Pressing the left button anywhere on the window lets it be dragged.
            MouseLeftButtonDown += (sender, e) => DragMove();

            using (var wc = new WebClient())
            {
                wc.DownloadProgressChanged += WebClient_DownloadProgressChanged;
                wc.DownloadFileCompleted += WebClient_DownloadFileCompleted;
                wc.DownloadFileTaskAsync(address, fileName);
            }
        }

        private void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // A failed download is reported before the window closes with a false result.
                MessageBox.Show("Failed to download the update: " + e.Error.Message, "Update Failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Closes the window; true only when the whole file arrived.
            DialogResult = e.Error == null && !e.Cancelled;
        }

        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
        }
    }
}
