/*
 * Represents one game server row in the list view. It is built from master-list or API data and
 * then kept current by querying the server itself. Refresh runs a native query and a password
 * query on a background task against port + 2, merges the answers into one dictionary and passes
 * it to Update. Update changes only the fields that differ and raises PropertyChanged for the
 * display properties bound to them. Display properties format the raw fields, and the Name and
 * Address setters take effect only on custom entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;

using SWAT4Lib.Query;

namespace S4Launcher.Model {
    public class Server : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        public string ip;
        public int port;
        /// <summary>
        /// rawName keeps the name with its formatting tags. name is the tag-stripped copy from
        /// CleanName and is recomputed whenever rawName changes.
        /// </summary>
        public string rawName, name, map, type, mod, ver;
        public int players, playersMax;
        /// <summary>
        /// 999 is the value shown before any ping is known, and the Ping setter also caps values at
        /// 999.
        /// </summary>
        public int ping = 999;
        public bool password, stats;
        /// <summary>
        /// custom marks user-added entries (the three-argument constructor sets it) and gates the
        /// Name and Address setters. favorite is saved together with custom by Servers.WriteXml.
        /// </summary>
        public bool custom, favorite;
        public Server(string ip, int port) : this(ip, port, "", "", "", "", "", 0, 0) { }
        public Server(string ip, int port, string name) : this(ip, port, name, "", "", "", "", 0, 0) {
            custom = true;
        }
        public Server(string ip, int port, string name, string map, string type, string mod, string ver, int players, int playersMax) {
            // Parses the address only to validate it. An unparsable ip throws FormatException, and
            // a port outside 0–65535 throws ArgumentOutOfRangeException, which Servers.Update
            // catches as ArgumentException for API entries.
            _ = new IPEndPoint(IPAddress.Parse(ip), port);
            this.ip = ip;
            this.port = port;
            this.rawName = name;
            // Must come after the rawName assignment, because CleanName reads that field.
            this.name = CleanName();
            this.map = map;
            this.type = type;
            this.mod = mod;
            this.ver = ver;
            this.players = players;
            this.playersMax = playersMax;
        }

        #region Properties

        public string Passworded {
            get {
                if (!password) {
                    return " ";
                }
                return "🔒";
            }
        }

        public string Name {
            get => name;
            set {
                // For non-custom servers the edit is dropped silently. name is written directly
                // here, so rawName keeps its old value.
                if (custom) {
                    name = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Players {
            get {
                // A max of zero or less means there is no data yet, so the cell stays blank
                // instead of showing "0 / 0".
                if (playersMax <= 0) {
                    return "";
                }
                return players.ToString() + " / " + playersMax.ToString();
            }
        }

        public string Mode {
            get => type;
        }

        public string Map {
            get => map;
        }

        public string Address {
            get => ip + ":" + port;
            set {
                if (custom) {
                    string[] parts = value.Split(':', 2);
                    ip = parts.Length == 2 ? parts[0] : value;
                    port = parts.Length == 2 ? Int32.Parse(parts[1]) : 10480;
                    OnPropertyChanged();
                }
            }
        }

        public string Mod {
            get => mod + " " + ver;
        }

        public string SortPlayers {
            get {
                // Zero-padded to three digits so that text sorting matches numeric order: 5 of 16
                // becomes "005/016", which sorts before "012/016".
                return $"{players:000}/{playersMax:000}";
            }
        }

        public int Ping {
            get => ping;
            set {
                // Capped so a slow reply never shows more than 999.
                ping = Math.Min(999, value);
                OnPropertyChanged();
            }
        }

        public bool IsEditable {
            get => custom;
            set {
                custom = value;
                OnPropertyChanged();
            }
        }
        public bool IsFavorite {
            get => favorite;
            set {
                favorite = value;
                OnPropertyChanged();
            }
        }
        #endregion


        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this without
        /// an argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Reads the keys ServerName, MapName, GameType, GameVersion, ModName, CurrentPlayers,
        /// MaxPlayers, Ping and Password. A missing key throws KeyNotFoundException, and
        /// non-numeric counts or ping throw FormatException. Each change event names the display
        /// property (Name, Mode, Mod, Players) rather than the field.
        /// </summary>
        internal void Update(Dictionary<string, string> query) {
            if (rawName != query["ServerName"]) {
                rawName = query["ServerName"];
                name = CleanName();
                OnPropertyChanged(nameof(Name));
            }
            if (map != query["MapName"]) {
                map = query["MapName"];
                OnPropertyChanged(nameof(Map));
            }
            if (type != query["GameType"]) {
                type = query["GameType"];
                OnPropertyChanged(nameof(Mode));
            }
            // Mod shows mod and ver together, so a change in either one rewrites both.
            if (ver != query["GameVersion"] || mod != query["ModName"]) {
                ver = query["GameVersion"];
                mod = query["ModName"];
                OnPropertyChanged(nameof(Mod));
            }
            var curPlayers = Int32.Parse(query["CurrentPlayers"]);
            var maxPlayers = Int32.Parse(query["MaxPlayers"]);
            if (players != curPlayers || playersMax != maxPlayers) {
                players = curPlayers;
                playersMax = maxPlayers;
                OnPropertyChanged(nameof(Players));
                // SortPlayers is derived from the same counts, so it is notified together with
                // Players.
                OnPropertyChanged(nameof(SortPlayers));
            }
            // Writes the field directly, so unlike the Ping setter this value is not capped at
            // 999.
            var newPing = Int32.Parse(query["Ping"]);
            if (ping != newPing) {
                ping = newPing;
                OnPropertyChanged(nameof(Ping));
            }
            // Convert.ToBoolean accepts only "true" or "false" in any letter case and throws
            // FormatException otherwise. Refresh supplies "false" whenever the password query
            // yields nothing.
            var isPassworded = Convert.ToBoolean(query["Password"]);
            if (password != isPassworded) {
                password = isPassworded;
                OnPropertyChanged(nameof(Passworded));
            }
        }

        private string CleanName() {
            // Removes [c], [u] and [b] tags, their closing forms written with / or \, and colour
            // tags such as [c=FF0000], ignoring case. For example, "[c=FF0000]Red[\c] [b]Team"
            // becomes "Red Team".
            return Regex.Replace(rawName, @"\[[\\\/]?[cub]\]|\[c=[^\[\]]*?\]", "", RegexOptions.IgnoreCase);
        }

        Task refreshTask;
        CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Each call cancels this server's previous refresh before starting a new one. When an
        /// outer token is given, it is linked through a callback that cancels the newly created
        /// source.
        /// </summary>
        internal Task Refresh(CancellationToken? cancellationToken = null) {
            cancellationTokenSource?.Cancel();
            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken?.Register(() =>
                cancellationTokenSource.Cancel()
            );
            CancellationToken cancelToken = cancellationTokenSource.Token;
            // Passing the token to the Task constructor makes the task end as cancelled without
            // running if cancellation comes before it starts. Inside, ThrowIfCancellationRequested
            // ends it as cancelled between the two queries.
            refreshTask = new Task(() => {
                cancelToken.ThrowIfCancellationRequested();
                // Queries go to the game port plus 2, so a server on 10480 is queried on 10482.
                Unreal query = new Unreal(ip, port + 2, Unreal.Command.NativeQuery);
                var ret = query.Query();

                // A null reply leaves every field unchanged, so ping and player counts keep their
                // last values.
                if (ret != null) {
                    cancelToken.ThrowIfCancellationRequested();
                    Unreal pwquery = new Unreal(ip, port + 2, Unreal.Command.PasswordQuery);
                    var pwret = pwquery.Query();
                    // Some servers do not support query x
                    if (pwret != null) {
                        // The lower-case "password" answer is copied under "Password", the key
                        // that Update reads.
                        if (pwret.TryGetValue("password", out string password)) {
                            ret.Add("Password", password);
                        } else {
                            ret.Add("Password", "false");
                        }
                    } else {
                        ret.Add("Password", "false");
                    }
                    // Update runs on this worker thread, so PropertyChanged handlers are invoked
                    // there.
                    Update(ret);
                }
            }, cancelToken);
            refreshTask.Start();
            return refreshTask;
        }

        public static IPEndPoint AddressToEndPoint(string address, int defaultPort = 10480) {
            string[] parts = address.Split(':', 2);
            string ip = parts.Length == 2 ? parts[0] : address;
            int port = parts.Length == 2 ? Int32.Parse(parts[1]) : defaultPort;
            return new IPEndPoint(IPAddress.Parse(ip), port);
        }

    }
}
