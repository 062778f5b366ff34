namespace SWAT4Lib.Query {
    /// <summary>
    /// Query of a server that runs Admin Mod v1's listener, which answers in the GameSpy v1 text
    /// form.
    /// </summary>
    public class Gamespy1_AMv1 : Gamespy1 {
        public Gamespy1_AMv1(string ip,int port) : base(ip,port) { }
    }
}
