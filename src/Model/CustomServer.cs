/*
 * Creates a server entry flagged as custom, built from either an address string or an explicit IP
 * and port.
 */
namespace S4Launcher.Model {
    public class CustomServer:Server {

        public CustomServer(string address):this(AddressToEndPoint(address,10480).Address.ToString(),AddressToEndPoint(address,10480).Port) {
        }


        public CustomServer(string ip,int port):base(ip,port,"","","","","",0,0) {
            custom=true;
        }

    }
}
