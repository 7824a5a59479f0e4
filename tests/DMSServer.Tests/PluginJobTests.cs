/*
 * These tests drive the plug-in through the shared PlatformFixture: one platform, role and plug-in
 * serve the whole collection, so signs and configuration changes made by one test remain for later
 * ones. Requests go through the engine's RequestManager addressed to the role's GUID, and the REST
 * API and push data source are reached with HttpClient on the ports the fixture chose. Output
 * written in the background, the external-control file, is polled with WaitUntil. Most tests pin
 * down what each job answers while the database cannot be reached and the licence is refused.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using DMSComms;
using ITSCommon.Communication.Status;
using ITSCommon.Serialization;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Communication;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.ITS.DMS.Persistence.Contracts;
using Lantedor.ITS.DMS.Server;
using Lantedor.ITS.DMS.Server.Composition;
using Lantedor.ITS.DMS.Server.Managers;
using Lantedor.Sdk;
using Lantedor.Sdk.Queries;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DMSServer.Tests
{
    /// <summary>
    /// The plug-in's jobs from its start in the stand-in platform, where no database can be
    /// reached and no licence is granted: its requests, REST API, push data source,
    /// external-control file and report queries.
    /// </summary>
    [Collection(PlatformCollection.Name)]
    public class PluginJobTests
    {
        /// <summary>
        /// A single operator is used as the user and owner in every request.
        /// </summary>
        private static readonly UserInfo Operator = new UserInfo { Guid = Guid.NewGuid(), Name = "operator" };
        private readonly PlatformFixture m_platform;

        public PluginJobTests(PlatformFixture platform)
        {
            m_platform = platform;
        }

        private TResponse Send<TRequest, TResponse>(TRequest request)
        {
            // Every request is addressed to the role's GUID, which is how the request manager
            // finds the plug-in.
            return m_platform.Engine.RequestManager.SendRequest<TRequest, TResponse>(m_platform.Role.Guid, request);
        }

        private static string Get(string url)
        {
            using (var client = new HttpClient())
            {
                // Blocks on Result. EnsureSuccessStatusCode throws on any non-success status,
                // which fails the test.
                var response = client.GetAsync(url).Result;
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>
        /// Answers false while the file is absent or lacks the text. An IOException, such as a
        /// clash with the writer, also counts as not yet, so WaitUntil keeps polling.
        /// </summary>
        private static bool FileHolds(string path, string text)
        {
            try
            {
                return File.Exists(path) && File.ReadAllText(path).Contains(text);
            }
            catch (IOException)
            {
                return false; // being written
            }
        }

        [Fact]
        public void Ping_answers_that_the_database_cannot_be_reached()
        {
            var pong = Send<Ping, Pong>(new Ping());

            Assert.False(pong.Success);
            // The error text is matched exactly, spelling included.
            Assert.Equal("Error occured while connecting to database.", pong.ErrorDetails);
        }

        [Fact]
        public void The_plugin_version_is_the_file_version_of_its_assembly()
        {
            var response = Send<GetPluginVersionRequest, GetPluginVersionResponse>(GetPluginVersionRequest.Create(new GetPluginVersionRequestData()));

            Assert.True(response.Success);
            // The expected version comes from the assembly file on disk, so any file version
            // passes.
            Assert.Equal(FileVersionInfo.GetVersionInfo(typeof(DMSPlugin).Assembly.Location).FileVersion, response.Data.Version);
        }

        [Fact]
        public void Creating_a_sign_is_refused_for_want_of_a_licence_and_creates_nothing()
        {
            var response = Send<CreateDmsRequest, CreateDmsResponse>(CreateDmsRequest.Create(new CreateDmsRequestData { DmsName = "Unlicensed", Model = DmsModel.Ntcip, User = Operator }));

            Assert.False(response.Success);
            Assert.Contains("the licence was refused", response.ErrorDetails);
            // Checks both the platform entities and the plug-in's own sign list, because neither
            // may gain the refused sign.
            Assert.DoesNotContain(m_platform.Engine.GetEntities(EntityType.CustomEntity), e => e.Name == "Unlicensed");
            var signs = Send<GetSignsRequest, GetSignsResponse>(GetSignsRequest.Create(new GetSignsRequestData())).Data.Signs;
            Assert.DoesNotContain(signs, s => s.Name == "Unlicensed");
        }

        [Fact]
        public void Tag_and_phrase_requests_go_as_far_as_the_database_allows()
        {
            // Tags live in the database alone: reading them fails in the handler, saving is refused.
            Assert.Throws<ArgumentNullException>(() => Send<GetTagsRequest, GetTagsResponse>(GetTagsRequest.Create(new GetTagsRequestData())));
            var update = Send<UpdateTagsRequest, UpdateTagsResponse>(UpdateTagsRequest.Create(new UpdateTagsRequestData
            {
                Tags = new[] { new DMSTag { Id = 1, Name = "fog", DisplayName = "Fog" } }.ToList()
            }));
            Assert.False(update.Success);
            Assert.Equal("Could not update list of tags", update.ErrorDetails);

            // Phrases are kept in memory too: the blacklisted phrase the database refused is listed.
            var phrases = Send<GetDmsPhrasesRequest, GetDmsPhrasesResponse>(GetDmsPhrasesRequest.Create(new GetDmsPhrasesRequestData { Type = DmsPhraseType.BLACK_LIST }));
            Assert.True(phrases.Success, phrases.ErrorDetails);
            // The phrase comes back as its regex source, the same text the fixture blacklisted.
            Assert.Equal(new[] { PlatformFixture.BlacklistedPhrase }, phrases.Data.Phrases.Select(p => p.Expression.ToString()));
        }

        [Fact]
        public void A_message_checked_before_the_phrases_are_loaded_is_not_blacklisted()
        {
            // A new PhraseManager over the IoC database manager; the using block disposes it.
            using (var phrases = new PhraseManager(IoC.GetInstance<IDbManager>()))
            {
                Assert.False(phrases.CheckBlackList(new DMSMessage("ROAD[nl]OPEN", false, Operator.Name)));
            }
        }

        [Fact]
        public void A_phrase_edit_that_fails_answers_false()
        {
            // Each manager here is separate from the plug-in's, so these checks do not touch the
            // fixture's blacklist.
            using (var phrases = new PhraseManager(IoC.GetInstance<IDbManager>()))
            {
                // A phrase with no expression cannot be saved.
                Assert.False(phrases.UpdatePhrases(new UpdateDmsPhrasesRequestData
                {
                    Type = DmsPhraseType.BLACK_LIST,
                    Phrases = new[] { new Phrase { Expression = null } }.ToList()
                }));
            }
        }

        [Fact]
        public void Saving_the_shared_library_that_the_database_refuses_answers_a_failure()
        {
            var library = new SharedLibraryMsgs();
            // A library holding one message is enough to trigger the save.
            library.AddOrUpdateMsg(new DMSLibraryMsg(Guid.NewGuid(), "Fog") { Msg = new DMSMessage("FOG", false, Operator.Name) });

            var response = Send<UpdateSharedLibraryRequest, UpdateSharedLibraryResponse>(UpdateSharedLibraryRequest.Create(new UpdateSharedLibraryRequestData { Library = library }));

            Assert.False(response.Success);
            Assert.Equal("Updating RoleLibrary Messages failed.", response.ErrorDetails);
        }

        [Fact]
        public void The_rest_inventory_lists_the_signs_open_to_external_control_as_json()
        {
            // The port only has to come back in the inventory entry; nothing in this test contacts
            // the sign.
            var sign = m_platform.CreateSign("Inventory Rd", DmsModel.Ntcip, 16991);
            // Creating a sign by request is refused for want of a licence, so the sign is put into
            // the entity manager directly.
            m_platform.AddToPlugin(sign);

            var inventory = JArray.Parse(Get($"http://127.0.0.1:{m_platform.Configuration.RestApiPort}/ExternalControl/Inventory"));

            // Single on the Id, because other tests in the collection add signs too.
            var entry = inventory.Single(e => (Guid)e["Id"] == sign.Id);
            Assert.Equal("Inventory Rd", (string)entry["Name"]);
            Assert.Equal(16991, (int)entry["Config"]["Port"]);
        }

        [Fact]
        public void The_push_data_source_serves_a_placeholder_and_a_post_changes_it_and_saves_the_configuration()
        {
            // The push source addresses the placeholder by its Guid in the placeholderId
            // parameter, on the first data source's port.
            var url = $"http://127.0.0.1:{m_platform.Configuration.SimpleTextDataSources[0].Port}/incident?placeholderId={m_platform.Placeholder.Guid}";
            Assert.Equal("NONE", (string)JObject.Parse(Get(url))["CurrentContent"]);

            using (var client = new HttpClient())
            {
                // The new content goes in the query string and the body is empty.
                var response = client.PostAsync(url + "&content=CRASH", new StringContent(string.Empty)).Result;
                response.EnsureSuccessStatusCode();
                Assert.Equal("CRASH", (string)JObject.Parse(response.Content.ReadAsStringAsync().Result)["CurrentContent"]);
            }

            // Reading the role's stored configuration shows that the post was persisted, not only
            // served.
            var saved = SerializationHelper.Deserialize<PluginConfiguration>(m_platform.Role.SpecificConfiguration);
            Assert.Equal("CRASH", saved.GetSimpleTextPlaceholder(m_platform.Placeholder.Guid).CurrentContent);
        }

        [Fact]
        public void The_external_control_file_is_written_as_json_and_after_a_configuration_change_as_xml()
        {
            var sign = m_platform.CreateSign("Harbour Rd", DmsModel.Ntcip, 16992);
            // Set before the sign is added, so that the next write of the file includes it.
            sign.Configuration.ControlMode = ControlMode.External;
            m_platform.AddToPlugin(sign);

            var json = Path.Combine(m_platform.ExternalControlFolder, "DMSControlOutput.json");
            // The file is rewritten every second, so a 10-second wait leaves room for several
            // writes. The fragment has no whitespace, so it relies on compact JSON.
            PlatformFixture.WaitUntil(() => FileHolds(json, $"\"Guid\":\"{sign.Id}\",\"Name\":\"Harbour Rd\""), TimeSpan.FromSeconds(10));

            // Saved as the config tool saves it: the plug-in reloads its configuration.
            var configuration = SerializationHelper.Deserialize<PluginConfiguration>(m_platform.Role.SpecificConfiguration);
            configuration.ExternalControlFileType = ExternalControlFileType.Xml;
            // The shared fixture keeps the XML file type for any later test.
            m_platform.Role.SpecificConfiguration = SerializationHelper.Serialize(configuration);

            var xml = Path.Combine(m_platform.ExternalControlFolder, "DMSControlOutput.xml");
            PlatformFixture.WaitUntil(() => FileHolds(xml, $"<Guid>{sign.Id}</Guid>"), TimeSpan.FromSeconds(10));
            // The XML root is DMSList.
            Assert.Matches(new Regex("<DMSList"), File.ReadAllText(xml));
        }

        [Fact]
        public void The_find_plugin_query_answers_the_plugin_id()
        {
            var answer = m_platform.Host.Query(new CustomQuery(Constants.FindPluginQueryGuid));

            Assert.True(answer.Success);
            // The answer holds one result whose first table has one row, and that row's PluginID
            // is the role's GUID.
            Assert.Equal(m_platform.Role.Guid, answer.Results.Single().Results.Tables[0].Rows.Cast<System.Data.DataRow>().Single()["PluginID"]);
        }

        [Fact]
        public void The_message_history_report_completes_with_a_failure_when_the_database_cannot_be_reached()
        {
            // A one-day range starting today, for an entity that does not exist; the database
            // failure comes first in any case.
            var query = new CustomQuery(Constants.DmsMessageHistoryReportType) { TimeRange = new DateTimeRange(DateTime.Today, TimeSpan.FromDays(1)), QueryEntities = { Guid.NewGuid() } };

            var answer = m_platform.Host.Query(query);

            Assert.Empty(answer.Results);
            Assert.False(answer.Success);
            Assert.Equal(ReportError.Failure, answer.Error);
            // The error details name the report method that failed.
            Assert.Contains("MessageHistoryReport.RunReportData", answer.ErrorDetails);
        }
    }
}
