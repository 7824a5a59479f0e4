/*
 * Drives signs through the server plug-in against sign servers on the loopback address, and checks
 * both what the sign itself shows and what the server records. Each test gets its own SignAgent,
 * and NtcipSign creates a sign pointed at the port the agent reports. OnSign reads the current
 * message over a separate client, so a check does not depend on the server's cached Status. Some
 * tests call sign methods directly, while others go through the engine's request manager under the
 * fixture's role. Dispose closes the agent after each test.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using DMSComms;
using DMSComms.NTCIP;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Communication;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.ITS.DMS.Server;
using Lantedor.ITS.DMS.Server.Util;
using Lantedor.Sdk.Entities;
using MichatSign;
using NtcipSign;
using Xunit;

namespace DMSServer.Tests
{
    /// <summary>
    /// Signs as the plug-in drives them, against the stand-in signs on 127.0.0.1.
    /// </summary>
    [Collection(PlatformCollection.Name)]
    public class SignTests : IDisposable
    {
        /// <summary>
        /// One operator identity is shared by every test, and its Name becomes the owner recorded
        /// on each message built by Message.
        /// </summary>
        private static readonly UserInfo Operator = new UserInfo { Guid = Guid.NewGuid(), Name = "operator" };
        private readonly PlatformFixture m_platform;
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets a fresh agent. The
        /// tests read the agent's port from Port rather than fixing one.
        /// </summary>
        private readonly SignAgent m_agent = new SignAgent(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sign.txt"), 0);

        public SignTests(PlatformFixture platform)
        {
            m_platform = platform;
        }

        public void Dispose()
        {
            m_agent.Dispose();
        }

        private DMS NtcipSign(string location = "Main St")
        {
            // The location defaults to Main St unless a test needs several signs it can tell
            // apart.
            return m_platform.CreateSign(location, DmsModel.Ntcip, m_agent.Port);
        }

        /// <summary>
        /// What the stand-in sign shows, read by another client.
        /// </summary>
        private DMSMessage OnSign()
        {
            // A new client with a 2000 ms timeout reads the sign directly. The timeout limits how
            // long a check waits on a sign that does not answer.
            return new NtcipDmsComms("127.0.0.1", m_agent.Port, "public") { CommTimeoutMillis = 2000 }.GetCurrentMessage();
        }

        private TResponse Send<TRequest, TResponse>(TRequest request)
        {
            // Each request carries the fixture role's Guid together with the request object.
            return m_platform.Engine.RequestManager.SendRequest<TRequest, TResponse>(m_platform.Role.Guid, request);
        }

        private static DMSLibraryMsg Message(string multi)
        {
            // Wraps MULTI text in a library message named Custom with a fresh id, so each call
            // gives a distinct message.
            return new DMSLibraryMsg(Guid.NewGuid(), "Custom") { Msg = new DMSMessage(multi, false, Operator.Name) };
        }

        [Fact]
        public void A_message_set_on_an_online_sign_is_current_on_the_sign_and_in_its_status()
        {
            var sign = NtcipSign();
            sign.PutOnline();

            sign.SetMessage(Message("SLOW[nl]TRAFFIC"), Operator);

            Assert.Equal("SLOW[nl]TRAFFIC", OnSign().Multi);
            Assert.Equal("SLOW[nl]TRAFFIC", sign.Status.Msg.Multi);
            Assert.Equal(DMSCommStatus.OK, sign.Status.CommStatus);
            // The platform entity's State text must also contain the MULTI string, so the new
            // status reaches the platform side as well as the sign.
            var entity = (CustomEntity)m_platform.Engine.GetEntity(sign.Id);
            Assert.Contains("SLOW[nl]TRAFFIC", entity.State);
        }

        [Fact]
        public void A_set_message_request_without_a_message_activates_the_test_message_and_answers_the_sign_status()
        {
            var sign = NtcipSign();
            // The request below carries no message, so the configured test message is what should
            // reach the sign.
            sign.Configuration.TestMessageMULTI = "TEST[nl]MESSAGE";
            sign.PutOnline();
            // The request addresses the sign by Id, so the sign is registered with the plug-in
            // first.
            m_platform.AddToPlugin(sign);

            var response = Send<SetMessageRequest, SetMessageResponse>(SetMessageRequest.Create(new SetMessageRequestData { SignId = sign.Id, User = Operator }));

            Assert.True(response.Success, response.ErrorDetails);
            Assert.Equal("TEST[nl]MESSAGE", response.Data.Status.Msg.Multi);
            Assert.Equal("TEST[nl]MESSAGE", OnSign().Multi);
        }

        [Fact]
        public void A_font_of_the_sign_loads_through_the_plugin_is_listed_and_saves_to_a_file()
        {
            var sign = NtcipSign();
            m_platform.AddToPlugin(sign);
            var file = Path.GetTempFileName();

            // The four requests run one after another against the same sign. The final save writes
            // font index 1 to the temp file, which is then read back with Font.ReadFromFile.
            Assert.True(Send<InitLoadFontsFromSignRequest, InitLoadFontsFromSignResponse>(InitLoadFontsFromSignRequest.Create(new InitLoadFontsFromSignRequestData { SignId = sign.Id, User = Operator })).Success);
            var load = Send<LoadFontFromSignRequest, LoadFontFromSignResponse>(LoadFontFromSignRequest.Create(new LoadFontFromSignRequestData { SignId = sign.Id, User = Operator, FontIndex = 1 }));
            var fonts = Send<GetFontListForSignRequest, GetFontListForSignResponse>(GetFontListForSignRequest.Create(new GetFontListForSignRequestData { SignId = sign.Id })).Data.Fonts;
            var save = Send<SaveFontFromSignRequest, SaveFontFromSignResponse>(SaveFontFromSignRequest.Create(new SaveFontFromSignRequestData { SignId = sign.Id, FontIndex = 1, FilePath = file }));

            Assert.True(load.Success, load.ErrorDetails);
            // Single fails unless exactly one listed font is named Standin 7.
            Assert.Equal(FontStatus.readyForUse, fonts.Single(f => f.FontName == "Standin 7").FontStatus);
            Assert.True(save.Success, save.ErrorDetails);
            Assert.Equal(FontStatus.readyForUse, Font.ReadFromFile(file).Info.FontStatus);
            File.Delete(file);
        }

        [Fact]
        public void A_message_set_on_a_michat_sign_is_shown_by_the_sign()
        {
            using (var michat = new MichatSignServer(0, 1))
            {
                string shown = null;
                // Keeps the last line the server reports as shown. The MULTI line break [nl] is
                // expected to show as a space, as the check for DEPOT OPEN requires.
                michat.Shown += (s, line) => shown = line;
                // The server is started before the sign is created and put online.
                michat.Start();
                var sign = m_platform.CreateSign("Depot", DmsModel.Michat, michat.Port);
                sign.PutOnline();

                sign.SetMessage(Message("DEPOT[nl]OPEN"), Operator);

                Assert.Contains("DEPOT OPEN", shown);
                Assert.Equal("DEPOT[nl]OPEN", sign.Status.Msg.Multi);
            }
        }

        [Fact]
        public void Blanking_deselects_the_messages_and_blanks_the_sign()
        {
            var sign = NtcipSign();
            sign.PutOnline();
            sign.SetMessage(Message("FOG"), Operator);

            // Blanking must clear three things: the sign reads blank, the status message is blank,
            // and the custom message is no longer selected.
            sign.BlankSign(Operator);

            Assert.True(OnSign().IsBlank());
            Assert.True(sign.Status.Msg.IsBlank());
            Assert.False(sign.Status.CustomMsg.Selected);
        }

        [Fact]
        public void An_offline_sign_is_not_written_and_gets_its_message_when_back_online()
        {
            var sign = NtcipSign();
            sign.PutOnline();
            sign.TakeOffline(Operator);
            Assert.Equal(DMSMode.Offline, sign.Status.Mode);

            // While the sign is offline, the message is not written: the sign stays blank and
            // NeedsPoll reports false.
            sign.SetMessage(Message("DETOUR"), Operator);
            Assert.True(OnSign().IsBlank());
            Assert.False(sign.NeedsPoll());

            // Going back online writes the held message, so the sign shows DETOUR without another
            // SetMessage call.
            sign.PutOnline();
            Assert.Equal(DMSMode.Online, sign.Status.Mode);
            Assert.Equal("DETOUR", OnSign().Multi);
        }

        [Fact]
        public void A_sign_that_does_not_answer_is_not_put_online()
        {
            var port = m_agent.Port;
            // Disposing the agent first leaves nothing answering on that port when PutOnline runs.
            m_agent.Dispose();
            var sign = m_platform.CreateSign("Gone", DmsModel.Ntcip, port);

            // Any exception type is accepted. What matters is that the mode did not become Online.
            Assert.ThrowsAny<Exception>(() => sign.PutOnline());
            Assert.NotEqual(DMSMode.Online, sign.Status.Mode);
        }

        [Fact]
        public void A_poll_takes_the_status_from_the_sign_and_raises_its_hardware_alarm()
        {
            var sign = NtcipSign();
            // Writes a message straight to the sign through a separate client. The server has not
            // put this sign online, so its mode is still Passive.
            new NtcipDmsComms("127.0.0.1", m_agent.Port, "public").SetMessage(new DMSMessage("LOCAL[nl]TEXT", false, "panel"));
            Assert.Equal(DMSMode.Passive, sign.Status.Mode);

            // The poll copies the message, the hardware flags and the comm status from the sign
            // into Status.
            sign.PollNow(null);

            Assert.Equal("LOCAL[nl]TEXT", sign.Status.Msg.Multi);
            Assert.True(sign.Status.HwStatus.PixelError);
            Assert.True(sign.Status.HwStatus.DoorOpenWarning);
            Assert.Equal(DMSCommStatus.OK, sign.Status.CommStatus);
            // Finds the single active alarm row whose column 2 is this sign's id and whose column
            // 1 is the configured hardware status alarm guid. Its text at index 16 lists both
            // faults, separated by a comma.
            var alarm = m_platform.Engine.AlarmManager.GetActiveAlarms().Rows.Cast<DataRow>()
                .Single(r => (Guid)r[2] == sign.Id && (Guid)r[1] == m_platform.Configuration.DmsHsStatusAlarmGuid);
            Assert.Equal("pixel error, door open warning", alarm[16]);
        }

        [Fact]
        public void A_poll_of_an_online_sign_showing_another_message_sets_its_message_again()
        {
            var sign = NtcipSign();
            sign.PutOnline();
            sign.SetMessage(Message("ICE"), Operator);
            // Overwrites the sign's message behind the server's back. The poll must notice that
            // the sign differs from the selected ICE message and write ICE back.
            new NtcipDmsComms("127.0.0.1", m_agent.Port, "public").SetMessage(new DMSMessage("HACKED", false, "panel"));

            sign.PollNow(null);

            Assert.Equal("ICE", OnSign().Multi);
            Assert.Equal("ICE", sign.Status.Msg.Multi);
        }

        [Fact]
        public void A_blacklisted_message_is_refused_and_raises_the_blacklist_alarm()
        {
            var sign = NtcipSign();
            sign.PutOnline();

            // The server refuses this text as blacklisted by throwing WarningException, and
            // nothing is written, so the sign stays blank.
            Assert.Throws<WarningException>(() => sign.SetMessage(Message("ROAD[nl]closed"), Operator));

            Assert.True(OnSign().IsBlank());
            // Single over this sign's rows means the blacklist alarm must be the only active alarm
            // for the sign.
            var alarm = m_platform.Engine.AlarmManager.GetActiveAlarms().Rows.Cast<DataRow>()
                .Single(r => (Guid)r[2] == sign.Id);
            Assert.Equal(m_platform.Configuration.DmsBlackListedAlarmGuid, alarm[1]);
            Assert.Equal("ROAD[nl]closed is blacklisted.", alarm[16]);
        }

        [Fact]
        public void A_scheduled_library_message_shows_in_its_time_window_only()
        {
            var sign = NtcipSign("School");
            var libraryMsg = new DMSLibraryMsg(Guid.NewGuid(), "School zone") { Msg = new DMSMessage("SCHOOL[nl]ZONE", false, "schedule") };
            sign.UpdateLibrary(new[] { libraryMsg }, true);
            var schedule = new Schedule("School hours");
            var now = DateTime.Now.TimeOfDay;
            // The window runs from one hour before to one hour after the current time of day. For
            // example, at 10:00 it covers 09:00 to 11:00, so the schedule is active now.
            schedule.DailyWindows.Add(Tuple.Create(now - TimeSpan.FromHours(1), now + TimeSpan.FromHours(1)));
            m_platform.Engine.AddEntity(schedule);
            sign.Configuration.ScheduledMessages.Add(new DMSScheduledMsg { ScheduleID = schedule.Guid, LibraryMsgID = libraryMsg.Id });
            sign.PutOnline();
            m_platform.AddToPlugin(sign);

            // The plug-in applies the schedule on its own timing, so the test keeps reading the
            // sign for up to 15 seconds instead of checking once.
            PlatformFixture.WaitUntil(() => OnSign().Multi == "SCHOOL[nl]ZONE", TimeSpan.FromSeconds(15));
            Assert.True(sign.Library.IsMessageSelected(libraryMsg.Id));

            // Replaces the window on the same schedule object with one that starts an hour from
            // now (11:00 to 12:00 at 10:00). The plug-in must then blank the sign and deselect the
            // message.
            schedule.DailyWindows[0] = Tuple.Create(now + TimeSpan.FromHours(1), now + TimeSpan.FromHours(2));
            PlatformFixture.WaitUntil(() => OnSign().IsBlank(), TimeSpan.FromSeconds(15));
            Assert.False(sign.Library.IsMessageSelected(libraryMsg.Id));
        }

        [Fact]
        public void The_polling_queue_runs_queued_polls_in_order_and_refuses_a_sign_already_queued()
        {
            var signs = new[] { NtcipSign("A"), NtcipSign("B"), NtcipSign("C") };
            // With MaxInProgress set to 1, only one poll runs at a time, so finishing order
            // follows queue order.
            using (var queue = new ActionQueue(TimeSpan.FromMilliseconds(50)) { MaxInProgress = 1 })
            {
                // The signs are queued as C, A, B, which differs from the order they were created.
                // Enqueue returns true for each sign not yet queued.
                foreach (var sign in new[] { signs[2], signs[0], signs[1] })
                {
                    Assert.True(queue.Enqueue(new DmsPollAction(sign, null)));
                }

                // A second poll for sign A while its first poll is still queued is refused with
                // false.
                Assert.False(queue.Enqueue(new DmsPollAction(signs[0], null)));
                PlatformFixture.WaitUntil(() => signs.All(s => s.Status.CommStatus == DMSCommStatus.OK) && queue.Size == 0, TimeSpan.FromSeconds(10));
            }

            // Strictly increasing LastCommTime across C, A and B shows that the polls ran in the
            // order they were queued.
            Assert.True(signs[2].Status.LastCommTime < signs[0].Status.LastCommTime);
            Assert.True(signs[0].Status.LastCommTime < signs[1].Status.LastCommTime);
        }
    }
}
