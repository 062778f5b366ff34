/*
 * Asks one question in a modal window and returns the typed answer, or null if the window closes
 * without OK.
 */
using System.Windows;

namespace S4Launcher.UI.Dialog {
    using Window=System.Windows.Window;

    /// <summary>
    /// Interaction logic for InputDialog.xaml
    /// </summary>
    public partial class InputDialog:Window {
        public InputDialog() {
            InitializeComponent();
        }


        private void BtnOk_Click(object sender,RoutedEventArgs e) {
            DialogResult=true;
        }


        public static string ShowDialog(Window parent,string title,string question) {
            var dlg=new InputDialog { Owner=parent,Title=title };
            dlg.txtQuestion.Text=question;

            bool? result=dlg.ShowDialog();
            // An empty answer after OK comes back as an empty string, which callers can tell apart
            // from null for cancel.
            if(result!=true) {
                return null;
            }

            return dlg.txtAnswer.Text;
        }
    }
}
