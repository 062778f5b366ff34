/*
 * Orders IP addresses by their raw bytes. A null other sorts first, and a shorter byte array
 * (IPv4, 4 bytes) sorts before a longer one (IPv6, 16 bytes). Addresses of equal length are
 * compared byte by byte.
 */
using System.Net;

namespace S4Launcher.Extensions {
    public static class IPAddressExtensions {
        public static int CompareTo(this IPAddress @this, IPAddress other) {
            if (other == null) return 1;
            byte[] mine = @this.GetAddressBytes(), theirs = other.GetAddressBytes();
            if (mine.Length < theirs.Length) return -1;
            if (mine.Length > theirs.Length) return 1;
            for (var i = 0; i < mine.Length; ++i) {
                if (mine[i] < theirs[i]) return -1;
                if (mine[i] > theirs[i]) return 1;
            }
            return 0;
        }
    }
}
