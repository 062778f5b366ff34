using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SWAT4Lib.Query {
    /// <summary>
    /// GameSpy v2 binary query: request FE FD 00, a 4-byte id, FF 00 00; the reply is 00, the same
    /// id, then NUL-terminated key and value strings up to an empty key.
    /// </summary>
    public class Gamespy2 {
        private const int Timeout=2000;

        private readonly string ip;
        private readonly int port;

        public Gamespy2(string ip,int port) {
            this.ip=ip;
            this.port=port;
        }

        /// <summary>
        /// The reply's keys, or null when the server doesn't answer in time or the reply can't be
        /// read.
        /// </summary>
        public Dictionary<string,string> Query() {
            try {
                using var client=new UdpClient();
                client.Client.ReceiveTimeout=Timeout;
                client.Connect(ip,port);
                byte[] id=new byte[4];
                Random.Shared.NextBytes(id);
                byte[] request={ 0xFE,0xFD,0x00,id[0],id[1],id[2],id[3],0xFF,0x00,0x00 };
                client.Send(request,request.Length);

                IPEndPoint remote=null;
                byte[] data=client.Receive(ref remote);
                if(data.Length<5 || data[0]!=0x00 || !data.AsSpan(1,4).SequenceEqual(id)) {
                    return null;
                }
                string[] strings=Encoding.Latin1.GetString(data,5,data.Length-5).Split('\0');
                var result=new Dictionary<string,string>();
                for(int i=0;i+1<strings.Length && strings[i]!="";i+=2) {
                    result[strings[i]]=strings[i+1];
                }
                return result;
            } catch(SocketException) {
                return null;
            }
        }
    }
}
