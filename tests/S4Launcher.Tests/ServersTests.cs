/*
 * Checks that Servers fills itself from the master server when constructed, and that it saves and
 * reloads favourites and custom servers through XmlSerializer. The constructor starts a
 * MasterServerStub with two entries and points MasterServer.Port at it. xUnit builds the class
 * once per test, so each test gets its own stub, and Dispose stops it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using S4Launcher.Model;
using Stubs;
using SWAT4Lib;
using Xunit;

namespace S4Launcher.Tests {
    /// <summary>
    /// These tests point MasterServer's static settings at a stand-in, so no other test of the
    /// collection runs meanwhile.
    /// </summary>
    [Collection("MasterServer")]
    public sealed class ServersTests : IDisposable {
        private readonly MasterServerStub master;

        public ServersTests() {
            var first=QueryTests.Data("[b]First[/b]","Fairfax Residence",3,16,false);
            var second=QueryTests.Data("Second","Food Wall Restaurant",0,8,true);
            // Without this both entries share hostport 10480 and count as one endpoint, which the
            // repeat test below relies on.
            second["hostport"]="10490";
            master=new MasterServerStub(0,new List<IDictionary<string,string>> { first,second });
            MasterServer.Port=master.Port;
        }

        [Fact]
        public void ServersListsTheMasterServersServers() {
            var servers=new Servers();

            // Each address joins the loopback IP with the entry's hostport, and names lose their
            // markup here as they do in a single-server refresh.
            Assert.Equal(new[] { "127.0.0.1:10480","127.0.0.1:10490" },servers.Select(server => server.Address));
            Assert.Equal(new[] { "First","Second" },servers.Select(server => server.Name));
            Assert.Equal(new[] { "Fairfax Residence","Food Wall Restaurant" },servers.Select(server => server.Map));
            Assert.Equal(new[] { "3 / 16","0 / 8" },servers.Select(server => server.Players));
            Assert.Equal("SWAT 4X 1.0",servers[0].Mod);
        }

        [Fact]
        public void AnEndpointRepeatedByTheMasterServerIsListedOnce() {
            using var repeating=new MasterServerStub(0,new List<IDictionary<string,string>> {
                QueryTests.Data("One","Fairfax Residence",3,16,false),QueryTests.Data("Again","Food Wall Restaurant",0,8,false)
            });
            // The constructor's stub keeps running but is no longer the one queried.
            MasterServer.Port=repeating.Port;

            Assert.Equal("One",Assert.Single(new Servers()).Name);
        }

        [Fact]
        public void ServersIsEmptyWithoutAMasterServer() {
            MasterServer.Port=QueryTests.FreePort();

            Assert.Empty(new Servers());
        }

        [Fact]
        public void SavedListKeepsCustomAndFavouriteServers() {
            var servers=new Servers();
            servers[1].IsFavorite=true;
            servers.Add(new CustomServer("127.0.0.2:10600"));
            var serializer=new XmlSerializer(typeof(Servers));
            var xml=new StringWriter();
            serializer.Serialize(xml,servers);

            // The first server is neither favourite nor custom, so it isn't written. Three entries
            // still come back, the first not a favourite. So deserializing rebuilds the list from
            // the still-running master and merges the saved favourite into its existing entry
            // rather than adding it twice.
            Assert.DoesNotContain("10480",xml.ToString());
            var read=(Servers)serializer.Deserialize(new StringReader(xml.ToString()));

            Assert.Equal(3,read.Count);
            Assert.False(read[0].IsFavorite);
            Assert.True(read[1].IsFavorite);
            Assert.False(read[1].IsEditable);
            Assert.IsType<CustomServer>(read[2]);
            Assert.Equal("127.0.0.2:10600",read[2].Address);
            Assert.True(read[2].IsEditable);
        }

        public void Dispose() {
            master.Dispose();
        }
    }
}
