using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using DMSComms;
using DmsServerHost;
using ITSCommon.Serialization;
using Lantedor.ITS.DMS.Client.Helpers;
using Lantedor.ITS.DMS.Client.Services;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Communication;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.ITS.DMS.Server;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Xunit;

namespace DMSClient.Tests
{
    /// <summary>
    /// The client's control service sending its requests through the stand-in engine's request
    /// manager to handlers that DMS plug-in roles registered, as a plug-in registers them.
    /// </summary>
    public class DmsControlServiceTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own engine and none
        /// sees another's entities or handlers.
        /// </summary>
        private readonly Engine m_engine = new Engine();

        private DMSControlService CreateService()
        {
            // Both the service and its sender use the same engine, so requests reach the handlers
            // registered on m_engine.
            return new DMSControlService(m_engine, new RequestSender(m_engine));
        }

        private Role AddPluginRole(string name)
        {
            // The DMS plug-in identifier is what makes the service ask this role; the GetTags test
            // shows a role with another identifier is left out.
            var role = new Role(name, RoleType.Plugin, Constants.PluginIdentifier);
            m_engine.AddEntity(role);
            return role;
        }

        /// <summary>
        /// A sign entity as the server plug-in keeps it: its configuration names its plug-in.
        /// </summary>
        private CustomEntity AddSign(Role role)
        {
            // The serialized configuration's PluginGuid is how a sign is tied to the role that
            // answers its requests.
            var sign = new CustomEntity("DMS-1", Constants.DmsEntityTypeIdentifier)
            {
                Xml = SerializationHelper.Serialize(new DMSConfiguration { PluginGuid = role.Guid })
            };
            m_engine.AddEntity(sign);
            return sign;
        }

        private void AnswerTags(Role role, params DMSTag[] tags)
        {
            // The handler ignores the request and answers every call with the same tags, keyed by
            // this role's guid alone.
            m_engine.RequestManager.AddRequestHandler<GetTagsRequest, GetTagsResponse>(role.Guid,
                request => GetTagsResponse.CreateSuccess(new GetTagsResponseData { Tags = tags.ToList() }));
        }

        [Fact]
        public void A_request_the_plugin_does_not_answer_in_time_fails_with_request_timed_out()
        {
            var role = AddPluginRole("DMS");
            var sign = AddSign(role);
            using (var release = new ManualResetEventSlim())
            {
                // The handler blocks for up to 10 s while the service is given a timeout of 300,
                // so the service gives up long before the handler answers.
                m_engine.RequestManager.AddRequestHandler<GetFontListForSignRequest, GetFontListForSignResponse>(role.Guid, request =>
                {
                    release.Wait(TimeSpan.FromSeconds(10));
                    return GetFontListForSignResponse.CreateSuccess(new GetFontListForSignResponseData { Fonts = new List<FontEntry>() });
                });

                var fonts = CreateService().GetAllFontsForSign(sign.Guid, true, out var error, 300);
                // Setting the event lets the blocked handler return before the using block
                // disposes the event it waits on.
                release.Set();

                // On timeout the service returns an empty list rather than null, with a fixed
                // error text.
                Assert.Empty(fonts);
                Assert.Equal("Request timed out", error);
            }
        }

        [Fact]
        public void A_handler_failure_reaches_the_caller_as_its_error_text()
        {
            var role = AddPluginRole("DMS");
            var sign = AddSign(role);
            // The handler throws instead of answering, so the failure must come back as text
            // rather than as an exception.
            m_engine.RequestManager.AddRequestHandler<GetFontListForSignRequest, GetFontListForSignResponse>(role.Guid,
                request => throw new InvalidOperationException("Sign does not answer"));

            CreateService().GetAllFontsForSign(sign.Guid, true, out var error, 5000);

            // Contains, not Equal, since the service may wrap the handler's message in more text.
            Assert.Contains("Sign does not answer", error);
        }

        [Fact]
        public void GetTags_merges_the_tags_of_every_dms_plugin_and_numbers_display_names_that_clash()
        {
            AnswerTags(AddPluginRole("DMS north"),
                new DMSTag { Id = 1, Name = "speed", DisplayName = "Speed" },
                new DMSTag { Id = 2, Name = "fog", DisplayName = "Fog" });
            AnswerTags(AddPluginRole("DMS south"),
                new DMSTag { Id = 1, Name = "speed", DisplayName = "Speed" },
                new DMSTag { Id = 3, Name = "fog", DisplayName = "Mist" },
                new DMSTag { Id = 4, Name = "ice", DisplayName = "Fog" });
            // A role of another plug-in is not asked.
            var other = new Role("Travel times", RoleType.Plugin, Constants.TravelTimePluginIdentifier);
            m_engine.AddEntity(other);
            AnswerTags(other, new DMSTag { Id = 9, Name = "route", DisplayName = "Route" });

            // Ordering by Id makes the check independent of the order the two roles answer in. Id
            // 1 comes from both roles and is kept once, while ids 2 and 3 share the name "fog" and
            // are both kept, so duplicates go by id, not by name. Id 9 must be missing, as its
            // role is not a DMS plug-in.
            var tags = CreateService().GetTags().OrderBy(t => t.Id);

            // The same tag from both plug-ins is listed once; of the two "Fog" display names, the
            // first listed gets a number.
            Assert.Equal(new[] { "1 speed/Speed", "2 fog/Fog (1)", "3 fog/Mist", "4 ice/Fog" },
                tags.Select(t => t.Id + " " + t.Name + "/" + t.DisplayName));
        }

        [Fact]
        public void A_sign_without_a_plugin_role_gets_no_request()
        {
            // A fresh guid names no entity, so no role can be found and no handler is ever called.
            var result = CreateService().AddMessageToSignLibrary(Guid.NewGuid(), new DMSLibraryMsg(), new UserInfo());

            Assert.False(result.Success);
            Assert.Equal("Cannot find plugin role for DMS", result.ErrorMessage);
        }

        [Fact]
        public void The_fonts_offered_for_a_sign_wait_its_font_query_timeout_in_seconds()
        {
            var role = AddPluginRole("DMS");
            var sign = AddSign(role);
            // The 200 ms delay lies well within the 5 s query timeout set below, so the fonts must
            // arrive.
            m_engine.RequestManager.AddRequestHandler<GetFontListForSignRequest, GetFontListForSignResponse>(role.Guid, request =>
            {
                Thread.Sleep(200);
                return GetFontListForSignResponse.CreateSuccess(new GetFontListForSignResponseData
                {
                    Fonts = new List<FontEntry> { new FontEntry { FontIndex = 1, FontName = "Small" } }
                });
            });
            // The DMSInfo carries its own configuration, so FontHelper takes the timeout from
            // FontQueryTimeoutSeconds rather than from the sign entity.
            var dms = new DMSInfo(sign.Guid, "DMS-1") { Config = new DMSConfiguration { PluginGuid = role.Guid, FontQueryTimeoutSeconds = 5 } };

            var fonts = FontHelper.GetAvailableFonts(dms, CreateService());

            Assert.Equal(new[] { "Small" }, fonts.Select(f => f.FontName));
        }
    }

    /// <summary>
    /// The server plug-in started in the stand-in platform as the host example starts it (its
    /// REST API off; no database is handed on, none runs here). The plug-in's container is
    /// process-wide, so the process has this one plug-in.
    /// </summary>
    public sealed class ServerPlatform : IDisposable
    {
        public ServerPlatform()
        {
            // The configuration is handed over as serialized XML with the REST API switched off.
            Host.Start(SerializationHelper.Serialize(new PluginConfiguration { RestApiEnabled = false }), null);
        }

        /// <summary>
        /// The initializer runs before the constructor body, so Host already exists when Start is
        /// called on it.
        /// </summary>
        public PlatformHost Host { get; } = new PlatformHost(typeof(DMSPlugin).Assembly);

        public void Dispose()
        {
            Host.Dispose();
        }
    }

    /// <summary>
    /// The client's control service asking the server plug-in through the engine both share.
    /// </summary>
    public class DmsControlServiceServerTests : IClassFixture<ServerPlatform>
    {
        private readonly PlatformHost m_host;

        /// <summary>
        /// Through IClassFixture, xUnit creates one ServerPlatform for the class, so the plug-in
        /// starts once for all its tests.
        /// </summary>
        public DmsControlServiceServerTests(ServerPlatform platform)
        {
            m_host = platform.Host;
        }

        [Fact]
        public void The_server_plugin_answers_its_version_and_refuses_to_create_a_sign_without_a_licence()
        {
            // The host's engine is the one the started plug-in listens on, so these requests reach
            // the real server handlers.
            var service = new DMSControlService(m_host.Engine, new RequestSender(m_host.Engine));

            // The version the plug-in reports must be the file version of the assembly it was
            // loaded from.
            Assert.Equal(FileVersionInfo.GetVersionInfo(typeof(DMSPlugin).Assembly.Location).FileVersion, service.GetPluginVersion(m_host.Role.Guid));
            // CreateDms reports failure by returning Guid.Empty and filling the out error.
            var sign = service.CreateDms(m_host.Role.Guid, "DMS-1", new UserInfo { Guid = Guid.NewGuid(), Name = "operator" }, Guid.Empty, DmsModel.Ntcip, out var error);
            Assert.Equal(Guid.Empty, sign);
            Assert.Equal("Error adding DMS entity: Unable to acquire 1 licence(s) for DMS: the licence was refused.", error);
        }
    }
}
