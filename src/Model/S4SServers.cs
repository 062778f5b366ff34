using Newtonsoft.Json;

namespace S4Launcher.Model {
    /// <summary>
    /// Wrapper for a server array.
    /// </summary>
    [JsonObject]
    public class S4SServers {
        [JsonProperty("id")]
        public S4SServer[] servers;
    }
}
