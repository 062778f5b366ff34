/*
 * Json.NET shapes filled from the JSON server-list API: one S4SServer per listed server, with an
 * optional nested ServerStatus that holds its live game state.
 */
using Newtonsoft.Json;

namespace S4Launcher.Model {
    [JsonObject]
    public class S4SServer {
        [JsonProperty("id")]
        public int id;
        [JsonProperty("pinned")]
        public bool pinned;
        [JsonProperty("country")]
        public string country;
        [JsonProperty("country_human")]
        public string country_human;
        [JsonProperty("hostname")]
        public string hostname;
        [JsonProperty("name_clean")]
        public string name_clean;
        /// <summary>
        /// Null when the API reports no status; Servers.Update then lists the server without details.
        /// </summary>
        [JsonProperty("status")]
        public ServerStatus status;
        [JsonProperty("address")]
        public string address;
        /// <summary>
        /// Servers.Update builds its "ip:port" dedup key from ip and port, not from the address
        /// field.
        /// </summary>
        [JsonProperty("ip")]
        public string ip;
        [JsonProperty("port")]
        public int port;
    }

    /// <summary>
    /// Has no JsonProperty attributes, so Json.NET matches these fields by name. round_num and
    /// round_max are nullable, so missing values stay null rather than becoming zero.
    /// </summary>
    public class ServerStatus {
        public string hostname;
        public string hostname_html;
        public string hostname_clean;
        public int port;
        public bool passworded;
        public string gamename;
        public string gamever;
        public string gametype;
        public string gametype_slug;
        public string mapname;
        public int player_num;
        public int player_max;
        public int? round_num;
        public int? round_max;
        public string mapname_slug;
        public string mapname_background;
    }
}
