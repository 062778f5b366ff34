/*
 * Connects to the master server at Host:Port, sends one fixed list request, and reads the
 * backslash-separated reply until it ends with the closing marker or the connection closes. It
 * then turns that reply into Server records. Host and Port are static, so every instance and
 * caller shares them, and a change takes effect on the next Query. Any connect, read or write
 * failure returns an empty list, because parsing only starts once the whole reply has been read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SWAT4Lib {
    /// <summary>
    /// Fetches the server list from the game's master server over TCP.
    /// </summary>
    public class MasterServer {
        /// <summary>
        /// Master server address.
        /// </summary>
        public static string Host="localhost";
        public static int Port=28900;

        /// <summary>
        /// Milliseconds. It applies separately to the connect wait and to each single read or
        /// write, so a slow but steady reply can take longer than this in total.
        /// </summary>
        private const int Timeout=5000;

        /// <summary>
        /// The servers as the master lists them, repeats included; empty when the master can't be
        /// reached or doesn't answer in time.
        /// </summary>
        public IEnumerable<MasterServerData.Server> Query() {
            var servers=new List<MasterServerData.Server>();
            string reply="";
            try {
                using var client=new TcpClient();
                // Wait returns false when the connect is still pending after Timeout. It throws an
                // AggregateException when the connect fails, which the catch below turns into an
                // empty result.
                if(!client.ConnectAsync(Host,Port).Wait(Timeout)) {
                    return servers;
                }
                using NetworkStream stream=client.GetStream();
                stream.ReadTimeout=stream.WriteTimeout=Timeout;
                byte[] request=Encoding.Latin1.GetBytes("\\list\\\\gamename\\swat4\\final\\");
                stream.Write(request,0,request.Length);
                byte[] buffer=new byte[4096];
                // The loop stops on the closing marker, or when Read returns 0 because the master
                // closed the connection; a timed-out read throws IOException instead. Latin1 maps
                // each byte to one char, so a chunk boundary can't split a character.
                for(int read;!reply.EndsWith("\\final\\") && (read=stream.Read(buffer,0,buffer.Length))>0;) {
                    reply+=Encoding.Latin1.GetString(buffer,0,read);
                }
            } catch(Exception e) when(e is AggregateException || e is SocketException || e is IOException) {
                return servers;
            }

            MasterServerData.Server server=null;
            string[] tokens=reply.Split('\\');
            // The text starts with a backslash, so tokens[0] is empty.
            for(int i=1;i+1<tokens.Length && tokens[i]!="final";i+=2) {
                string value=tokens[i+1];
                if(tokens[i]=="ip") {
                    server=new MasterServerData.Server { IP=value };
                    servers.Add(server);
                } else if(server!=null) {
                    switch(tokens[i]) {
                        case "port": server.Port=Number(value); break;
                        case "hostname": server.Name=value; break;
                        case "mapname": server.Map=value; break;
                        case "gametype": server.Type=value; break;
                        case "gamevariant": server.Mod=value; break;
                        case "gamever": server.Version=value; break;
                        case "numplayers": server.CurrentPlayers=Number(value); break;
                        case "maxplayers": server.MaxPlayers=Number(value); break;
                    }
                }
            }
            return servers;
        }

        /// <summary>
        /// Any text that isn't a whole number, including an empty one, counts as 0.
        /// </summary>
        private static int Number(string text) {
            return int.TryParse(text,out int number) ? number : 0;
        }
    }
}
