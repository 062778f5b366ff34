/*
 * Reports an exception in a modal window that shows its innermost cause, with buttons to toggle
 * the full details, copy them, carry on, or end the process with exit code 1.
 */
using System;
using System.Reflection;
using System.Windows;

namespace S4Launcher.UI.Dialog {
    using Window=System.Windows.Window;

    /// <summary>
    /// Interaction logic for ExceptionDialog.xaml
    /// </summary>
    public partial class ExceptionDialog:Window {
        public ExceptionDialog(Exception ex) {
            InitializeComponent();

            Exception e = ex;
            // Walks to the innermost exception, so both the detail text and the appended message
            // describe the root cause and not a wrapper.
            while(e.InnerException!=null) {
                e=e.InnerException;
            }
            txtException.Text=e.ToString();
            txtMessage.Text+="\n\n"+e.Message;
        }


        private void BtnDetails_Click(object sender,RoutedEventArgs e) {
            txtException.Visibility=txtException.Visibility==Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }


        private void BtnCopy_Click(object sender,RoutedEventArgs e) {
            Clipboard.SetText(txtException.Text);
        }


        private void BtnContinue_Click(object sender,RoutedEventArgs e) {
            DialogResult=true;
        }


        private void BtnQuit_Click(object sender,RoutedEventArgs e) {
            Environment.Exit(1);
        }


        public static bool ShowDialog(Window parent,Exception ex) {
            // Reads WPF's non-public IsSourceWindowNull getter through reflection, so a parent
            // without a live native window is dropped as Owner, since WPF throws
            // InvalidOperationException when Owner is set to a window that was never shown.
            var prop=typeof(Window).GetProperty("IsSourceWindowNull",BindingFlags.NonPublic|BindingFlags.DeclaredOnly|BindingFlags.Instance);
            var isSourceWindowNull=(Func<Window,bool>)Delegate.CreateDelegate(typeof(Func<Window,bool>),prop.GetMethod);
            if(parent!=null && isSourceWindowNull(parent)) {
                parent=null;
            }

            var dlg=new ExceptionDialog(ex) { Owner=parent };
            // True only when Continue was pressed; closing the window leaves DialogResult null,
            // which gives false.
            return dlg.ShowDialog()==true;
        }
    }
}
