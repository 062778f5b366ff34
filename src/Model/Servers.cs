/*
 * Holds the observable list of known servers, assembled from a master-server query, a JSON server
 * API and an HTML page, and deduplicated by an "ip:port" key. Update rebuilds the list with change
 * notifications held back, so bound views receive one Reset instead of one event per server.
 * Refresh starts a per-server Refresh for every entry on a background task and raises
 * RefreshComplete once all of them finish. XML persistence writes only custom or favorite entries.
 * Reading them back merges their flags into servers already present or adds new ones.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SWAT4Lib;
using SWAT4Lib.Query;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace S4Launcher.Model {
    public class Servers : ObservableCollection<Server>, IXmlSerializable {
        Task refreshTask;
        CancellationTokenSource cancellationTokenSource;

        public delegate void RefreshCompleteHandler();
        public event RefreshCompleteHandler RefreshComplete;

        /// <summary>
        /// The constructor performs the whole fetch from all three sources inline, so creating a
        /// Servers object waits on that network work.
        /// </summary>
        public Servers() {
            Update();
        }

        public void Update() {
            // Set before Clear so that the removal and every later Add are recorded instead of
            // raised. Clearing the flag at the end emits a single Reset.
            SuppressNotification = true;
            Clear();

            // Sources are merged in order, so master-list entries take precedence over API
            // entries, which take precedence over entries from the HTML page.
            var dict = new Dictionary<string, Server>();

            MasterServer ms = new MasterServer();
            foreach (SWAT4Lib.MasterServerData.Server server in ms.Query()) {
                // A master list repeating an endpoint keeps its first entry.
                dict.TryAdd($"{server.IP}:{server.Port}",
                    new Server(
                        server.IP,
                        server.Port,
                        server.Name,
                        server.Map,
                        server.Type,
                        server.Mod,
                        server.Version,
                        server.CurrentPlayers,
                        server.MaxPlayers
                    )
                );
            }
            using (WebClient wc = new WebClient()) {
                try {
                    // Deserialized directly into an array, not into the S4SServers wrapper. A null
                    // status leaves map, type, mod and version null and both player counts at 0.
                    var s4sServers = JsonConvert.DeserializeObject<S4SServer[]>(wc.DownloadString("https://dev.swat4stats.com/api/servers/"));
                    foreach (var s4sServer in s4sServers) {
                        try {
                            var key = $"{s4sServer.ip}:{s4sServer.port}";
                            // ContainsKey avoids duplicate-key errors. The catch below still skips
                            // just this entry when the Server constructor rejects its ip or port.
                            if (!dict.ContainsKey(key)) {
                                dict.Add(key,
                                    new Server(s4sServer.ip,
                                        s4sServer.port,
                                        s4sServer.hostname,
                                        s4sServer.status?.mapname,
                                        s4sServer.status?.gametype,
                                        s4sServer.status?.gamename,
                                        s4sServer.status?.gamever,
                                        s4sServer.status?.player_num ?? 0,
                                        s4sServer.status?.player_max ?? 0
                                    )
                                );
                            }
                        } catch (Exception ex) when (ex is ArgumentException || ex is FormatException) {
                            // Don't add duplicates or entries without a valid address
                        }
                    }
                } catch (Exception e) when (e is WebException || e is JsonException) {
                    // Unable to connect to s4s server api, or its reply is malformed
                }
            }
            using (WebClient wc = new WebClient()) {
                try {
                    var source = wc.DownloadString("https://www.markmods.com/swat4serverlist/");
                    var regex = @">\d{1,3}.\d{1,3}.\d{1,3}.\d{1,3}:\d{1,5}<";
                    var matches = Regex.Matches(source, regex);
                    foreach (var match in matches) {
                        // The pattern allows ports up to 99999, but TryParse returns false above
                        // 65535, so such matches are skipped without an exception.
                        if (IPEndPoint.TryParse(match.ToString().Trim('>', '<'), out var endpoint)) {
                            try {
                                var key = $"{endpoint.Address}:{endpoint.Port}";
                                if (!dict.ContainsKey(key)) {
                                    dict.Add(key, new Server(endpoint.Address.ToString(), endpoint.Port));
                                }
                            } catch (ArgumentException) {
                                // Don't add duplicates
                            }
                        }
                    }
                } catch (WebException) {
                    // Unable to connect to markmods server api
                }
            }

            // These Adds still pass through OnCollectionChanged, which only records them while
            // notifications are suppressed.
            foreach (Server server in dict.Values) {
                Add(server);
            }

            // Raises the single Reset that covers the Clear and all the Adds above.
            SuppressNotification = false;
        }

        /// <summary>
        /// Cancelling the previous source also cancels any per-server refreshes still linked to it.
        /// </summary>
        public void Refresh() {
            cancellationTokenSource?.Cancel();
            cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancelToken = cancellationTokenSource.Token;
            // Runs as a started task, so the caller returns at once instead of waiting on WaitAll.
            refreshTask = new Task(() => {
                var tasks = new List<Task>();
                foreach (var server in this) {
                    tasks.Add(server.Refresh(cancelToken));
                }
                // If any server task faults or is cancelled, WaitAll throws AggregateException and
                // RefreshComplete is not raised.
                Task.WaitAll(tasks.ToArray());
                // Invoked on the background task's thread, not on the thread that called Refresh.
                RefreshComplete?.Invoke();
            }, cancelToken);
            refreshTask.Start();
        }


        /// <summary>
        /// _suppressNotification is the on/off switch. _notificationSuppressed records that at
        /// least one event was swallowed, so turning the switch off raises a Reset only when
        /// something actually changed.
        /// </summary>
        bool _notificationSuppressed, _suppressNotification;
        public bool SuppressNotification {
            get => _suppressNotification;
            set {
                _suppressNotification = value;
                if (!_suppressNotification && _notificationSuppressed) {
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    _notificationSuppressed = false;
                }
            }
        }
        /// <summary>
        /// While suppressed, events are dropped rather than queued. The later Reset tells listeners
        /// to reread the whole list.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
            if (SuppressNotification) {
                _notificationSuppressed = true;
                return;
            }
            base.OnCollectionChanged(e);
        }

        #region XmlSerializable

        XmlSchema IXmlSerializable.GetSchema() {
            return null;
        }
        /// <summary>
        /// Expects a root element holding server elements with address, custom and favorite
        /// attributes. bool.Parse throws if either flag is missing or not a boolean. The
        /// constructor has already run Update by this point, so saved entries are matched against
        /// freshly fetched servers.
        /// </summary>
        void IXmlSerializable.ReadXml(XmlReader reader) {
            reader.MoveToContent();
            // Captured before ReadStartElement, because an empty root such as <servers/> has no
            // end tag to read afterwards.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (!isEmpty) {
                while (reader.IsStartElement("server")) {
                    isEmpty = reader.IsEmptyElement;
                    string address = reader.GetAttribute("address");
                    bool custom = bool.Parse(reader.GetAttribute("custom"));
                    bool favorite = bool.Parse(reader.GetAttribute("favorite"));
                    // The lookup compares the "ip:port" Address string exactly.
                    Server server = GetByAddress(address);
                    // If the server is already in our server list, update IsEditable/IsFavorite
                    if (server != null) {
                        server.IsEditable = custom;
                        server.IsFavorite = favorite;
                    } else {
                        // The flags are set as fields in the initializer, so no PropertyChanged is
                        // raised for them.
                        var newServer = new CustomServer(address) { custom = custom, favorite = favorite };
                        Add(newServer);
                    }
                    // Consumes the server start tag. A non-empty element also needs its end tag
                    // read before the loop checks for the next server.
                    reader.ReadStartElement();
                    if (!isEmpty) {
                        reader.ReadEndElement();
                    }
                }
                reader.ReadEndElement();
            }
        }
        /// <summary>
        /// Scans linearly and returns the first server whose Address matches, or null.
        /// </summary>
        Server GetByAddress(String address) {
            foreach (Server server in this) {
                if (server.Address.Equals(address)) {
                    return server;
                }
            }
            // Server not found
            return null;
        }
        void IXmlSerializable.WriteXml(XmlWriter writer) {
            foreach (Server server in this) {
                // Fetched servers that are neither custom nor favorite are not saved, since the
                // next Update lists them again.
                if (server.custom || server.favorite) {
                    writer.WriteStartElement("server");
                    writer.WriteAttributeString("address", server.Address);
                    writer.WriteAttributeString("custom", server.custom.ToString());
                    writer.WriteAttributeString("favorite", server.favorite.ToString());
                    writer.WriteEndElement();
                }
            }
        }
        #endregion

    }
}
