// Stand-in for the game's master server (the real one can't be had here). It answers, on
// 127.0.0.1, the \list\ request with the servers it is given, in the GameSpy text form.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Stubs {
    public sealed class MasterServerStub : IDisposable {
        private readonly TcpListener listener;
        private readonly IEnumerable<IDictionary<string,string>> servers;

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>
        /// Listens on the given port, or on a free one when it is 0. Each server is listed at
        /// 127.0.0.1 and its "hostport", with its other keys.
        /// </summary>
        public MasterServerStub(int port,IEnumerable<IDictionary<string,string>> servers) {
            this.servers=servers;
            listener=new TcpListener(IPAddress.Loopback,port);
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve() {
            while(true) {
                TcpClient client;
                try {
                    client=await listener.AcceptTcpClientAsync();
                } catch(Exception e) when(e is ObjectDisposedException || e is SocketException) {
                    return;
                }
                _=Task.Run(() => Answer(client));
            }
        }

        private async Task Answer(TcpClient client) {
            using(client) {
                var stream=client.GetStream();
                string request="";
                byte[] buffer=new byte[1024];
                int read;
                while(!request.EndsWith("\\final\\") && (read=await stream.ReadAsync(buffer))>0) {
                    request+=Encoding.Latin1.GetString(buffer,0,read);
                }
                if(!request.StartsWith("\\list\\")) {
                    return;
                }
                var reply=new StringBuilder();
                foreach(var server in servers) {
                    reply.Append($"\\ip\\127.0.0.1\\port\\{server["hostport"]}");
                    foreach(var pair in server) {
                        if(pair.Key!="hostport") {
                            reply.Append($"\\{pair.Key}\\{pair.Value}");
                        }
                    }
                }
                reply.Append("\\final\\");
                await stream.WriteAsync(Encoding.Latin1.GetBytes(reply.ToString()));
            }
        }

        public void Dispose() {
            listener.Stop();
        }
    }
}
