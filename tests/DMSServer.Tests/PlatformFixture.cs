using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using DMSComms;
using DmsServerHost;
using ITSCommon.Serialization;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Communication;
using Lantedor.ITS.DMS.Common.DataSources;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.ITS.DMS.Server;
using Lantedor.ITS.DMS.Server.Composition;
using Lantedor.ITS.DMS.Server.Contracts;
using Lantedor.ITS.DMS.Server.Managers;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Xunit;

namespace DMSServer.Tests
{
    /// <summary>
    /// The stand-in platform with the DMS plug-in loaded and started in its role by the host
    /// example's PlatformHost, as the platform runs it: its configuration names the two alarms,
    /// serves the REST API and a simple-text push data source with one placeholder on free ports,
    /// and writes the external-control file to a folder of its own every second; the phrase
    /// "CLOSED" is blacklisted through the plug-in's own request. No database is handed on (none
    /// runs here; the managers would retry it every two seconds, clearing the signs the tests give
    /// the plug-in). Signs need a licence that the stand-in refuses, so the tests build them as the
    /// plug-in does once licensed.
    /// </summary>
    public sealed class PlatformFixture : IDisposable
    {
        public const string BlacklistedPhrase = "CLOSED";

        public PlatformFixture()
        {
            Host = new PlatformHost(typeof(DMSPlugin).Assembly);
            var blacklistAlarm = Engine.CreateEntity("Blacklisted message", EntityType.Alarm);
            var hardwareAlarm = Engine.CreateEntity("Sign hardware", EntityType.Alarm);
            Directory.CreateDirectory(ExternalControlFolder);
            Configuration = new PluginConfiguration
            {
                RestApiEnabled = true,
                RestApiPort = FreePort(),
                ExternalControlEnabled = true,
                ExternalControlFilePath = ExternalControlFolder,
                ExternalControlUpdateIntervalSec = 1,
                DmsBlackListedAlarmGuid = blacklistAlarm.Guid,
                DmsHsStatusAlarmGuid = hardwareAlarm.Guid
            };
            var textSource = new SimpleTextDataSourceConfig(FreePort(), false, false) { DataSourceName = "Incidents" };
            textSource.Endpoints.Add(new EndpointConfig("incident"));
            Configuration.SimpleTextDataSources.Add(textSource);
            Configuration.AddSimpleText(Placeholder);
            Host.Start(SerializationHelper.Serialize(Configuration), null);

            var response = Engine.RequestManager.SendRequest<UpdateDmsPhrasesRequest, UpdateDmsPhrasesResponse>(Role.Guid,
                UpdateDmsPhrasesRequest.Create(new UpdateDmsPhrasesRequestData
                {
                    Type = DmsPhraseType.BLACK_LIST,
                    Phrases = new List<Phrase> { new Phrase { Expression = new Regex(BlacklistedPhrase, RegexOptions.IgnoreCase) } }
                }));
            Assert.True(response.Success, response.ErrorDetails);
        }

        public PlatformHost Host { get; }

        public Engine Engine => Host.Engine;

        public Role Role => Host.Role;

        public PluginConfiguration Configuration { get; }

        public DMSPlugin Plugin => (DMSPlugin)Host.Plugin;

        public SimpleText Placeholder { get; } = new SimpleText { Name = "Incident", CurrentContent = "NONE", MaxContentLength = 20 };

        public string ExternalControlFolder { get; } = Path.Combine(Path.GetTempPath(), "dms-external-control-" + Guid.NewGuid().ToString("N"));

        public Font Font { get; } = Font.ReadFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fonts", "Sample5x7.xml"));

        /// <summary>
        /// A sign with its platform entity, built as the plug-in builds a new sign.
        /// </summary>
        public DMS CreateSign(string location, DmsModel model, int port)
        {
            var entity = Engine.CreateCustomEntity(location, Constants.DmsEntityTypeIdentifier);
            return new DMS(entity.Guid, new DMSConfiguration
            {
                Model = model,
                Location = location,
                IPAddress = "127.0.0.1",
                Port = port.ToString(),
                Community = "public",
                DropAddress = 1,
                CommTimeoutSeconds = 2,
                MaxCommRetries = 1,
                UseMessageIndex = 1
            }, Font);
        }

        /// <summary>
        /// Puts the sign among the plug-in's signs, where the entity manager keeps the signs it
        /// loaded and licensed.
        /// </summary>
        public void AddToPlugin(DMS sign)
        {
            var manager = (EntityManager)IoC.GetInstance<IEntityManager>();
            var signs = (Dictionary<Guid, DMS>)typeof(EntityManager).GetField("m_entityDictionary", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(manager);
            signs[sign.Id] = sign;
            typeof(EntityManager).GetProperty(nameof(EntityManager.EntityDictionary)).SetValue(manager, new Dictionary<Guid, DMS>(signs));
        }

        public static void WaitUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.Now + timeout;
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(100);
            }

            Assert.True(condition(), "Timed out");
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            Host.Dispose();
            Directory.Delete(ExternalControlFolder, true);
        }
    }

    [CollectionDefinition(Name)]
    public class PlatformCollection : ICollectionFixture<PlatformFixture>
    {
        public const string Name = "Platform";
    }
}
