/*
 * Keeps an in-memory copy of a travel-time web service's networks, nodes, links and routes, with
 * their current status, and refreshes it from two timers. The discovery timer calls
 * PerformDiscovery, which fetches networks, then nodes, then links, then routes. Each kind is
 * fetched only when its table is empty or its inventory interval has passed. Links are wired to
 * nodes, and routes to links, by id lookups against the tables just refreshed, so that order
 * matters. The status timer calls UpdateStatus, which fetches route, link and extended status and
 * writes them onto objects already in the tables, under one shared lock; nothing is fetched until
 * UpdateConfig supplies a configuration that is not in relay mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using Lantedor.ITS.Common.ITSCommon.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using static Lantedor.ITS.Common.TravelTimeEngine.TravelTimeEngineConfiguration;

namespace Lantedor.ITS.Common.TravelTimeEngine
{
    /// <summary>
    /// Owns both polling timers, so Dispose stops all polling. The lookup methods read whatever
    /// tables the most recent discovery installed.
    /// </summary>
    public sealed class TravelTimeEngine : IDisposable
    {
        /// <summary>
        /// Minimum gap between two inventory fetches of the same kind, in minutes, replaced by
        /// UpdateConfig. With 15 the gap is 900000 ms, as computed in PerformDiscovery.
        /// </summary>
        private volatile int m_inventoryUpdateMinutes = 15;
        /// <summary>
        /// Minimum gap between two status fetches of the same kind, in minutes. UpdateStatus turns
        /// it into milliseconds the same way; 1 gives 60000 ms.
        /// </summary>
        private volatile int m_statusUpdateMinutes = 1;

        /// <summary>
        /// Service base URL, client id and token, set by UpdateConfig. A change to any of the three
        /// empties the node, link and route tables.
        /// </summary>
        private string m_url;
        private string m_clientId;
        private string m_token;
        /// <summary>
        /// Chooses which credential parameters CompleteUrl appends to each request URL.
        /// </summary>
        private AuthenticationMethod m_authMethod;

        /// <summary>
        /// Serializes CompleteUrl, the table rebuilds in the Discover methods and the status writes
        /// in the Update methods. Because of this, a status pass never runs in the middle of a
        /// table swap.
        /// </summary>
        private readonly object m_lock = new object();

        /// <summary>
        /// Time of the last fetch of each inventory kind, in milliseconds since DateTime.MinValue
        /// (UTC ticks divided by 10000), compared against the inventory interval. Each stays at
        /// zero until its first fetch, so the first pass always fetches.
        /// </summary>
        private long m_lastNodeInventoryUpdate;
        private long m_lastLinkInventoryUpdate;
        private long m_lastRouteInventoryUpdate;
        private long m_lastNetworkInventoryUpdate;

        /// <summary>
        /// Status counterparts of the inventory timestamps. A status reply without items leaves its
        /// timestamp unchanged, so that kind is requested again on the next status tick.
        /// </summary>
        private long m_lastLinkStatusUpdate;
        private long m_lastNodeStatusUpdate;
        private long m_lastRouteStatusUpdate;

        /// <summary>
        /// Re-entrancy flags for PerformDiscovery and UpdateStatus, set at the start of a pass and
        /// cleared in their finally blocks.
        /// </summary>
        private bool m_discoveryInProgress;
        private bool m_statusUpdateInProgress;

        /// <summary>
        /// Tables keyed by id. Node, link and route discovery build a new dictionary and assign it
        /// to the field in one step, so a reader sees either the whole old table or the whole new
        /// one; volatile makes the new reference visible to other threads. Networks and
        /// organizations are instead cleared or added to in place.
        /// </summary>
        private volatile Dictionary<Guid, Node> m_nodesTable = new Dictionary<Guid, Node>();
        private volatile Dictionary<Guid, Link> m_linksTable = new Dictionary<Guid, Link>();
        private volatile Dictionary<Guid, Route> m_routesTable = new Dictionary<Guid, Route>();
        private volatile Dictionary<Guid, Network> m_networks = new Dictionary<Guid, Network>();
        /// <summary>
        /// Organizations seen on any public node, link or route, keyed by organization id. The
        /// first record seen for an id is kept, and entries are never removed here.
        /// </summary>
        private volatile Dictionary<string, OrganizationInformation> m_organizations = new Dictionary<string, OrganizationInformation>();
        private readonly Timer m_discoveryTimer;
        private readonly Timer m_statusTimer;

        /// <summary>
        /// Optional proxy. When it is set, every inventory and status request is sent through it.
        /// </summary>
        public WebProxy Proxy { get; set; }

        /// <summary>
        /// Occurs when our inventory has been updated and initial status has been applied as well.
        /// </summary>
        public event EventHandler<EventArgs> InventoryUpdated;

        /// <summary>
        /// Happens when inventory status has been updated.
        /// </summary>
        public event EventHandler<EventArgs> StatusUpdated;

        /// <summary>
        /// Returns the live table. Node discovery replaces it with a new dictionary, so a caller
        /// that keeps this reference keeps reading the older table.
        /// </summary>
        public Dictionary<Guid, Node> NodesTable
        {
            get => m_nodesTable;
        }
        /// <summary>
        /// Returns the live table. Link objects that already existed are reused across discoveries,
        /// but the dictionary itself is replaced each time.
        /// </summary>
        public Dictionary<Guid, Link> LinksTable
        {
            get => m_linksTable;
        }
        /// <summary>
        /// Returns the live table. The dictionary is replaced on each route discovery, while
        /// existing route objects are kept.
        /// </summary>
        public Dictionary<Guid, Route> RoutesTable
        {
            get => m_routesTable;
        }
        /// <summary>
        /// Unlike the other tables, the network dictionary is cleared and refilled in place, so
        /// this reference stays current.
        /// </summary>
        public Dictionary<Guid, Network> NetworksTable
        {
            get => m_networks;
        }
        /// <summary>
        /// The organizations dictionary is only ever added to, never replaced, so this reference
        /// stays current.
        /// </summary>
        public Dictionary<string, OrganizationInformation> OrganizationsTable
        {
            get => m_organizations;
        }
        /// <summary>
        /// Runs once, before the first instance is made, so logging is set up by the time the
        /// constructor asks LogManager for a logger.
        /// </summary>
        static TravelTimeEngine()
        {
            LantedorLoggerManager.Initialize();
        }

        private readonly ILog m_logger;
        /// <summary>
        /// Both timers start here, but their callbacks do nothing until m_hasConfig is true.
        /// Discovery ticks first after 2 seconds and then every minute; status ticks first after 30
        /// seconds and then every 15 seconds. The ticks only poll: the interval checks in
        /// PerformDiscovery and UpdateStatus decide whether anything is actually fetched.
        /// </summary>
        public TravelTimeEngine()
        {
            m_logger = LogManager.GetLogger(typeof(TravelTimeEngine));
            m_discoveryTimer = new Timer((_) =>
            {
                if (m_hasConfig)
                {
                    PerformDiscovery();
                }
            }, null, TimeSpan.FromSeconds(2), TimeSpan.FromMinutes(1));
            // A System.Threading.Timer may start a callback on a pool thread before the previous
            // one has returned, which is why UpdateStatus guards itself with its own flag.
            m_statusTimer = new Timer((_) =>
            {
                if (m_hasConfig)
                {
                    UpdateStatus();
                }
            }, null, TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(15));
            m_logger.Info("Travel time timers created successfully.");
        }
        /// <summary>
        /// Searches for a link with the specified unique id, this can return null if one is not found.
        /// </summary>
        /// <param name="id">A UUID.</param>
        /// <returns>A link, or <see langword="null" /> if not found.</returns>
        public Link GetLink(Guid id)
        {
            // TryGetValue leaves ret null when the id is missing, and that null is what the method
            // returns.
            m_linksTable.TryGetValue(id, out Link ret);
            return ret;
        }
        /// <summary>
        /// Searches for a link with the specified unique id, this can return null if one is not found.
        /// </summary>
        /// <param name="uuid">The UUID for this link, as a string.</param>
        /// <returns>A link, or <see langword="null" /> if not found.</returns>
        public Link GetLink(string uuid)
        {
            // The string is turned into a Guid by IdUtil.CreateGuid, the same conversion used when
            // ids from the service are looked up.
            return GetLink(CreateGuid(uuid));
        }
        /// <summary>
        /// Gets all links
        /// </summary>
        /// <returns>A <see cref="List{Link}" /> of all known links.</returns>
        public List<Link> GetLinks()
        {
            // Copies the values into a new list, so later table swaps do not change the list
            // itself, although the link objects in it may still be updated in place.
            return m_linksTable.Values.ToList();
        }
        /// <summary>
        /// Gets all links that are part of a route's primary path.
        /// </summary>
        /// <returns>The list of links.</returns>
        public List<Link> GetPrimaryRoutePathLinks()
        {
            // Collects only the links each route resolved during discovery, with each link
            // appearing once, keyed by its id. For routes A with links L1 and L2 and B with L2 and
            // L3, the result holds L1, L2 and L3.
            Dictionary<Guid, Link> links = new Dictionary<Guid, Link>();
            foreach (Route r in m_routesTable.Values)
            {
                foreach (Link link in r.Links)
                {
                    if (!links.ContainsKey(link.GetId()))
                    {
                        links.Add(link.GetId(), link);
                    }
                }
            }
            return links.Values.ToList();
        }
        /// <summary>
        /// Returns null for an unknown id. Link discovery relies on this when a link names a node
        /// that is not in the node table, such as a private one.
        /// </summary>
        public Node GetNode(Guid id)
        {
            m_nodesTable.TryGetValue(id, out Node ret);
            return ret;
        }

        public Node GetNode(string uuid)
        {
            return GetNode(CreateGuid(uuid));
        }

        /// <summary>
        /// Snapshot list of the current node objects.
        /// </summary>
        public List<Node> GetNodes()
        {
            return m_nodesTable.Values.ToList();
        }
        public Route GetRoute(Guid id)
        {
            m_routesTable.TryGetValue(id, out Route ret);
            return ret;
        }
        public Route GetRoute(string uuid)
        {
            return GetRoute(CreateGuid(uuid));
        }

        /// <summary>
        /// Snapshot list of the current route objects.
        /// </summary>
        public List<Route> GetRoutes()
        {
            return m_routesTable.Values.ToList();
        }
        /// <summary>
        /// Snapshot list of every organization recorded so far.
        /// </summary>
        public List<OrganizationInformation> GetOrganizations()
        {
            return m_organizations.Values.ToList();
        }
        /// <summary>
        /// Snapshot list of the networks from the last successful network fetch.
        /// </summary>
        public List<Network> GetNetworks()
        {
            return m_networks.Values.ToList();
        }


        /// <summary>
        /// Gates both timer callbacks. It is false until UpdateConfig runs, and set false again
        /// whenever the configuration is in relay mode.
        /// </summary>
        private volatile bool m_hasConfig = false;
        /// <summary>
        /// Emptying the node, link and route tables when the endpoint or credentials change makes
        /// their Count zero, which forces PerformDiscovery to refetch them on its next tick
        /// whatever the interval. The first call always takes that branch, because the stored
        /// fields are still null and Equals(null) is false. Network and organization tables are
        /// left as they are. The intervals, auth method and relay gate are applied on every call.
        /// </summary>
        public void UpdateConfig(TravelTimeEngineConfiguration config)
        {
            if (!config.ServiceUrl.Equals(m_url) ||
               !config.ClientId.Equals(m_clientId) ||
               !config.Token.Equals(m_token))
            {
                m_url = config.ServiceUrl;
                m_clientId = config.ClientId;
                m_token = config.Token;
                m_nodesTable = new Dictionary<Guid, Node>();
                m_linksTable = new Dictionary<Guid, Link>();
                m_routesTable = new Dictionary<Guid, Route>();
            }
            m_inventoryUpdateMinutes = config.InventoryUpdateMinutes;
            m_statusUpdateMinutes = config.StatusUpdateMinutes;
            m_authMethod = config.AuthMethod;
            m_hasConfig = !config.IsInRelayMode;
        }

        private static Guid CreateGuid(string id)
        {
            return IdUtil.CreateGuid(id);
        }

        /// <summary>
        /// Public, so it can be called directly as well as from the discovery timer. The same
        /// in-progress flag guards both paths.
        /// </summary>
        public void PerformDiscovery()
        {
            m_logger.Debug($"Perform discovery called: {m_url}");
            // The timers can start a new callback while the previous one is still running.
            // This flag makes overlapping ticks return instead of fetching twice. The finally
            // block clears it when the running discovery ends.
            if (m_discoveryInProgress)
            {
                m_logger.Debug("Skipping inventory update, update already in progress.");
                return;
            }
            try
            {
                m_logger.Debug("Starting inventory update.");
                m_discoveryInProgress = true;
                // Converts the configured minutes to milliseconds, the unit of the stored
                // timestamps; 15 minutes gives 900000.
                long updateInterval = (long)TimeSpan.FromMinutes(m_inventoryUpdateMinutes).TotalMilliseconds;
                bool inventoryUpdated = false;

                // UTC ticks are 100 ns, so dividing by 10000 gives milliseconds. The time is read
                // again before each step because the earlier fetches take time.
                long now = DateTime.UtcNow.Ticks / 10000L;

                //Update network inventory.
                if (m_networks.Count > 0 && now < (m_lastNetworkInventoryUpdate + updateInterval))
                {
                    m_logger.Debug("Skipping network inventory update, not long enough since last update.");
                }
                else
                {
                    DiscoverNetworks(now);
                    inventoryUpdated = true;
                }



                // Nodes come before links because link discovery looks up each link's begin and
                // end nodes in the node table.
                now = DateTime.UtcNow.Ticks / 10000L;
                //Update node inventory.
                if (m_nodesTable.Count > 0 && now < (m_lastNodeInventoryUpdate + updateInterval))
                {
                    m_logger.Debug("Skipping node inventory update, not long enough since last update.");
                }
                else
                {
                    DiscoverNodeInventory(now);
                    inventoryUpdated = true;
                }

                // Links come before routes because route discovery resolves each route's link ids
                // against the link table.
                now = DateTime.UtcNow.Ticks / 10000L;
                //Update link inventory.
                if (m_linksTable.Count > 0 && now < (m_lastLinkInventoryUpdate + updateInterval))
                {
                    m_logger.Debug("Skipping link inventory update, not long enough since last update.");
                }
                else
                {
                    DiscoverLinkInventory(now);
                    inventoryUpdated = true;
                }

                // Routes are fetched last; they read the link table rebuilt just above.
                now = DateTime.UtcNow.Ticks / 10000L;
                //Update route inventory.
                if (m_routesTable.Count > 0 && now < (m_lastRouteInventoryUpdate + updateInterval))
                {
                    m_logger.Debug("Skipping route inventory update, not long enough since last update.");
                }
                else
                {
                    DiscoverRouteInventory(now);
                    inventoryUpdated = true;
                }

                // The flag means at least one fetch was attempted, since the Discover methods log
                // and swallow their own errors. Handlers run on a thread-pool task, so a slow
                // handler does not keep the discovery flag set; StatusUpdated, by contrast, is
                // raised on the calling thread.
                if (inventoryUpdated)
                {
                    Task.Run(() => InventoryUpdated?.Invoke(this, EventArgs.Empty));
                }
            }
            catch (Exception ex)
            {
                m_logger.Error($"Unexpected error during discovery: {ex.Message}", ex);
            }
            finally
            {
                m_discoveryInProgress = false;
                m_logger.Debug("Inventory update complete.");
            }
        }

        /// <summary>
        /// Encodes the UTF-8 bytes of the text; for "ab" the result is "YWI=".
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Expects url to already carry a query string, since parameters are appended with an
        /// ampersand. Token mode appends the stored token. SharedSecret mode appends a token built
        /// from the current time and a signature derived from that token and the stored one. Any
        /// other method returns url unchanged. The body runs under m_lock.
        /// </summary>
        public string CompleteUrl(string url)
        {
            string check = url;

            lock (m_lock)
            {
                switch (m_authMethod)
                {

                    case AuthenticationMethod.Token:
                        check += "&token=" + m_token;
                        break;
                    case AuthenticationMethod.SharedSecret:

                        //Handle credentials
                        long now = (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
                        string nowString = string.Format("{0}", now);

                        // Sums the character codes of the decimal digits of now. For a nowString
                        // of "123" that is 49+50+51 = 150, so nonce = 123 - 22500 = -22377 and the
                        // token parameter becomes "-22377:123".
                        int cs = 0;
                        foreach (char c in nowString)
                        {
                            cs += c;
                        }

                        long nonce = now - (cs * cs);
                        string noncense = string.Format("{0}:{1}", nonce, now);
                        check += "&token=" + noncense;

                        // The signature is the SHA-256 of the ASCII string made of the stored
                        // token, a semicolon and the nonce:now value. The hash is written as
                        // lowercase hex, Base64-encoded and then upper-cased, so the upper-casing
                        // also changes the letters of the Base64 text.
                        using (SHA256 sha256Hash = SHA256.Create())
                        {
                            string token = m_token + ";" + noncense;

                            byte[] data = sha256Hash.ComputeHash(Encoding.ASCII.GetBytes(token));
                            StringBuilder sBuilder = new StringBuilder();
                            for (int i = 0; i < data.Length; i++)
                            {
                                sBuilder.Append(data[i].ToString("x2"));
                            }
                            string hex = sBuilder.ToString();
                            string hash = Base64Encode(hex).ToUpperInvariant();

                            check += "&signature=" + hash;
                        }

                        break;
                }
            }
            return check;
        }


        /// <summary>
        /// Fetches the network list. If the reply reports success and its Data is a JSON array,
        /// m_networks is cleared and refilled from that array. Any other reply leaves the old
        /// networks in place. On an exception the error is logged and the timestamp is not touched.
        /// </summary>
        private void DiscoverNetworks(long now)
        {
            //The entire data payload
            try
            {
                //Call web service
                string fullCall = m_url + "/getNetworksJSON.do" + "?clientID=" + m_clientId;

                fullCall = CompleteUrl(fullCall);

                m_logger.Info($"Requesting networks from {m_url}");
                WebRequest request = WebRequest.Create(fullCall);
                WebProxy proxy = Proxy;
                if (proxy != null)
                {
                    m_logger.Debug($"Utilizing proxy: {proxy.Address.ToString()}");
                    request.Proxy = proxy;
                }
                WebResponse response = request.GetResponse();
                // GetResponse throws a WebException for an HTTP error status, so reaching this
                // line means the server answered. The cast is used only to log the status text.
                m_logger.Debug(((HttpWebResponse)response).StatusDescription);
                Stream dataStream = response.GetResponseStream();
                if (dataStream != null)
                {
                    StreamReader reader = new StreamReader(dataStream);
                    string responseFromServer = reader.ReadToEnd();

                    m_logger.Debug(responseFromServer);

                    lock (m_lock)
                    {
                        //Deserialize to json i use here
                        var jsonSerializerSettings = new JsonSerializerSettings()
                        {
                            ContractResolver = new CamelCasePropertyNamesContractResolver(),
                        };
                        JsonResult networkInventory = JsonConvert.DeserializeObject<JsonResult>(responseFromServer, jsonSerializerSettings);
                        if (networkInventory.Success)
                        {
                            // Only an array payload replaces the networks. A successful reply with
                            // any other Data shape changes nothing.
                            if (networkInventory.Data is JArray networkList)
                            {
                                m_networks.Clear();
                                foreach (JToken n in networkList)
                                {
                                    Network network = new Network()
                                    {
                                        Id = n["id"].Value<string>(),
                                        Name = n["name"].Value<string>(),
                                        MaxX = n["maxX"].Value<float>(),
                                        MaxY = n["maxY"].Value<float>(),
                                        MinX = n["minX"].Value<float>(),
                                        MinY = n["minY"].Value<float>()
                                    };
                                    // Network ids must be distinct within one reply: Add throws on
                                    // a duplicate key, and the catch below then ends the refill
                                    // with only the earlier networks in the table.
                                    m_networks.Add(network.GetId(), network);
                                }
                            }
                        }
                    }
                    // Set whenever a body was read, even if the reply did not report success, so a
                    // non-empty network table waits a full interval before the next attempt.
                    m_lastNetworkInventoryUpdate = now;
                    // Cleanup the streams and the response.
                    reader.Close();
                }
                response.Close();
            }

            catch (Exception e)
            {
                m_logger.Error("Error getting networks from remote host: " + e);
            }
        }

        /// <summary>
        /// Collects every public node from all inventory items and records their new organizations.
        /// It then builds a fresh table in which each node that already existed takes over the
        /// previous node's status. The new table replaces the old one in one assignment under
        /// m_lock. Node objects are new on each pass, so links keep pointing at the previous
        /// objects until link discovery rewires them.
        /// </summary>
        private void DiscoverNodeInventory(long now)
        {
            //The entire data payload
            try
            {
                //Call web service
                string fullCall = m_url + "/exportNodeInventoryJSON.do" + "?clientID=" + m_clientId;

                fullCall = CompleteUrl(fullCall);

                m_logger.Info($"Requesting node inventory from {m_url}");
                WebRequest request = WebRequest.Create(fullCall);
                WebProxy proxy = Proxy;
                if (proxy != null)
                {
                    m_logger.Debug($"Utilizing proxy: {proxy.Address.ToString()}");
                    request.Proxy = proxy;
                }

                WebResponse response = request.GetResponse();
                m_logger.Debug(((HttpWebResponse)response).StatusDescription);
                Stream dataStream = response.GetResponseStream();
                if (dataStream != null)
                {
                    StreamReader reader = new StreamReader(dataStream);
                    string responseFromServer = reader.ReadToEnd();

                    m_logger.Debug(responseFromServer);

                    lock (m_lock)
                    {
                        //Deserialize to json i use here
                        List<Node> nodes = new List<Node>();
                        var jsonSerializerSettings = new JsonSerializerSettings()
                        {
                            ContractResolver = new CamelCasePropertyNamesContractResolver()
                        };
                        NodeInventory nodeInventory = JsonConvert.DeserializeObject<NodeInventory>(responseFromServer, jsonSerializerSettings);

                        if (nodeInventory.NodeInventoryItem != null)
                        {
                            foreach (NodeInventoryItem item in nodeInventory.NodeInventoryItem)
                            {
                                NodeList nodeList = item.NodeList;
                                if (nodeList != null)
                                {
                                    foreach (Node node in nodeList.Node)
                                    {
                                        // Private nodes are dropped completely: they are neither
                                        // put in the table nor used to record organizations.
                                        if (!node.IsPrivate())
                                        {
                                            nodes.Add(node);

                                            string organizationId = node.OrganizationInformation?.OrganizationId;
                                            // The first record wins; later records with the same
                                            // organization id are ignored.
                                            if (organizationId != null && !m_organizations.TryGetValue(organizationId, out _))
                                            {
                                                m_organizations.Add(organizationId, node.OrganizationInformation);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // new table, with old statues preserved
                        Dictionary<Guid, Node> nodesTt = new Dictionary<Guid, Node>();
                        foreach (Node n in nodes)
                        {
                            // Carries status across discoveries, because the extended status feed
                            // only writes to nodes that are in the table when it runs.
                            if (m_nodesTable.TryGetValue(n.GetId(), out Node old) && old != null)
                            {
                                NodeStatus oldStatus = old.GetStatus();
                                n.SetStatus(oldStatus);
                            }
                            // Duplicate node ids in one reply make Add throw. The catch then
                            // leaves the previous table and timestamp in place.
                            nodesTt.Add(n.GetId(), n);
                        }
                        m_nodesTable = nodesTt;
                        // Set only after the new table is installed, so a failed parse keeps the
                        // old timestamp.
                        m_lastNodeInventoryUpdate = now;
                    }
                    // Cleanup the streams and the response.
                    reader.Close();
                }
                response.Close();
            }
            catch (Exception e)
            {
                m_logger.Error("Error getting data from remote host: " + e);
            }
        }

        /// <summary>
        /// Works like node discovery, with two differences. An existing link object is reused
        /// rather than replaced. Every link is wired to its begin and end nodes by looking them up
        /// in the current node table, and a node that is missing or private leaves that reference
        /// null. Public links also add their organizations.
        /// </summary>
        private void DiscoverLinkInventory(long now)
        {
            //The entire data payload
            try
            {
                //Call web service
                string fullCall = m_url + "/exportLinkInventoryJSON.do" + "?clientID=" + m_clientId;

                fullCall = CompleteUrl(fullCall);

                m_logger.Info($"Requesting link inventory from {m_url}");
                WebRequest request = WebRequest.Create(fullCall);
                WebProxy proxy = Proxy;
                if (proxy != null)
                {
                    m_logger.Debug($"Utilizing proxy: {proxy.Address.ToString()}");
                    request.Proxy = proxy;
                }

                WebResponse response = request.GetResponse();
                m_logger.Debug(((HttpWebResponse)response).StatusDescription);
                Stream dataStream = response.GetResponseStream();
                if (dataStream != null)
                {
                    StreamReader reader = new StreamReader(dataStream);
                    string responseFromServer = reader.ReadToEnd();

                    m_logger.Debug(responseFromServer);

                    lock (m_lock)
                    {
                        //Deserialize to json i use here
                        List<Link> links = new List<Link>();
                        // Populate fills members that are missing from the JSON with their
                        // declared default values. NullValueHandling.Ignore skips nulls, so they
                        // do not overwrite those defaults. Unknown JSON members are skipped
                        // instead of raising an error.
                        var jsonSerializerSettings = new JsonSerializerSettings()
                        {
                            ContractResolver = new CamelCasePropertyNamesContractResolver(),
                            DefaultValueHandling = DefaultValueHandling.Populate,
                            NullValueHandling = NullValueHandling.Ignore,
                            MissingMemberHandling = MissingMemberHandling.Ignore
                        };

                        LinkInventory linkInventory = JsonConvert.DeserializeObject<LinkInventory>(responseFromServer, jsonSerializerSettings);

                        if (linkInventory.LinkInventoryItem != null)
                        {
                            foreach (LinkInventoryItem item in linkInventory.LinkInventoryItem)
                            {
                                LinkList linkList = item.LinkList;
                                if (linkList != null)
                                {
                                    foreach (Link link in linkList.Link)
                                    {
                                        if (!link.IsPrivate())
                                        {
                                            string organizationId = link.OrganizationInformation?.OrganizationId;
                                            if (organizationId != null && !m_organizations.TryGetValue(organizationId, out _))
                                            {
                                                m_organizations.Add(organizationId, link.OrganizationInformation);
                                            }
                                            // Wires new links here. An existing link is kept
                                            // instead of this object, so it gets the same wiring
                                            // again below.
                                            Node startNode = GetNode(CreateGuid(link.LinkBeginNodeId));
                                            link.SetStartNode(startNode);
                                            Node endNode = GetNode(CreateGuid(link.LinkEndNodeId));
                                            link.SetEndNode(endNode);

                                            links.Add(link);
                                        }
                                    }
                                }
                            }
                        }

                        // new table, with old values preserved
                        Dictionary<Guid, Link> newLinks = new Dictionary<Guid, Link>();
                        // An existing link object is kept and only its inventory fields and node
                        // references are overwritten. Its Status, and any references to it held by routes, stay
                        // valid across discoveries.
                        foreach (Link link in links)
                        {
                            // try to preserve old status values
                            if (m_linksTable.TryGetValue(link.GetId(), out Link oldLink))
                            {
                                oldLink.Any = link.Any;
                                oldLink.LinkBeginNodeId = link.LinkBeginNodeId;
                                oldLink.LinkEndNodeId = link.LinkEndNodeId;
                                oldLink.LinkName = link.LinkName;
                                oldLink.LinkType = link.LinkType;
                                oldLink.SetStartNode(GetNode(CreateGuid(link.LinkBeginNodeId)));
                                oldLink.SetEndNode(GetNode(CreateGuid(link.LinkEndNodeId)));
                                newLinks.Add(oldLink.GetId(), oldLink);
                            }
                            else
                            {
                                newLinks.Add(link.GetId(), link);
                            }
                        }

                        // m_linksTable is only read while the new links are built and is replaced
                        // in this one step, after all of them are ready.
                        m_linksTable = newLinks;
                        m_lastLinkInventoryUpdate = now;
                    }
                    // Cleanup the streams and the response.
                    reader.Close();
                }
                response.Close();
            }
            catch (Exception e)
            {
                m_logger.Error("Error getting link inventory data from remote host: " + e);
            }
        }

        /// <summary>
        /// Builds routes from the public route records. Each id in RouteLinkIdList is turned into
        /// the link object from the current link table; ids with no match are skipped, counted and
        /// logged. As with links, an existing route object is kept and its inventory fields and
        /// link list are overwritten, so its Status survives. A route whose links all fail to
        /// resolve is still tabled, with an empty link list.
        /// </summary>
        private void DiscoverRouteInventory(long now)
        {
            int unresolvedLinkCount = 0;
            //The entire data payload
            try
            {
                //Call web service
                string fullCall = m_url + "/exportRouteInventoryJSON.do" + "?clientID=" + m_clientId;

                fullCall = CompleteUrl(fullCall);

                m_logger.Info($"Requesting route inventory from {m_url}");
                WebRequest request = WebRequest.Create(fullCall);
                WebProxy proxy = Proxy;
                if (proxy != null)
                {
                    m_logger.Debug($"Utilizing proxy: {proxy.Address.ToString()}");
                    request.Proxy = proxy;
                }

                WebResponse response = request.GetResponse();
                m_logger.Debug(((HttpWebResponse)response).StatusDescription);
                Stream dataStream = response.GetResponseStream();
                if (dataStream != null)
                {
                    StreamReader reader = new StreamReader(dataStream);
                    string responseFromServer = reader.ReadToEnd();

                    m_logger.Debug(responseFromServer);

                    lock (m_lock)
                    {
                        //Deserialize to json i use here
                        List<Route> routes = new List<Route>();
                        var jsonSerializerSettings = new JsonSerializerSettings()
                        {
                            ContractResolver = new CamelCasePropertyNamesContractResolver(),
                        };

                        RouteInventory routeInventory = JsonConvert.DeserializeObject<RouteInventory>(responseFromServer, jsonSerializerSettings);

                        if (routeInventory.RouteInventoryItem != null)
                        {
                            foreach (RouteInventoryItem item in routeInventory.RouteInventoryItem)
                            {
                                RouteList routeList = item.RouteList;
                                if (routeList != null)
                                {
                                    foreach (Route route in routeList.Route)
                                    {
                                        if (!route.IsPrivate())
                                        {
                                            string organizationId = route.OrganizationInformation?.OrganizationId;
                                            if (organizationId != null && !m_organizations.TryGetValue(organizationId, out _))
                                            {
                                                m_organizations.Add(organizationId, route.OrganizationInformation);
                                            }

                                            List<Link> linksList = new List<Link>();
                                            // Each public route needs a RouteLinkIdList with a
                                            // Link collection. Lookups use the link table
                                            // installed by the link discovery that ran just
                                            // before.
                                            foreach (string link in route.RouteLinkIdList.Link)
                                            {
                                                Link routeLink = GetLink(IdUtil.CreateGuid(link));
                                                if (routeLink != null)
                                                {
                                                    linksList.Add(routeLink);
                                                }
                                                else
                                                {
                                                    m_logger.Warn("Unable to resolve link with id: " + link);
                                                    unresolvedLinkCount++;
                                                }
                                            }
                                            route.SetLinks(linksList);
                                            routes.Add(route);
                                        }
                                    }
                                }
                            }
                        }

                        // new table, with old values preserved
                        Dictionary<Guid, Route> newRoutes = new Dictionary<Guid, Route>();
                        foreach (Route route in routes)
                        {
                            // try to preserve old status values
                            if (m_routesTable.TryGetValue(route.GetId(), out Route oldRoute))
                            {
                                oldRoute.Any = route.Any;
                                oldRoute.RouteLength = route.RouteLength;
                                oldRoute.NetworkId = route.NetworkId;
                                oldRoute.NetworkName = route.NetworkName;
                                oldRoute.OrganizationInformation = route.OrganizationInformation;
                                oldRoute.RouteName = route.RouteName;
                                oldRoute.RouteType = route.RouteType;
                                // A new list is passed, so the kept route does not share the list
                                // object of the discarded route.
                                oldRoute.SetLinks(route.Links.ToList());
                                newRoutes.Add(oldRoute.GetId(), oldRoute);
                            }
                            else
                            {
                                newRoutes.Add(route.GetId(), route);
                            }
                        }
                        m_routesTable = newRoutes;
                        if (unresolvedLinkCount > 0)
                        {
                            m_logger.Warn($"Unresolved link count: {unresolvedLinkCount}");
                        }
                        // Set even when some link ids went unresolved, so those routes are not
                        // rebuilt until the next interval unless the table is emptied.
                        m_lastRouteInventoryUpdate = now;
                    }
                    // Cleanup the streams and the response.
                    reader.Close();
                }
                response.Close();
            }
            catch (Exception e)
            {
                m_logger.Error("Error getting route inventory data from remote host: " + e);
            }
        }

        /// <summary>
        /// Uses the same re-entrancy flag and interval gating as PerformDiscovery, but with no
        /// empty-table shortcut. The order matters: route and link status replace whole Status
        /// objects and carry RelativeTTState over, and the extended status then writes
        /// RelativeTTState onto those new objects. With the one-minute default and 15-second ticks,
        /// a kind that updated is fetched again on about every fourth tick.
        /// </summary>
        public void UpdateStatus()
        {
            m_logger.Debug($"Update Status called: {m_url}");
            if (m_statusUpdateInProgress)
            {
                m_logger.Debug("Skipping status update, update already in progress.");
                return;
            }
            try
            {
                m_statusUpdateInProgress = true;
                m_logger.Debug("Starting status update.");
                // One minute gives 60000 ms.
                long updateInterval = (long)TimeSpan.FromMinutes(m_statusUpdateMinutes).TotalMilliseconds;
                bool statusUpdated = false;

                long now = DateTime.UtcNow.Ticks / 10000L;
                //Update route status
                if (now < (m_lastRouteStatusUpdate + updateInterval))
                {
                    m_logger.Debug("Skipping route status update, it has not been long enough since last update.");
                }
                else
                {
                    UpdateRouteStatus(now);
                    statusUpdated = true;
                }

                now = DateTime.UtcNow.Ticks / 10000L;
                //Update link status
                if (now < (m_lastLinkStatusUpdate + updateInterval))
                {
                    m_logger.Debug("Skipping link status update, it has not been long enough since last update.");
                }
                else
                {
                    UpdateLinkStatus(now);
                    statusUpdated = true;
                }


                now = DateTime.UtcNow.Ticks / 10000L;
                //Update node status
                if (now < (m_lastNodeStatusUpdate + updateInterval))
                {
                    m_logger.Debug("Skipping node status update, it has not been long enough since last update.");
                }
                else
                {
                    UpdateExtStatus(now);
                    statusUpdated = true;
                }


                if (statusUpdated)
                {
                    // Raised on the calling thread once all three steps have run, whenever at
                    // least one of them was attempted.
                    StatusUpdated?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                m_logger.Error($"Unexpected error during status update: {ex.Message}", ex);
            }
            finally
            {
                m_statusUpdateInProgress = false;
                m_logger.Debug("Status update complete.");
            }
        }

        /// <summary>
        /// The reply is read in full and the response closed before parsing, and the finally block
        /// covers the error paths. Each received route status replaces that route's Status object.
        /// The previous RelativeTTState is copied onto the new Status because that value comes from
        /// the extended status feed, not from this one. Status for unknown route ids is logged and
        /// dropped.
        /// </summary>
        public void UpdateRouteStatus(long now)
        {
            WebResponse response = null;
            try
            {
                //Call web service
                string fullCall = m_url + "/exportCurrentRouteStatusJSON.do" + "?clientID=" + m_clientId;

                fullCall = CompleteUrl(fullCall);

                m_logger.Info($"Requesting route status from {m_url}");
                WebRequest request = WebRequest.Create(fullCall);
                WebProxy proxy = Proxy;
                if (proxy != null)
                {
                    m_logger.Debug($"Utilizing proxy: {proxy.Address.ToString()}");
                    request.Proxy = proxy;
                }
                response = request.GetResponse();
                m_logger.Debug(((HttpWebResponse)response).StatusDescription);
                Stream dataStream = response.GetResponseStream();
                if (dataStream == null)
                {
                    return;
                }

                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                // Cleanup the streams and the response, which frees the connection for the next request.
                reader.Close();
                response.Close();

                m_logger.Debug(responseFromServer);

                //Deserialize to json i use here
                var jsonSerializerSettings = new JsonSerializerSettings()
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver(),
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };

                RouteStatusResponse routeStatus = JsonConvert.DeserializeObject<RouteStatusResponse>(responseFromServer, jsonSerializerSettings);

                if (routeStatus.RouteStatusItem != null)
                {
                    lock (m_lock)
                    {
                        // Set as soon as a reply with items arrives, before any of the items is
                        // applied.
                        m_lastRouteStatusUpdate = now;
                        foreach (RouteStatusItem item in routeStatus.RouteStatusItem)
                        {
                            foreach (RouteStatus route in item.RouteList.Route)
                            {
                                // Stays UNKNOWN for a route that had no previous Status or no Any
                                // part.
                                TravelTimeState relativeState = TravelTimeState.UNKNOWN;
                                Guid id = CreateGuid(route.RouteId);

                                if (m_routesTable.TryGetValue(id, out Route realRoute) && realRoute != null)
                                {
                                    if (realRoute.Status != null)
                                    {
                                        if (realRoute.Status.Any != null)
                                        {
                                            relativeState = realRoute.Status.Any.RelativeTTState;
                                        }
                                    }
                                    realRoute.Status = route;

                                    // Writes the preserved relative state into the Any part of the
                                    // newly received status.
                                    realRoute.Status.Any.RelativeTTState = relativeState;
                                }
                                else
                                {
                                    m_logger.Warn("Received status for unknown route: " + id.ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.Error("Error updating route status from remote host: " + e);
            }
            finally
            {
                response?.Close();
            }
        }

        /// <summary>
        /// Replaces each known link's Status with the received one and derives TravelTimeState from
        /// the textual LinkState, ignoring case: normal gives NORMAL, slow gives TIER_1, very_slow
        /// gives TIER_2. Any other text keeps the previous TravelTimeState. That previous value is
        /// taken from the old Status only when both the old and the new status have an Any part,
        /// and is otherwise UNKNOWN. RelativeTTState is carried over the same way, for the extended
        /// feed to refresh later.
        /// </summary>
        public void UpdateLinkStatus(long now)
        {
            WebResponse response = null;
            try
            {
                //Call web service
                string fullCall = m_url + "/exportCurrentLinkStatusJSON.do" + "?clientID=" + m_clientId;

                fullCall = CompleteUrl(fullCall);

                m_logger.Info($"Requesting link ext status from {m_url}");
                WebRequest request = WebRequest.Create(fullCall);
                WebProxy proxy = Proxy;
                if (proxy != null)
                {
                    m_logger.Debug($"Utilizing proxy: {proxy.Address.ToString()}");
                    request.Proxy = proxy;
                }
                response = request.GetResponse();
                m_logger.Debug(((HttpWebResponse)response).StatusDescription);
                Stream dataStream = response.GetResponseStream();
                if (dataStream != null)
                {
                    StreamReader reader = new StreamReader(dataStream);
                    string responseFromServer = reader.ReadToEnd();
                    // Cleanup the streams and the response, which frees the connection for the next request.
                    reader.Close();
                    response.Close();
                    m_logger.Debug(responseFromServer);

                    //Deserialize to json i use here
                    var jsonSerializerSettings = new JsonSerializerSettings()
                    {
                        ContractResolver = new CamelCasePropertyNamesContractResolver(),
                        NullValueHandling = NullValueHandling.Ignore,
                        MissingMemberHandling = MissingMemberHandling.Ignore
                    };

                    LinkStatusResponse linkStatus = JsonConvert.DeserializeObject<LinkStatusResponse>(responseFromServer, jsonSerializerSettings);

                    if (linkStatus.LinkStatusItem == null)
                    {
                        return;
                    }

                    lock (m_lock)
                    {
                        // Set before the items are applied; a reply without items returned earlier
                        // and left it unchanged.
                        m_lastLinkStatusUpdate = now;

                        foreach (LinkStatusItem linkStatusItem in linkStatus.LinkStatusItem)
                        {
                            foreach (LinkStatus stat in linkStatusItem.LinkList.Link)
                            {
                                Guid id = CreateGuid(stat.LinkId);

                                if (m_linksTable.TryGetValue(id, out Link link) && link != null)
                                {
                                    TravelTimeState state = TravelTimeState.UNKNOWN;
                                    TravelTimeState relativeState = TravelTimeState.UNKNOWN;
                                    if (link.Status != null)
                                    {
                                        if (link.Status.Any != null)
                                        {
                                            if (stat.Any != null)
                                            {
                                                state = link.Status.Any.TravelTimeState;
                                                relativeState = link.Status.Any.RelativeTTState;
                                            }
                                        }
                                    }
                                    if (stat.Any != null)
                                    {
                                        // For example, "Very_Slow" becomes "very_slow" and maps to
                                        // TIER_2. A link that was TIER_1 and now reports "closed"
                                        // matches no branch and stays TIER_1.
                                        string linkState = stat.Any.LinkState.ToLowerInvariant();
                                        if (linkState.Equals("normal"))
                                        {
                                            state = TravelTimeState.NORMAL;
                                        }
                                        else if (linkState.Equals("slow"))
                                        {
                                            state = TravelTimeState.TIER_1;
                                        }
                                        else if (linkState.Equals("very_slow"))
                                        {
                                            state = TravelTimeState.TIER_2;
                                        }
                                        stat.Any.TravelTimeState = state;
                                    }
                                    // The received object becomes the link's Status, and the two
                                    // derived states are written back onto it.
                                    link.Status = stat;
                                    link.Status.Any.RelativeTTState = relativeState;
                                    link.Status.Any.TravelTimeState = state;
                                }
                                else
                                {
                                    m_logger.Warn("Received status for unknown link: " + id.ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.Error($"Error updating link status from remote host: " + e);
            }
            finally
            {
                response?.Close();
            }
        }

        /// <summary>
        /// One reply carries three lists. Node entries replace the node's whole status through
        /// SetStatus, and node discovery copies that status forward. Link and route entries set
        /// only RelativeTTState, and only on a link or route that already has a Status with an Any
        /// part, so this pass needs the route and link status fetches before it to have anything to
        /// write to.
        /// </summary>
        public void UpdateExtStatus(long now)
        {
            WebResponse response = null;
            try
            {
                //Call web service
                string fullCall = m_url + "/exportCurrentExtStatusJSON.do" + "?clientID=" + m_clientId;

                fullCall = CompleteUrl(fullCall);

                m_logger.Info($"Requesting ext status from {m_url}");
                WebRequest request = WebRequest.Create(fullCall);
                WebProxy proxy = Proxy;
                if (proxy != null)
                {
                    m_logger.Debug($"Utilizing proxy: {proxy.Address.ToString()}");
                    request.Proxy = proxy;
                }
                response = request.GetResponse();
                m_logger.Debug(((HttpWebResponse)response).StatusDescription);
                Stream dataStream = response.GetResponseStream();
                if (dataStream == null)
                {
                    return;
                }
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                // Cleanup the streams and the response, which frees the connection for the next request.
                reader.Close();
                response.Close();

                m_logger.Debug(responseFromServer);

                //Deserialize to json i use here
                var jsonSerializerSettings = new JsonSerializerSettings()
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                };
                ExtStatus extStatus = JsonConvert.DeserializeObject<ExtStatus>(responseFromServer, jsonSerializerSettings);

                // Without a node list the whole reply is ignored and the timestamp kept, so it is
                // requested again on the next tick. The link and route lists are read only when
                // the node list exists.
                if (extStatus.NodeStatusList?.ExtNodeStatus == null)
                {
                    return;
                }

                // Set before the lock is taken and before any entry is applied.
                m_lastNodeStatusUpdate = now;
                lock (m_lock)
                {
                    foreach (NodeStatus status in extStatus.NodeStatusList.ExtNodeStatus)
                    {
                        Guid id = CreateGuid(status.NodeId);

                        if (m_nodesTable.TryGetValue(id, out Node node) && node != null)
                        {
                            node.SetStatus(status);
                        }
                        else
                        {
                            m_logger.Warn("Received Ext status for unknown node: " + id.ToString());
                        }
                    }

                    foreach (ExtLinkStatus status in extStatus.LinkStatusList.ExtLinkStatus)
                    {
                        Guid id = CreateGuid(status.LinkId);

                        if (m_linksTable.TryGetValue(id, out Link link) && link != null)
                        {
                            if (link.Status != null)
                            {
                                if (link.Status.Any != null)
                                {
                                    link.Status.Any.RelativeTTState = status.RelativeState;
                                }
                            }
                        }
                        else
                        {
                            m_logger.Warn("Received Ext status for unknown link: " + id.ToString());
                        }
                    }

                    foreach (ExtRouteStatus status in extStatus.RouteStatusList.ExtRouteStatus)
                    {
                        Guid id = CreateGuid(status.RouteId);

                        if (m_routesTable.TryGetValue(id, out Route route) && route != null)
                        {
                            if (route.Status != null)
                            {
                                if (route.Status.Any != null)
                                {
                                    route.Status.Any.RelativeTTState = status.RelativeState;
                                }
                            }
                        }
                        else
                        {
                            m_logger.Warn("Received Ext status for unknown route: " + id.ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.Error($"Error updating ext status from remote host: " + e);
            }
            finally
            {
                response?.Close();
            }
        }

        /// <summary>
        /// Stops both timers from scheduling further ticks. Timer.Dispose does not wait for a
        /// callback that is already running, so a discovery or status pass may still finish
        /// afterwards. The tables are left as they are.
        /// </summary>
        public void Dispose()
        {
            m_discoveryTimer.Dispose();
            m_statusTimer.Dispose();
            m_logger.Warn("Travel time engine disposed.");
        }
    }
}
