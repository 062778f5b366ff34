/*
 * Looks up the latest published release and exposes its notes, version and first download link.
 * GetLatestUpdate fetches the release JSON and maps it onto LatestUpdate. On any error it shows a
 * message box and returns null.
 */
using System;
using System.Net;

using Newtonsoft.Json;

namespace S4Launcher.Model {
    public class Update {
        public string status;
        public LatestUpdate latest;

        public class LatestUpdate {
            public string name;
            public string tag_name;
            public string body; // Description
            public UpdateAsset[] assets;

            public string Description {
                // Converts CRLF and lone CR line endings to LF. A null body throws.
                get => body.Replace("\r\n", "\n").Replace("\r", "\n");
            }

            public Version Version {
                // Version.Parse needs a plain dotted number such as "1.2.0". A tag like "v1.2.0"
                // throws FormatException.
                get => Version.Parse(tag_name);
            }

            public string File {
                // Uses only the first asset, so a release with no assets throws
                // IndexOutOfRangeException.
                get => assets[0].browser_download_url;
            }
        }

        public class UpdateAsset {
            public string name;
            public string browser_download_url;
        }

        public static LatestUpdate GetLatestUpdate() {
            try {
                using (var wc = new WebClient()) {
                    // GitHub's API rejects requests that have no User-Agent header.
                    wc.Headers.Add("User-Agent: Other");
                    var text = wc.DownloadString("https://api.github.com/repos/Dordevan/SWAT4_Launcher/releases/latest");
                    return JsonConvert.DeserializeObject<LatestUpdate>(text);
                }
            } catch (Exception e) {
                System.Windows.MessageBox.Show("Failed to check for updates.\n" + e.Message);
                return null;
            }
        }

    }
}
