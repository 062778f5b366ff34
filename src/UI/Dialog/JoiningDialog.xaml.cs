/*
 * Polls a game server on a background task until it reports a free player slot, then closes with a
 * true result; it closes with false when polling gives up or the user cancels. The task, the
 * Cancel button and the Closing handler share one CancellationTokenSource, which the task disposes
 * and clears on the UI thread when it ends.
 */
using S4Launcher.Model;
using SWAT4Lib.Query;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace S4Launcher.UI.Dialog {
    using Window=System.Windows.Window;

    /// <summary>
    /// Interaction logic for JoiningDialog.xaml
    /// </summary>
    public partial class JoiningDialog:Window {
        private CancellationTokenSource joinServerCancel;


        public JoiningDialog(Window window,string ip,int port) {
            Owner=window;
            InitializeComponent();

            joinServerCancel=new CancellationTokenSource();
            Task.Run(() => {
                try {
                    joinServerCancel.Token.ThrowIfCancellationRequested();
                    // timeout is a failure budget: each full-server reply adds one, each failed
                    // query clamps it to 5 and subtracts one, and a negative value ends polling.
                    // From 0 a single failure ends it; after ten full replies it is 10, and
                    // failures take it to 4, 3, 2, 1, 0, -1, so six in a row end it.
                    int timeout=0;
                    while(true) {
                        if(timeout<0) {
                            // DialogResult can only be set on the UI thread, and setting it also
                            // closes the window.
                            Application.Current.Dispatcher.Invoke(() => {
                                DialogResult=false;
                                MessageBox.Show("Attempt to query the server has failed.\nServer is probably offline or changing maps.","Query failed.",MessageBoxButton.OK,MessageBoxImage.Error);
                            });
                            break;
                        }
                        joinServerCancel.Token.ThrowIfCancellationRequested();
                        try {
                            // The info query goes to the game port plus two, e.g. 10482 for a game
                            // port of 10480.
                            var res=new Unreal(ip,port+2,Unreal.Command.info).Query();
                            // A null reply or a player count that does not parse counts as a
                            // failed query.
                            if(res!=null && int.TryParse(res["CurrentPlayers"],out int players)
                                       && int.TryParse(res["MaxPlayers"],out int max)) {
                                if(players<max) {   // 1 empty slot is enough
                                    Application.Current.Dispatcher.Invoke(() => {
                                        DialogResult=true;
                                    });
                                    break;
                                } else {
                                    timeout++;
                                }
                            } else {
                                timeout=Math.Min(timeout,5)-1;  // Query was probably sent while server was creating a new world
                            }
                        } catch(Exception) {
                            timeout=Math.Min(timeout,5)-1;  // Query was probably sent while server was creating a new world
                        }
                        Thread.Sleep(1000);
                    }
				} catch {
                    // joinServer task cancelled
                } finally {
                    // Disposed and nulled on the UI thread, so the Cancel and Closing handlers
                    // never see a disposed source.
                    Application.Current.Dispatcher.Invoke(() => {
                        joinServerCancel.Dispose();
                        joinServerCancel=null;
                    });
                }
            },joinServerCancel.Token);
        }


        /// <summary>
        /// The source is null once the task has finished, so Cancel signals the task only while it
        /// still runs.
        /// </summary>
        private void BtnCancel_Click(object sender,RoutedEventArgs e) {
            if(joinServerCancel!=null) {
                joinServerCancel.Cancel();
            }
            DialogResult=false;
        }


        /// <summary>
        /// Closing the window any other way, such as from the title bar, also stops the polling
        /// task.
        /// </summary>
        private void Window_Closing(object sender,System.ComponentModel.CancelEventArgs e) {
            if(joinServerCancel!=null) {
                joinServerCancel.Cancel();
            }
        }
    }
}
