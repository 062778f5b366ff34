using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SWAT4Lib.Query {
    /// <summary>
    /// GameSpy v1 text query: one request, answered by "\key\value" pairs in one or more
    /// datagrams, each tagged "\queryid\id.n"; the last part also carries "\final\".
    /// </summary>
    public class Gamespy1 {
        /// <summary>
        /// How long to wait for each datagram, in milliseconds.
        /// </summary>
        protected const int Timeout=2000;

        private readonly string ip;
        private readonly int port;
        private readonly string request;

        public Gamespy1(string ip,int port) : this(ip,port,"\\status\\") { }

        protected Gamespy1(string ip,int port,string request) {
            this.ip=ip;
            this.port=port;
            this.request=request;
        }

        /// <summary>
        /// The reply's keys as sent, or null when the server doesn't answer in time or the reply
        /// can't be read.
        /// </summary>
        public virtual Dictionary<string,string> Query() {
            return Query(out _);
        }

        /// <summary>
        /// Sends the request and joins the reply's parts in part order; ping is the round-trip time
        /// of the first datagram in milliseconds.
        /// </summary>
        protected Dictionary<string,string> Query(out long ping) {
            ping=0;
            try {
                using var client=new UdpClient();
                client.Client.ReceiveTimeout=Timeout;
                client.Connect(ip,port);
                var stopwatch=Stopwatch.StartNew();
                byte[] data=Encoding.Latin1.GetBytes(request);
                client.Send(data,data.Length);

                var parts=new SortedDictionary<int,List<KeyValuePair<string,string>>>();
                int finalPart=0;
                while(finalPart==0 || parts.Count<finalPart) {
                    IPEndPoint remote=null;
                    data=client.Receive(ref remote);
                    if(parts.Count==0) {
                        ping=stopwatch.ElapsedMilliseconds;
                    }
                    var pairs=new List<KeyValuePair<string,string>>();
                    string queryId=null;
                    bool final=false;
                    string[] tokens=Encoding.Latin1.GetString(data).Split('\\');
                    // The text starts with a backslash, so tokens[0] is empty.
                    for(int i=1;i<tokens.Length;i+=2) {
                        string value=i+1<tokens.Length ? tokens[i+1] : "";
                        if(tokens[i]=="queryid") {
                            queryId=value;
                        } else if(tokens[i]=="final") {
                            final=true;
                        } else if(tokens[i]!="") {
                            pairs.Add(new KeyValuePair<string,string>(tokens[i],value));
                        }
                    }
                    if(queryId==null) {
                        return null;
                    }
                    int part=int.Parse(queryId.Substring(queryId.IndexOf('.')+1));
                    parts[part]=pairs;
                    if(final) {
                        finalPart=part;
                    }
                }

                var result=new Dictionary<string,string>();
                foreach(var pairs in parts.Values) {
                    foreach(var pair in pairs) {
                        result[pair.Key]=pair.Value;
                    }
                }
                return result;
            } catch(Exception e) when(e is SocketException || e is FormatException || e is OverflowException) {
                return null;
            }
        }
    }
}
