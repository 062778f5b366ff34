namespace SWAT4Lib.MasterServerData {
    /// <summary>
    /// One server of the master server's list; a missing text field is "", a missing number 0.
    /// </summary>
    public class Server {
        public string IP { get; set; }="";
        public int Port { get; set; }
        public string Name { get; set; }="";
        public string Map { get; set; }="";
        public string Type { get; set; }="";
        public string Mod { get; set; }="";
        public string Version { get; set; }="";
        public int CurrentPlayers { get; set; }
        public int MaxPlayers { get; set; }
    }
}
