/*
 * Json.NET shape for a reply that wraps the server array under a "servers" key.
 */
using Newtonsoft.Json;

namespace S4Launcher.Model {
    [JsonObject]
    public class S4SServers {
        [JsonProperty("servers")]
        public S4SServer[] servers;
    }
}
