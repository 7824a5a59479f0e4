/*
 * Integration tests that run a real travel time engine against a local TravelTimeService server on
 * a free loopback port, which serves JSON data files copied into a temporary folder for each test.
 * The constructor copies the data and starts the server. Each test then either starts an engine
 * through StartEngine, which blocks on a semaphore released by InventoryUpdated, or drives a
 * DetectionSubmitter directly. Edit rewrites a data file in place so that a later Rediscover
 * fetches the changed data. Tests observe results only through the engine's getters, its events,
 * Console.Error, and the server's recorded Detections.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lantedor.ITS.Common.TravelTimeEngine;
using Lantedor.ITS.Common.TravelTimeEngine.DetectionSubmission;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TravelTimeService;
using Xunit;
using AuthenticationMethod = Lantedor.ITS.Common.TravelTimeEngine.TravelTimeEngineConfiguration.AuthenticationMethod;

namespace TravelTimeEngine.Tests
{
    /// <summary>
    /// The engine as a plug-in runs it (configured, then driven by its own discovery timer), against the
    /// TravelTimeService replacement serving a copy of the example's data set.
    /// </summary>
    public class TravelTimeEngineTests : IDisposable
    {
        private const string ClientId = "demo";
        private const string Token = "s3cret";

        /// <summary>
        /// A folder with a new GUID for each test class instance keeps one test's data edits from
        /// reaching another test, since xUnit builds a fresh instance for every fact.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "traveltime-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Holds InventoryUpdated events that no wait has consumed yet. It starts at zero, so the
        /// first wait blocks until a discovery finishes, and each event satisfies exactly one wait.
        /// </summary>
        private readonly SemaphoreSlim _inventoryUpdated = new SemaphoreSlim(0);
        private readonly TravelTimeServiceServer _server;
        private readonly int _port;
        private Lantedor.ITS.Common.TravelTimeEngine.TravelTimeEngine _engine;

        public TravelTimeEngineTests()
        {
            Directory.CreateDirectory(_folder);
            // Copies every file from the data folder beside the test assembly. The server reads
            // the copy, so Edit never changes the shared originals.
            foreach (var file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data")))
            {
                File.Copy(file, Path.Combine(_folder, Path.GetFileName(file)));
            }

            // The port is picked before the server starts and is shared by the server and by
            // ServiceUrl.
            _port = FreePort();
            _server = new TravelTimeServiceServer(_port, ClientId, Token, _folder);
            _server.Start();
        }

        public void Dispose()
        {
            // The engine is null in tests that never call StartEngine, such as the detection
            // submission tests. It is disposed before the server and the folder it reads from.
            _engine?.Dispose();
            _server.Dispose();
            Directory.Delete(_folder, true);
        }

        private string ServiceUrl => $"http://127.0.0.1:{_port}/engine";

        private static int FreePort()
        {
            // Port 0 lets the operating system choose an unused loopback port. The listener is
            // stopped right away so the port can be bound by something else.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static TravelTimeEngineConfiguration Config(string serviceUrl, string token, AuthenticationMethod authMethod)
        {
            var config = TravelTimeEngineConfiguration.GetDefaultConfiguration();
            config.ServiceUrl = serviceUrl;
            config.ClientId = ClientId;
            config.Token = token;
            config.AuthMethod = authMethod;
            // Every discovery and status update fetches again.
            config.InventoryUpdateMinutes = 0;
            config.StatusUpdateMinutes = 0;
            return config;
        }

        /// <summary>
        /// Configures a new engine and waits for the discovery its timer runs two seconds later.
        /// </summary>
        private Lantedor.ITS.Common.TravelTimeEngine.TravelTimeEngine StartEngine(string token = Token, AuthenticationMethod authMethod = AuthenticationMethod.Token)
        {
            _engine = new Lantedor.ITS.Common.TravelTimeEngine.TravelTimeEngine();
            // The handler is attached before UpdateConfig, so the discovery started by the
            // configuration cannot fire before anyone listens for it.
            _engine.InventoryUpdated += (s, e) => _inventoryUpdated.Release();
            _engine.UpdateConfig(Config(ServiceUrl, token, authMethod));
            WaitForDiscovery();
            return _engine;
        }

        private void WaitForDiscovery()
        {
            // A minute bounds a discovery that never finishes, so a stalled engine fails the test
            // instead of hanging it.
            Assert.True(_inventoryUpdated.Wait(TimeSpan.FromSeconds(60)), "No InventoryUpdated.");
        }

        /// <summary>
        /// Runs a discovery and waits for it. The engine skips a call that comes while the last
        /// discovery is still finishing after its InventoryUpdated, so the call is repeated.
        /// </summary>
        private void Rediscover(Lantedor.ITS.Common.TravelTimeEngine.TravelTimeEngine engine)
        {
            // Twelve attempts with five-second waits give about a minute in total before the test
            // fails.
            for (var attempt = 0; attempt < 12; attempt++)
            {
                engine.PerformDiscovery();
                if (_inventoryUpdated.Wait(TimeSpan.FromSeconds(5)))
                {
                    return;
                }
            }
            Assert.Fail("No InventoryUpdated.");
        }

        private void Edit(string dataFile, Action<JObject> change)
        {
            // The name is passed without its extension. For example, "exportNodeInventoryJSON"
            // becomes exportNodeInventoryJSON.json in the temporary folder.
            var path = Path.Combine(_folder, dataFile + ".json");
            var data = JObject.Parse(File.ReadAllText(path));
            change(data);
            File.WriteAllText(path, data.ToString(Formatting.Indented));
        }

        private static JObject Entity(JObject data, string list, string key, string id)
        {
            // The recursive JSONPath finds, anywhere in the document, the element of the named
            // array whose key field equals id. For example, list "route", key "routeId" and id
            // "R1" give the route R1. Single throws on zero or several matches, which fails the
            // test.
            return data.SelectTokens($"$..{list}[?(@.{key} == '{id}')]").Cast<JObject>().Single();
        }

        private static void MarkPrivate(JObject entity)
        {
            // Sets the first external identifier's value to "true", which the discovery tests
            // expect to drop the entity. It throws if the entity has no such identifier.
            entity["any"]["externalIdentifiers"]["externalIdentifier"][0]["value"] = "true";
        }

        [Fact]
        public void Discovery_FillsRoutesLinksAndNodesJoinedToEachOther()
        {
            var engine = StartEngine();

            Assert.Equal(new[] { "L1", "L2", "L3", "L4" }, engine.GetLinks().Select(l => l.LinkId).OrderBy(id => id));
            var eastbound = engine.GetRoute("R1");
            Assert.Equal("Main St Eastbound", eastbound.RouteName);
            Assert.Equal(new[] { engine.GetLink("L1"), engine.GetLink("L2") }, eastbound.Links);
            // Assert.Same checks object identity: a link's nodes are the very instances the engine
            // returns from GetNode, not equal copies.
            Assert.Same(engine.GetNode("N1"), eastbound.Links[0].StartNode);
            Assert.Same(engine.GetNode("N2"), eastbound.Links[0].EndNode);
            Assert.Same(engine.GetNode("N3"), eastbound.Links[1].EndNode);
            Assert.Equal(45.501, engine.GetNode("N1").GetBounds().Northwest.Latitude);
            Assert.Equal(4, engine.GetPrimaryRoutePathLinks().Count);
            Assert.Equal("Downtown", engine.GetNetworks().Single().Name);
            Assert.Equal("Metro Traffic", engine.GetOrganizations().Single().OrganizationName);
        }

        [Fact]
        public void StatusUpdate_SetsTravelTimesAndStates_AndKeepsThemAcrossInventoryRefresh()
        {
            var engine = StartEngine();
            var statusUpdates = 0;
            engine.StatusUpdated += (s, e) => statusUpdates++;

            // The count is checked right after this call with no waiting, so the StatusUpdated
            // event is raised before UpdateStatus returns.
            engine.UpdateStatus();

            Assert.Equal(1, statusUpdates);
            Assert.Equal("3 Minutes", engine.GetRoute("R1").TravelTimeDesc);
            Assert.Equal(TravelTimeState.TIER_1, engine.GetRoute("R1").GetTravelTimeState());
            Assert.Equal(TravelTimeState.TIER_1, engine.GetRoute("R1").GetHistoricalVarianceState());
            Assert.Equal(TravelTimeState.TIER_2, engine.GetRoute("R2").GetTravelTimeState());
            Assert.Equal(TravelTimeState.NORMAL, engine.GetLink("L1").GetTravelTimeState());
            Assert.Equal(TravelTimeState.TIER_1, engine.GetLink("L2").GetTravelTimeState());
            Assert.Equal(TravelTimeState.TIER_2, engine.GetLink("L3").GetTravelTimeState());
            Assert.Equal(12.6f, engine.GetNode("N1").GetStatus().LastBatteryLevel);

            // Only the name changes. After rediscovery the route shows the new name but must still
            // hold the status it had before.
            Edit("exportRouteInventoryJSON", data => Entity(data, "route", "routeId", "R1")["routeName"] = "Main St East");
            Rediscover(engine);

            var eastbound = engine.GetRoute("R1");
            Assert.Equal("Main St East", eastbound.RouteName);
            // 180 seconds matches the "3 Minutes" description read before the refresh.
            Assert.Equal(180, eastbound.Status.TravelTime);
            Assert.Equal(TravelTimeState.TIER_1, eastbound.GetTravelTimeState());
            Assert.Equal(TravelTimeState.TIER_1, eastbound.Links[1].GetTravelTimeState());
            Assert.Equal(TravelTimeState.TIER_2, engine.GetLink("L3").GetTravelTimeState());
            Assert.NotNull(engine.GetNode("N1").GetStatus());
        }

        [Fact]
        public void StatusUpdate_TicksSkippedWhileAHandlerRuns_StartNoSecondUpdate()
        {
            var engine = StartEngine();
            var testThread = Thread.CurrentThread;
            var statusUpdates = 0;
            engine.StatusUpdated += (s, e) =>
            {
                // Two ticks arrive while the first update's handler still runs.
                if (Thread.CurrentThread == testThread && ++statusUpdates == 1)
                {
                    engine.UpdateStatus();
                    engine.UpdateStatus();
                }
            };

            engine.UpdateStatus();

            Assert.Equal(1, statusUpdates);
        }

        [Fact]
        public void Rediscovery_GivesKnownRoutesTheirNewLinks_AndKnownLinksTheNewNodes()
        {
            var engine = StartEngine();
            // Known nodes are replaced only once they have a status to carry over.
            engine.UpdateStatus();
            // R1's link list is reduced to L1 alone, so rediscovery must replace the links of a
            // route it already knows.
            Edit("exportRouteInventoryJSON", data => Entity(data, "route", "routeId", "R1")["routeLinkIdList"]["link"] = new JArray("L1"));

            Rediscover(engine);

            Assert.Equal(new[] { engine.GetLink("L1") }, engine.GetRoute("R1").Links);
            Assert.Same(engine.GetNode("N1"), engine.GetLink("L1").StartNode);
        }

        [Fact]
        public void PrivateExternalIdentifier_DropsItsEntity()
        {
            // The files are edited before the engine starts, so the very first discovery reads the
            // private markers.
            Edit("exportNodeInventoryJSON", data => MarkPrivate(Entity(data, "node", "nodeId", "N3")));
            Edit("exportLinkInventoryJSON", data => MarkPrivate(Entity(data, "link", "linkId", "L2")));
            Edit("exportRouteInventoryJSON", data => MarkPrivate(Entity(data, "route", "routeId", "R2")));

            var engine = StartEngine();

            Assert.Null(engine.GetNode("N3"));
            Assert.Null(engine.GetLink("L2"));
            Assert.Null(engine.GetRoute("R2"));
            Assert.Equal(new[] { "R1" }, engine.GetRoutes().Select(r => r.RouteId));
            // The route keeps only the links that are known.
            Assert.Equal(new[] { engine.GetLink("L1") }, engine.GetRoute("R1").Links);
            // L3 itself is kept, but its StartNode is null.
            Assert.Null(engine.GetLink("L3").StartNode);
        }

        [Fact]
        public void SharedSecret_SignedRequestsAreAccepted()
        {
            var engine = StartEngine(authMethod: AuthenticationMethod.SharedSecret);

            Assert.Equal(2, engine.GetRoutes().Count);
        }

        [Fact]
        public void WrongToken_DiscardsTheTables_GetsNothing_AndIsReported()
        {
            var engine = StartEngine();
            // Failures are expected on Console.Error. Restoring it in finally keeps a failed
            // assertion from leaving the error stream redirected for other tests.
            var log = new StringWriter();
            var stderr = Console.Error;
            Console.SetError(log);
            try
            {
                // The tables are empty right after reconfiguring, before any new fetch is
                // attempted.
                engine.UpdateConfig(Config(ServiceUrl, "wrong", AuthenticationMethod.Token));
                Assert.Empty(engine.GetRoutes());

                // Rediscover returns only on InventoryUpdated, so this event is raised even when
                // the inventory request is rejected.
                Rediscover(engine);
                engine.UpdateStatus();
            }
            finally
            {
                Console.SetError(stderr);
            }

            Assert.Empty(engine.GetNodes());
            Assert.Empty(engine.GetLinks());
            Assert.Empty(engine.GetRoutes());
            // These messages show that both the inventory fetch and the status update reached the
            // server and were refused with 401.
            Assert.Contains("Error getting route inventory data from remote host: System.Net.WebException: The remote server returned an error: (401) Unauthorized.", log.ToString());
            Assert.Contains("Error updating route status from remote host: System.Net.WebException: The remote server returned an error: (401) Unauthorized.", log.ToString());
        }

        [Fact]
        public void DetectionSubmission_IsReceivedWithRisingSequenceNumbersPerNode()
        {
            // No engine is involved here: the submitter posts straight to the service URL, and the
            // server records each body it receives.
            var submitter = new DetectionSubmitter { TtEngineUrl = ServiceUrl };
            var seen = new DateTime(2025, 6, 1, 8, 15, 0);
            var source = Guid.NewGuid();

            Assert.True(submitter.SubmitDetection("N1", seen, VehType.Car, "AA:01", 31.5f, source, Guid.Empty));
            Assert.True(submitter.SubmitDetection("N2", seen, VehType.Car, "AA:01", 30f, source, Guid.Empty));
            // A negative speed and empty GUIDs are still accepted. Only the first detection's
            // payload is inspected in detail below.
            Assert.True(submitter.SubmitDetection("N1", seen.AddSeconds(5), VehType.Truck, "BB:02", -1, Guid.Empty, Guid.Empty));
            Assert.True(submitter.SubmitDetection("N1", seen.AddSeconds(9), VehType.Car, "CC:03", 28f, Guid.Empty, Guid.Empty));

            var groups = _server.Detections.Select(d => d["nodes"].Single()).ToList();
            // Sequence numbers are counted per node. N1 gets 1, 2 and 3 across its three
            // submissions, while N2 starts its own count at 1.
            Assert.Equal(new[] { "N1:1", "N2:1", "N1:2", "N1:3" }, groups.Select(n => $"{n["id"]}:{n["detGrps"][0]["seq"]}"));
            var first = groups[0]["detGrps"][0];
            Assert.Equal("car", (string)first["type"]);
            // The base time is sent with milliseconds and no time zone marker.
            Assert.Equal("2025-06-01 08:15:00.000", (string)first["baseTime"]);
            Assert.Equal("AA:01", (string)first["dets"][0]["id"]);
            Assert.Equal(source.ToString(), (string)first["dets"][0]["extData"].Single(x => (string)x["key"] == "sourceId")["val"]);
        }

        [Fact]
        public void DetectionSubmission_FailedSendReturnsFalse_AndUsesUpItsSequenceNumber()
        {
            // A second free port has nothing listening on it, so the first send fails.
            var submitter = new DetectionSubmitter { TtEngineUrl = $"http://127.0.0.1:{FreePort()}/engine" };
            var seen = new DateTime(2025, 6, 1, 8, 15, 0);

            Assert.False(submitter.SubmitDetection("N1", seen, VehType.Car, "AA:01", 31.5f, Guid.Empty, Guid.Empty));
            submitter.TtEngineUrl = ServiceUrl;
            Assert.True(submitter.SubmitDetection("N1", seen, VehType.Car, "AA:01", 31.5f, Guid.Empty, Guid.Empty));

            // Only the second submission reached the server, and it carries sequence 2. The failed
            // send therefore used up number 1.
            Assert.Equal(2, (int)_server.Detections.Single()["nodes"][0]["detGrps"][0]["seq"]);
        }
    }
}
