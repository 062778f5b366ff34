// Stand-in for a SWAT 4 game server's query port (the real game server can't be had here).
// It answers, on 127.0.0.1, the GameSpy v1 \status\, \info\ and \rules\ queries and the GameSpy v2
// query from the key/value data it is given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Stubs {
    public sealed class GameServerStub : IDisposable {
        /// <summary>
        /// The keys answered to \info\; \rules\ answers the others, \status\ all of them.
        /// </summary>
        private static readonly string[] infoKeys={ "hostname","hostport","mapname","gametype","gamevariant","gamever","numplayers","maxplayers" };

        private readonly UdpClient udp;
        private readonly IDictionary<string,string> data;
        private int queryId;

        public int Port => ((IPEndPoint)udp.Client.LocalEndPoint).Port;

        /// <summary>
        /// Listens on the given port, or on a free one when it is 0.
        /// </summary>
        public GameServerStub(int port,IDictionary<string,string> data) {
            this.data=data;
            udp=new UdpClient(new IPEndPoint(IPAddress.Loopback,port));
            Task.Run(Serve);
        }

        /// <summary>
        /// Reads a "\key\value..." line, as the data file and the GameSpy v1 text form write it.
        /// </summary>
        public static Dictionary<string,string> Parse(string line) {
            string[] tokens=line.Split('\\');
            var pairs=new Dictionary<string,string>();
            for(int i=1;i+1<tokens.Length;i+=2) {
                pairs[tokens[i]]=tokens[i+1];
            }
            return pairs;
        }

        private async Task Serve() {
            while(true) {
                UdpReceiveResult request;
                try {
                    request=await udp.ReceiveAsync();
                } catch(ObjectDisposedException) {
                    return;
                } catch(SocketException) {
                    continue;
                }
                foreach(byte[] reply in Answer(request.Buffer)) {
                    await udp.SendAsync(reply,reply.Length,request.RemoteEndPoint);
                }
            }
        }

        private List<byte[]> Answer(byte[] request) {
            var replies=new List<byte[]>();
            if(request.Length>=7 && request[0]==0xFE && request[1]==0xFD && request[2]==0x00) {
                // GameSpy v2: 00, the request id, then NUL-terminated keys and values up to an
                // empty key.
                var text=new StringBuilder();
                foreach(var pair in data) {
                    text.Append(pair.Key).Append('\0').Append(pair.Value).Append('\0');
                }
                text.Append('\0');
                replies.Add(new byte[] { 0x00 }.Concat(request[3..7]).Concat(Encoding.Latin1.GetBytes(text.ToString())).ToArray());
                return replies;
            }
            string query=Encoding.Latin1.GetString(request);
            IEnumerable<KeyValuePair<string,string>> pairs;
            if(query.Contains("\\info\\")) {
                pairs=data.Where(pair => infoKeys.Contains(pair.Key));
            } else if(query.Contains("\\rules\\")) {
                pairs=data.Where(pair => !infoKeys.Contains(pair.Key));
            } else if(query.Contains("\\status\\")) {
                pairs=data;
            } else {
                return replies;
            }
            // The reply is split over two datagrams, each tagged with its part number.
            var list=pairs.ToList();
            int id=++queryId, half=(list.Count+1)/2;
            replies.Add(Encoding.Latin1.GetBytes(Text(list.Take(half))+$"\\queryid\\{id}.1"));
            replies.Add(Encoding.Latin1.GetBytes(Text(list.Skip(half))+$"\\queryid\\{id}.2\\final\\"));
            return replies;
        }

        private static string Text(IEnumerable<KeyValuePair<string,string>> pairs) {
            return string.Concat(pairs.Select(pair => $"\\{pair.Key}\\{pair.Value}"));
        }

        public void Dispose() {
            udp.Dispose();
        }
    }
}
