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
            DragMove();

            using (var wc = new WebClient())
            {
                wc.DownloadProgressChanged += WebClient_DownloadProgressChanged;
                wc.DownloadFileCompleted += WebClient_DownloadFileCompleted;
                wc.DownloadFileTaskAsync(address, fileName);
            }
        }

        private void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Close();
        }

        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
        }
    }
}
