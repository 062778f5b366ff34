/*
 * Shows a modal dialog that asks for a server address and, unless in address-only mode, a name,
 * then hands them back as a small name and address pair. The static ShowDialog creates the window,
 * waits for it to close and reads the text boxes directly, while the window is its own DataContext
 * so the XAML can reach Address.
 */
using System.Windows;

namespace S4Launcher.UI.Dialog {
    using Window=System.Windows.Window;

    /// <summary>
    /// Interaction logic for AddServerDialog.xaml
    /// </summary>
    public partial class AddServerDialog:Window {
        public string Address { get; set; }


        public AddServerDialog(bool addressOnly, string address=null) {
            InitializeComponent();

            if(addressOnly) {
                lblName.Visibility=txtName.Visibility=Visibility.Collapsed;
            }
            if(address!=null) {
                Address=address;
            }
            // The title changes only when an existing address is being edited in address-only
            // mode.
            if(addressOnly && address!=null) {
                Title="Edit IP";
            }
            DataContext=this;
        }


        private void BtnOk_Click(object sender,RoutedEventArgs e) {
            DialogResult=true;
        }


        public static Server ShowDialog(Window parent,bool addressOnly,string address=null) {
            var dlg=new AddServerDialog(addressOnly,address) { Owner=parent };
            bool? result=dlg.ShowDialog();

            // A blank address yields null even after OK, and a blank name falls back to the
            // address, so a returned name is never empty.
            if(result==true && !string.IsNullOrEmpty(dlg.txtAddress.Text)) {
                return new Server(string.IsNullOrEmpty(dlg.txtName.Text) ? dlg.txtAddress.Text : dlg.txtName.Text,dlg.txtAddress.Text);
            }
            return null;
        }


        public class Server {
            public readonly string name;
            public readonly string address;

            public Server(string name,string address) {
                this.name=name;
                this.address=address;
            }
        }
    }
}
