/*
 * Tests the payment provider engine the way a host loads it. MEF finds the engine descriptor in
 * the plug-in assembly, the descriptor creates the engine, and the engine is configured and
 * initialized against a local API server. The constructor writes a transactions file with a
 * parking list and a meter list, timed around today so that some entries fall today and one does
 * not, and starts the server on that file. StartEngine disposes any earlier engine before creating
 * a new one. Log messages from every engine created in a test collect in one list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Configuration;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Data;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Interfaces;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Tracing;
using Lantedor.Plugins.Pbp.NorreLin.Config;
using NorreLinApi;
using Xunit;

namespace NorreLin.Tests
{
    /// <summary>
    /// The engine as the host gets it (descriptor found through MEF), against the NorreLinApi replacement.
    /// </summary>
    public class NorreLinPaymentProviderTests : IDisposable
    {
        /// <summary>
        /// A unique folder for each test instance, so tests do not share files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "norrelin-" + Guid.NewGuid().ToString("N"));
        private readonly List<LogMessageArgs> _log = new List<LogMessageArgs>();
        private readonly NorreLinApiServer _server;
        private readonly int _port;
        private IPayServiceEngine _engine;

        private static readonly PayServiceZone North = new PayServiceZone("A1", "North");
        private static readonly PayServiceZone Harbour = new PayServiceZone("B2", "Harbour");

        public NorreLinPaymentProviderTests()
        {
            Directory.CreateDirectory(_folder);
            var today = DateTime.Now.Date;
            // The "s" format writes a local time as yyyy-MM-ddTHH:mm:ss with no zone.
            string Time(DateTime t) => t.ToString("s");
            string Parking(string id, string zone, string plate, DateTime start, DateTime end) =>
                $"{{\"TransactionID\":\"{id}\",\"ZoneName\":\"{zone}\",\"LicencePlate\":\"{plate}\",\"TransactionDateTime\":\"{Time(start)}\",\"StartTime\":\"{Time(start)}\",\"EndTime\":\"{Time(end)}\"}}";
            // T1 (zone A1, today to tomorrow) and T3 (zone B2) are current, while T2 started and
            // ended yesterday. Meter transaction M1 in A1 runs from 01:00 to 03:00 today.
            File.WriteAllText(Path.Combine(_folder, "transactions.json"),
                "{\"ParkingTransactionList\":[" +
                Parking("T1", "A1", "PAID1", today, today.AddDays(1)) + "," +
                Parking("T2", "A1", "OLD1", today.AddDays(-1), today.AddDays(-1).AddHours(2)) + "," +
                Parking("T3", "B2", "OTHER1", today, today.AddDays(1)) + "]," +
                "\"ParkingMeterTransactionList\":[{\"TransactionID\":\"M1\",\"Zone\":\"A1\",\"LicencePlate\":\"METER1\"," +
                $"\"TransactionDateTime\":\"{Time(today.AddHours(1))}\",\"TransactionExpiryDateTime\":\"{Time(today.AddHours(3))}\"}}]}}");

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The server accepts user demo with password secret and serves the transactions file.
            _server = new NorreLinApiServer(_port, "demo", "secret", Path.Combine(_folder, "transactions.json"));
            _server.Start();
        }

        public void Dispose()
        {
            _engine?.Dispose();
            _server.Dispose();
            Directory.Delete(_folder, true);
        }

        private IPayServiceEngine StartEngine(string password = "secret", string zonesFile = "zones.txt")
        {
            var container = new CompositionContainer(new AssemblyCatalog(typeof(NorreLinPaymentProviderDescriptor).Assembly));
            // Only the latest engine is held in _engine, and Dispose disposes that one.
            _engine?.Dispose();
            // GetExportedValue throws unless exactly one descriptor export is found.
            _engine = container.GetExportedValue<IPayServiceEngineDescriptor>().CreateEngine();
            _engine.LogMessage += (s, e) => _log.Add(e);
            _engine.Configuration = new ConfigurationSettings
            {
                BaseUri = $"http://127.0.0.1:{_port}/",
                Username = "demo",
                Password = password,
                PermitTypesFilePath = Path.Combine(_folder, zonesFile)
            };
            // Configuration is assigned before InitializeEngine, with the permit types path
            // pointing into the test folder.
            _engine.InitializeEngine();
            return _engine;
        }

        [Fact]
        public void ZonesComeFromThePermitTypesFileAndAMissingOrBadFileGivesNone()
        {
            // The blank line is skipped and the third field is ignored, giving two zones. bad.txt
            // has a line with no comma.
            File.WriteAllText(Path.Combine(_folder, "zones.txt"), "A1,North\r\n\r\nB2,Harbour,spare\n");
            File.WriteAllText(Path.Combine(_folder, "bad.txt"), "A1,North\r\nB2 Harbour\r\n");

            var zones = StartEngine().GetPayServiceZones().ToList();

            Assert.Equal(new[] { "A1:North", "B2:Harbour" }, zones.Select(z => z.Id + ":" + z.Name));
            // A missing or malformed file gives null rather than an empty list. _log gathers
            // errors from all three engines, so the two errors must come from these two engines
            // and the valid file must log none.
            Assert.Null(StartEngine(zonesFile: "missing.txt").GetPayServiceZones());
            Assert.Null(StartEngine(zonesFile: "bad.txt").GetPayServiceZones());
            Assert.Equal(2, _log.Count(e => e.Severity == TraceSeverity.Error));
        }

        [Fact]
        public void TodaysPlatesOfAZoneComeFromBothTransactionLists()
        {
            // Only today's A1 entries come back: T1 from the parking list, then M1 from the meter
            // list. T2 is from yesterday and T3 is in zone B2.
            var plates = StartEngine().GetFullPlateInfoForZone(North, out var token).ToList();

            Assert.Equal(new[] { "PAID1", "METER1" }, plates.Select(p => p.PlateNumber));
            Assert.Equal("T1", plates[0].PermitId);
            // Local times from the file come back in UTC, so the expected values are today's local
            // midnight and 03:00 converted with ToUniversalTime.
            Assert.Equal(DateTime.Now.Date.ToUniversalTime(), plates[0].EffectiveDate);
            Assert.Equal(DateTime.Now.Date.AddHours(3).ToUniversalTime(), plates[1].ExpiryDate);
            Assert.False(string.IsNullOrEmpty(token));
        }

        [Fact]
        public void APaidPlateIsNotExpiredAndAnUnpaidPlateIs()
        {
            var engine = StartEngine();

            Assert.False(engine.IsPlateExpired(new[] { North }, "PAID1"));
            Assert.True(engine.IsPlateExpired(new[] { North, Harbour }, "UNPAID1"));
            // OTHER1 is paid only in B2, yet it counts as not expired because B2 is among the
            // zones passed.
            Assert.False(engine.IsPlateExpired(new[] { North, Harbour }, "OTHER1"));
        }

        [Fact]
        public void AWrongPasswordIsLoggedAsAnErrorAndFailsTheFetch()
        {
            var engine = StartEngine(password: "wrong");

            // The HTTP failure reaches the caller, and that same exception object is logged
            // exactly once as an error.
            var thrown = Assert.Throws<HttpRequestException>(() => engine.GetFullPlateInfoForZone(North, out _));
            var error = Assert.Single(_log, e => e.Severity == TraceSeverity.Error);
            Assert.Same(thrown, error.Exception);
        }

        [Fact]
        public void EverySettingHasALocalizedLabel()
        {
            var engine = StartEngine();
            var culture = CultureInfo.GetCultureInfo("de-DE");

            // Reads every public property of ConfigurationSettings; a property without a
            // LabelAttribute would make this throw. The de-DE culture is expected to give the
            // English labels listed.
            var labels = typeof(ConfigurationSettings).GetProperties()
                .Select(p => engine.GetLocalizedString(p.GetCustomAttribute<LabelAttribute>().Key, culture));

            Assert.Equal(new[] { "Base URI", "Username", "Password", "Permit types file path" }, labels);
            Assert.Null(engine.GetLocalizedString("NO_SUCH_LABEL", culture));
        }
    }
}
