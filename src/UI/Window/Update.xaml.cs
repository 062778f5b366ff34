/*
 * Dialog that shows the running and latest version together with the change description, binding
 * to its own properties by making itself the DataContext. OK sets DialogResult to true, which
 * closes the window and makes ShowDialog return true.
 */
using System.Windows;

namespace S4Launcher.UI.Window
{
    public partial class Update
    {
        private readonly Model.Update.LatestUpdate latestUpdate;
        public string Changes => latestUpdate.Description;
        public string CurrentVersion => Application.ResourceAssembly.GetName().Version.ToString();
        public string LatestVersion => latestUpdate.name;

        public Update(Model.Update.LatestUpdate latestUpdate)
        {
            this.latestUpdate = latestUpdate;
            InitializeComponent();

            DataContext = this;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
