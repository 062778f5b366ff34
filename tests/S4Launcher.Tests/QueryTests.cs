/*
 * Runs the query code against GameServerStub instances on loopback: Server.Refresh, the Unreal
 * status query, and QueryUtil.JoinQuery's choice of protocol. Data builds the keys the stubs
 * serve, and FreePort gives a port that nothing answers on for the no-reply cases.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using S4Launcher.Model;
using Stubs;
using SWAT4Lib.Query;
using Xunit;

namespace S4Launcher.Tests {
    public class QueryTests {
        /// <summary>
        /// These are raw keys as a server sends them; every value is a string, so numbers and the
        /// password flag are formatted here.
        /// </summary>
        internal static Dictionary<string,string> Data(string hostname,string map,int players,int max,bool password) {
            return new Dictionary<string,string> {
                { "hostname",hostname },{ "hostport","10480" },{ "mapname",map },{ "gametype","VIP Escort" },
                { "gamevariant","SWAT 4X" },{ "gamever","1.0" },{ "numplayers",players.ToString() },
                { "maxplayers",max.ToString() },{ "password",password ? "True" : "False" },{ "swatversion","1.0" }
            };
        }

        /// <summary>
        /// A port with nothing listening on it.
        /// </summary>
        internal static int FreePort() {
            // Port 0 lets the system pick an unused port, and the socket closes when the method
            // returns.
            using var socket=new UdpClient(new IPEndPoint(IPAddress.Loopback,0));
            return ((IPEndPoint)socket.Client.LocalEndPoint).Port;
        }

        [Fact]
        public async Task RefreshFillsTheServerFromItsQueryPort() {
            using var stub=new GameServerStub(0,Data("[c=FF0000]Red[/c] [b]Team[/b]","Fairfax Residence",3,16,true));
            // The Server gets the port two below the stub's, and the second stub binds
            // server.port+2, so Refresh queries two above the port it is given.
            var server=new Server("127.0.0.1",stub.Port-2);
            await server.Refresh();

            // The [c=...] and [b] markup in the hostname is stripped, and Mod joins gamevariant
            // and gamever with a space.
            Assert.Equal("Red Team",server.Name);
            Assert.Equal("Fairfax Residence",server.Map);
            Assert.Equal("VIP Escort",server.Mode);
            Assert.Equal("SWAT 4X 1.0",server.Mod);
            Assert.Equal("3 / 16",server.Players);
            Assert.InRange(server.Ping,0,998);
            Assert.Equal("🔒",server.Passworded);

            stub.Dispose();
            using var other=new GameServerStub(server.port+2,Data("Other","Food Wall Restaurant",16,16,false));
            var changed=new List<string>();
            server.PropertyChanged+=(sender,e) => changed.Add(e.PropertyName);
            await server.Refresh();

            Assert.Equal("Other",server.Name);
            Assert.Equal("Food Wall Restaurant",server.Map);
            Assert.Equal("16 / 16",server.Players);
            Assert.Equal(" ",server.Passworded);
            // Ping is filtered out because whether it changes depends on timing. Mode and Mod are
            // absent because their values stayed the same, and SortPlayers follows Players.
            Assert.Equal(new[] { "Name","Map","Players","SortPlayers","Passworded" },changed.FindAll(name => name!="Ping"));
        }

        [Fact]
        public async Task RefreshOfADeadServerKeepsItsValues() {
            // The third argument supplies a name before any reply. With nothing listening, the
            // refresh keeps that name, leaves Players empty and reports 999 as the ping.
            var server=new Server("127.0.0.1",FreePort()-2,"Mine");
            await server.Refresh();

            Assert.Equal("Mine",server.Name);
            Assert.Equal("",server.Players);
            Assert.Equal(999,server.Ping);
        }

        [Fact]
        public void StatusQueryGivesThePlayerCounts() {
            using var stub=new GameServerStub(0,Data("Full","Fairfax Residence",10,10,false));
            var status=new Unreal("127.0.0.1",stub.Port,Unreal.Command.STATUS).Query();

            Assert.Equal("10",status["CurrentPlayers"]);
            Assert.Equal("10",status["MaxPlayers"]);
            // The reply came in two datagrams, joined in part order.
            Assert.Equal("Full",status["ServerName"]);
            Assert.Equal("1.0",status["swatversion"]);
            Assert.Null(new Unreal("127.0.0.1",FreePort(),Unreal.Command.STATUS).Query());
        }

        [Fact]
        public void JoinQueryFallsThroughToTheFirstProtocolThatAnswers() {
            using var stub=new GameServerStub(0,Data("Spy","Fairfax Residence",1,8,false));
            QueryUtil.QueryType? preferred=null;
            // With no preference the protocols are tried in turn, and preferred becomes the one
            // that answered, GAMESPY1 here; the keys come back unrenamed.
            var info=QueryUtil.JoinQuery("127.0.0.1",stub.Port,ref preferred);

            Assert.Equal(QueryUtil.QueryType.GAMESPY1,preferred);
            Assert.Equal("Spy",info["hostname"]);

            // A preferred type is tried first.
            preferred=QueryUtil.QueryType.GAMESPY2;
            info=QueryUtil.JoinQuery("127.0.0.1",stub.Port,ref preferred);
            Assert.Equal(QueryUtil.QueryType.GAMESPY2,preferred);
            Assert.Equal("8",info["maxplayers"]);

            // When nothing answers, the result is null and preferred is cleared, so the next call
            // starts with no preference.
            Assert.Null(QueryUtil.JoinQuery("127.0.0.1",FreePort(),ref preferred));
            Assert.Null(preferred);
        }
    }
}
