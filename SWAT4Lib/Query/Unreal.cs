/*
 * Sends a GameSpy v1 request chosen from the Command, then renames the reply's keys through the
 * names table and adds the measured round trip. Callers get null when the base query gets no
 * reply. Otherwise they get a new dictionary in which keys missing from the table, such as
 * swatversion, pass through unchanged.
 */
using System.Collections.Generic;

namespace SWAT4Lib.Query {
    /// <summary>
    /// The engine's own server query, in the GameSpy v1 text form, with the well-known keys
    /// renamed to the names the launcher reads and the round-trip time added as "Ping".
    /// </summary>
    public class Unreal : Gamespy1 {
        public enum Command {
            STATUS,
            RULES,
            NativeQuery,
            PasswordQuery,
            info
        }

        private static readonly Dictionary<string,string> names=new Dictionary<string,string> {
            { "hostname","ServerName" },
            { "mapname","MapName" },
            { "gametype","GameType" },
            { "gamever","GameVersion" },
            { "gamevariant","ModName" },
            { "numplayers","CurrentPlayers" },
            { "maxplayers","MaxPlayers" }
        };

        public Unreal(string ip,int port,Command command) : base(ip,port,Request(command)) { }

        /// <summary>
        /// STATUS and NativeQuery both fall to the default status request, and PasswordQuery shares
        /// the rules request with RULES.
        /// </summary>
        private static string Request(Command command) {
            switch(command) {
                case Command.info:
                    return "\\info\\";
                case Command.RULES:
                case Command.PasswordQuery:
                    return "\\rules\\";
                default:
                    return "\\status\\";
            }
        }

        public override Dictionary<string,string> Query() {
            var reply=Query(out long ping);
            if(reply==null) {
                return null;
            }
            var result=new Dictionary<string,string>();
            foreach(var pair in reply) {
                // A renamed key can meet a key the server already sent under that name; the
                // indexer then keeps whichever pair is enumerated later.
                result[names.TryGetValue(pair.Key,out string name) ? name : pair.Key]=pair.Value;
            }
            // Set last, so it replaces any Ping key the server sent; the value is the base query's
            // out value written as a decimal string.
            result["Ping"]=ping.ToString();
            return result;
        }
    }
}
