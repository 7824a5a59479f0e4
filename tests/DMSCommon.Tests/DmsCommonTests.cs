/*
 * Checks the DMS common helpers and managers against an in-memory engine. One test renders a
 * two-page message to images and reads it back through its image strings. Another registers custom
 * events twice and raises a status change, checking both the event payload and the entity's state.
 * Further tests add, edit and remove a simple text; create the default configuration's alarms; and
 * page a message-history report filter. The sample font is shared by all tests, but xUnit builds a
 * new class instance, and so a fresh engine, for each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DMSComms;
using DMSComms.Contracts;
using ITSCommon.Serialization;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.CustomEvents;
using Lantedor.ITS.DMS.Common.CustomEvents.Payloads;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.ITS.DMS.Common.Helpers;
using Lantedor.ITS.DMS.Common.Managers;
using Lantedor.ITS.DMS.Common.Reports;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Events;
using Xunit;
using ItsCustomEvents = Lantedor.ITS.Common.ITSCommon.CustomEvents;

namespace DMSCommon.Tests
{
    public class DmsCommonTests
    {
        /// <summary>
        /// Loaded once from the fonts folder beside the test binaries; if reading it throws, the
        /// type initializer fails and every test in the class fails with it.
        /// </summary>
        private static readonly Font SampleFont = Font.ReadFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fonts", "Sample5x7.xml"));

        private readonly Engine m_engine = new Engine();

        /// <summary>
        /// Builds a 60 by 16 pixel sign with the sample font and the given MULTI text as its
        /// current status message; tests use it both as a rendering target and as the status
        /// carried by an event.
        /// </summary>
        private static DMSInfo CreateSign(Guid id, string multi)
        {
            return new DMSInfo(id, "DMS-1")
            {
                Config = new DMSConfiguration { WidthPixels = 60, HeightPixels = 16 },
                Status = new DMSStatus { Msg = new DMSMessage { Multi = multi } },
                Font = SampleFont
            };
        }

        [Fact]
        public void PageImagesOfATwoPageMessageAreReadBackFromTheirStrings()
        {
            // The sign's own message stays empty because the message to render is passed
            // separately below; only the sign's size and font take part.
            var sign = CreateSign(Guid.NewGuid(), "");
            // The sample font serves both as the default font and as the only font on offer.
            var fonts = new DefaultFontProvider(SampleFont, new[] { SampleFont });
            // A page-time tag followed by two pages split by [np], so both paths must yield
            // exactly two pages.
            var msg = new DMSMessage { Multi = "[pt30o5]HELLO[np]WORLD" };

            var pages = ImageHelper.CreatePageImagesFromMessage(msg, sign, fonts).ToList();
            // Round trip: the message is turned into image strings, and those strings are turned
            // back into images to compare with the direct rendering.
            var readBack = ImageHelper.CreatePageImagesFromStrings(ImageHelper.CreateImageStringsFromMessage(msg, sign, fonts), sign);

            Assert.Equal(2, readBack.Count);
            for (var page = 0; page < 2; page++)
            {
                var expected = pages[page].Image;
                var actual = readBack[page].Image;
                Assert.Equal(expected.Size, actual.Size);
                // Each pixel is compared by its ARGB value, so any one differing pixel fails the
                // test.
                for (var x = 0; x < expected.Width; x++)
                    for (var y = 0; y < expected.Height; y++)
                        Assert.Equal(expected.GetPixel(x, y).ToArgb(), actual.GetPixel(x, y).ToArgb());
            }
            // The two pages' strings must differ, which shows that each page is encoded from its
            // own image.
            Assert.NotEqual(ImageHelper.CreateImageStringsFromPages(pages.Take(1)), ImageHelper.CreateImageStringsFromPages(pages.Skip(1)));
        }

        [Fact]
        public void CustomEventsAreRegisteredOnceAndTheStatusChangeIsRaisedWithItsPayload()
        {
            // The sign whose status is raised below; its State is read back at the end of the
            // test.
            var entity = new CustomEntity("DMS-1", Constants.DmsEntityTypeIdentifier);
            m_engine.AddEntity(entity);
            var events = new CustomEventsManager(m_engine);
            events.SubscribeEvents();
            // Subscribing a second time must neither fail nor register duplicates; the lookups by
            // name below each find one event.
            events.SubscribeEvents();
            var service = ((SystemConfiguration)m_engine.GetEntity(SystemConfiguration.SystemConfigurationGuid)).CustomEventService;
            // The status-changed event is registered under the name "Operation mode changed".
            Assert.Equal((int)ItsCustomEvents.DMSStatusChanged, service.GetCustomEvent("Operation mode changed").Id);
            Assert.Equal((int)ItsCustomEvents.DMSSimpleText, service.GetCustomEvent("DMS simple text changed").Id);
            Assert.NotNull(service.GetCustomEvent(Constants.DmsPixelTestsCompletedEventName));

            var received = new List<CustomEventReceivedEventArgs>();
            // Every event received during this test is expected to be a custom event; any other
            // type would make the cast throw inside the handler.
            m_engine.EventReceived += (sender, args) => received.Add((CustomEventReceivedEventArgs)args);
            CustomEventInstance raised = null;
            events.RaisedCustomEvent += (sender, instance) => raised = instance;
            // The true argument is the message-changed flag, which is why HasMsgChanged is
            // expected to be true in the payload.
            events.RaiseStatusChangedEvent(true, entity.Guid, CreateSign(entity.Guid, "[jl3]FOG"), new UserInfo { Name = "operator" });

            var args = Assert.Single(received);
            Assert.Equal((int)ItsCustomEvents.DMSStatusChanged, args.CustomEventId);
            var payload = SerializationHelper.Deserialize<DmsStatusChangedEventPayload>(args.Message);
            Assert.Equal(entity.Guid, payload.EntityGuid);
            Assert.True(payload.HasMsgChanged);
            Assert.Equal("[jl3]FOG", payload.Status.Msg.Multi);
            Assert.Equal("operator", payload.InitiatedBy.Name);
            Assert.Equal(CustomEventConstants.DMSStatusChangedGroupId, raised.GroupId);
            // Raising the event also stores the serialized status as the entity's State.
            Assert.Equal("[jl3]FOG", SerializationHelper.Deserialize<DMSStatus>(entity.State).Msg.Multi);
        }

        [Fact]
        public void SimpleTextIsAddedEditedAndRemoved()
        {
            var config = new PluginConfiguration();
            var simpleTexts = new SimpleTextManager();
            var text = new SimpleText { Name = "Incident" };

            config.AddSimpleText(text);
            // One call sets both the content ("FOG") and the placeholder name ("Weather").
            config.EditSimpleText(text.Guid, "FOG", "Weather");
            // The manager only picks up values when it is handed the configuration, so the edit
            // must come first.
            simpleTexts.UpdateConfiguration(config);
            Assert.Equal("FOG", simpleTexts.CurrentSimpleTextValues[text.Guid].CurrentContent);
            Assert.Equal("Weather", config.GetSimpleTextPlaceholder(text.Guid).Name);

            Assert.True(config.RemoveSimpleText(text.Guid));
            // A second update is needed for the manager to drop the value of the removed text.
            simpleTexts.UpdateConfiguration(config);
            Assert.Empty(config.GetSimpleTextPlaceholders());
            Assert.Empty(simpleTexts.CurrentSimpleTextValues);
        }

        [Fact]
        public void DefaultConfigurationCreatesItsAlarmsForTheAdministrators()
        {
            // Creates the alarm entities in the engine and keeps their guids in the configuration.
            var config = PluginConfiguration.GetDefaultConfiguration(m_engine);

            var alarm = (Alarm)m_engine.GetEntity(config.DmsHsStatusAlarmGuid);
            Assert.Equal("Hardware status alarm", alarm.Name);
            // Recipients maps each recipient to a delay; Administrators receive the alarm with no
            // delay.
            Assert.Equal(TimeSpan.Zero, alarm.Recipients[SdkGuids.Administrators]);
            Assert.Equal("Black-listed alarm", m_engine.GetEntity(config.DmsBlackListedAlarmGuid).Name);
        }

        [Fact]
        public void ReportFilterPagesUntilAShortPage()
        {
            var filter = new MsgHistReportFilter(SerializationHelper.Serialize(new DmsMessageHistoryFilterData { Search = "FOG" }));

            // 500 rows is a full page at the default page size, so paging goes on; 320 is a short
            // page and ends it. Two updates give page 2 and a total of 500 + 320 = 820.
            filter.Update(500);
            Assert.True(filter.Continue);
            filter.Update(320);

            Assert.False(filter.Continue);
            Assert.Equal(2, filter.Page);
            Assert.Equal(820, filter.TotalCount);
            Assert.True(filter.UseMsgSearch);
            Assert.Equal("FOG", filter.MsgSearch);
        }
    }
}
