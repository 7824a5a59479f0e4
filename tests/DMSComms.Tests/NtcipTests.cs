/*
 * These tests drive NtcipDmsComms over SNMP against a SignAgent from the NtcipSign project,
 * listening on loopback. xUnit creates a new class instance for each test, so every test gets its
 * own agent loaded from sign.txt and disposed afterwards. The helpers build clients for community
 * access (v1 or v2c) or for SNMPv3 as the sign.txt user, with short timeouts and a logger that
 * discards output. The tests write values and read them back, and check that sign errors, rejected
 * credentials and silence all surface as DMSCommsException with the SNMP cause in RootCause.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DMSComms.Graphics;
using DMSComms.NTCIP;
using Lextm.SharpSnmpLib;
using NtcipSign;
using Xunit;

namespace DMSComms.Tests
{
    /// <summary>
    /// NtcipDmsComms against the stand-in sign (stubs/NtcipSign) on 127.0.0.1, a fresh sign for each test.
    /// </summary>
    public class NtcipTests : IDisposable
    {
        /// <summary>
        /// The port is read back from the agent afterwards rather than fixed here.
        /// </summary>
        private readonly SignAgent _agent = new SignAgent(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sign.txt"), 0);

        public void Dispose()
        {
            // Runs after each test, so every agent and whatever a test stored on it lasts for that
            // one test only.
            _agent.Dispose();
        }

        private NtcipDmsComms Sign(int snmpVersion = 1, bool unicode = false)
        {
            // A 2-second timeout with 2 retries bounds how long a failing call can hold up a test.
            var sign = new NtcipDmsComms("127.0.0.1", _agent.Port, "public", snmpVersion, unicode) { CommTimeoutMillis = 2000, MaxRetries = 2 };
            sign.SetLogger(new QuietLogger());
            return sign;
        }

        /// <summary>
        /// SNMPv3 as the user of sign.txt: SHA authentication and AES privacy.
        /// </summary>
        private NtcipDmsComms SignV3(string authPassword = "dms-auth-pass", string privPassword = "dms-priv-pass")
        {
            // The arguments after the unicode flag are user, authentication password, privacy
            // password, authentication protocol and privacy protocol. They must agree with
            // sign.txt, and each password can be overridden to provoke a failure.
            var sign = new NtcipDmsComms("127.0.0.1", _agent.Port, "public", 3, false, "dmsuser", authPassword, privPassword, "SHA", "AES")
            {
                CommTimeoutMillis = 2000, MaxRetries = 2
            };
            sign.SetLogger(new QuietLogger());
            return sign;
        }

        [Fact]
        public void SetMessageIsReadBackAsCurrent()
        {
            var sign = Sign();
            // The second argument turns the beacons on. Priority and DurationMins are set here so
            // each can be checked on read-back.
            sign.SetMessage(new DMSMessage("[jl3]HELLO[nl]WORLD", true, "tests") { Priority = 200, DurationMins = 30 });

            var current = sign.GetCurrentMessage();
            Assert.Equal("[jl3]HELLO[nl]WORLD", current.Multi);
            Assert.Equal("tests", current.Owner);
            Assert.True(current.BeaconsActive);
            Assert.Equal(200, current.Priority);
            Assert.Equal(30, current.DurationMins);
            Assert.False(sign.IsBlank());
        }

        [Fact]
        public void UnicodeMessageIsActivatedAndReadBack()
        {
            // With the unicode flag set, GetCurrentMessage still returns plain MULTI rather than
            // the hex form.
            var sign = Sign(unicode: true);
            sign.SetMessage(new DMSMessage("[jl3]HELLO", false, "tests"));

            Assert.Equal("[jl3]HELLO", sign.GetCurrentMessage().Multi);
        }

        [Fact]
        public void V3MessageIsSetAndReadBackWithShaAndAes()
        {
            var sign = SignV3();
            sign.SetMessage(new DMSMessage("[jl3]HELLO[nl]V3", false, "tests") { Priority = 100 });

            var current = sign.GetCurrentMessage();
            Assert.Equal("[jl3]HELLO[nl]V3", current.Multi);
            Assert.Equal(100, current.Priority);
            // A community client on the same agent sees the message, so v3 and v1 access reach one
            // shared sign state.
            Assert.Equal("[jl3]HELLO[nl]V3", Sign().GetCurrentMessage().Multi);
        }

        [Fact]
        public void WrongV3PasswordIsACommsFailure()
        {
            // The sign reports the wrong authentication key as a wrong digest, the wrong privacy key as a decryption error.
            var ex = Assert.Throws<DMSCommsException>(() => SignV3(authPassword: "not-the-auth-pass").GetBrightnessStatus());
            // RootCause holds the SnmpException, and its message names the USM counter the sign
            // reported.
            Assert.Contains("usmStatsWrongDigests", Assert.IsAssignableFrom<SnmpException>(ex.RootCause).Message);
            ex = Assert.Throws<DMSCommsException>(() => SignV3(privPassword: "not-the-priv-pass").SetMessage(new DMSMessage("SLOW", false, "tests")));
            Assert.Contains("usmStatsDecryptionErrors", Assert.IsAssignableFrom<SnmpException>(ex.RootCause).Message);
            // A v1 read afterwards finds the sign blank, so neither refused request changed it.
            Assert.True(Sign().IsBlank());
        }

        [Fact]
        public void BlankClearsTheCurrentMessage()
        {
            var sign = Sign();
            sign.SetMessage(new DMSMessage("SLOW", false, "tests"));
            sign.Blank();
            Assert.True(sign.IsBlank());
        }

        [Fact]
        public void ResetWaitsForTheControllerAndLeavesItBlank()
        {
            var sign = Sign();
            sign.SetMessage(new DMSMessage("SLOW", false, "tests"));
            // Reset returns only once the controller answers again, so IsBlank can be checked
            // straight away.
            sign.Reset();
            Assert.True(sign.IsBlank());
        }

        [Fact]
        public void BrightnessIsSetAndReadBack()
        {
            var sign = Sign();
            // Photocell is the mode the sign starts with from sign.txt.
            Assert.Equal(BrightnessMode.photocell, sign.GetBrightnessStatus().Mode);

            sign.SetBrightness(BrightnessMode.manualDirect, 5);
            var status = sign.GetBrightnessStatus();
            Assert.Equal(BrightnessMode.manualDirect, status.Mode);
            Assert.Equal(5, status.Level);
            // The sign refuses a level of 17, and the refusal reaches the caller as
            // DMSCommsException.
            Assert.Throws<DMSCommsException>(() => sign.SetBrightness(BrightnessMode.manualDirect, 17));
        }

        [Fact]
        public void HardwareStatusAndDisplayInfoComeFromTheSign()
        {
            var sign = Sign();
            var status = sign.GetHWStatus();
            Assert.True(status.PixelError);
            Assert.True(status.DoorOpenWarning);
            // Only the pixel and door flags are set; all other hardware flags read false.
            Assert.False(status.PowerError || status.LampError || status.ControllerError || status.CentralCommError);

            var info = sign.GetDisplayInfo();
            Assert.Equal(SignType.FullMatrix, info.SignType);
            Assert.Equal(96, info.SignWidthPixels);
            Assert.Equal(32, info.SignHeightPixels);
            Assert.Equal(DmsGraphicType.color24bit, info.ColorScheme);
            Assert.Equal(DMSColorUtils.FromRGBColor(255, 255, 0), info.DefaultForegroundColor);
            Assert.True(info.HasBeacons);
        }

        [Fact]
        public void FontIsListedReadStoredAndDeleted()
        {
            var sign = Sign();
            Assert.Equal(new[] { "Standin 7" }, sign.GetFontList(false).Select(f => f.FontName));

            var font = sign.GetFont(1, false);
            Assert.Equal(7, font.Info.FontHeight);
            // Characters is zero-based while character codes start at 1, so code 65 ('A') sits at
            // index 64.
            Assert.Equal(5, font.Characters[65 - 1].Width);
            Assert.Equal("74 63 F8 C6 20", font.Characters[65 - 1].Bitmap);

            font.Info.FontName = "Copy";
            // Stores the renamed copy into font slot 2, which adds a second entry to the font
            // list.
            sign.StoreFont(2, font);
            Assert.Equal(new[] { "Standin 7", "Copy" }, sign.GetFontList(false).Select(f => f.FontName));
            // The copy carries the other glyphs as well, here code 66.
            Assert.Equal("F4 63 E8 C7 C0", sign.GetFont(2, false).Characters[66 - 1].Bitmap);

            sign.DeleteFont(2);
            Assert.Equal(new[] { "Standin 7" }, sign.GetFontList(false).Select(f => f.FontName));
        }

        [Fact]
        public void GraphicIsStoredReadBackAndDeleted()
        {
            var sign = Sign();
            Assert.Empty(sign.GetStoredGraphics());

            // 8 x 8 pixels of 3 bytes fill exactly three 64-byte blocks.
            var red = DMSColorUtils.FromRGBColor(255, 0, 0);
            var blue = DMSColorUtils.FromRGBColor(0, 0, 255);
            var graphic = new DMSGraphics
            {
                Index = 1, Number = 5, Name = "arrow", Height = 8, Width = 8, Type = DmsGraphicType.color24bit,
                TransparentEnabled = true, TransparentColor = DMSColorUtils.FromRGBColor(0x10, 0x20, 0x30),
                Pixmap = Enumerable.Range(0, 8).Select(y => Enumerable.Range(0, 8).Select(x => x == y ? red : blue).ToArray()).ToArray()
            };
            // Index 1 is the table row and Number 5 is the graphic number. Reads take the number
            // (5), while DeleteGraphic takes the index (1).
            sign.StoreGraphic(graphic);

            var stored = sign.GetStoredGraphic(5);
            Assert.Equal("arrow", stored.Name);
            Assert.Equal(graphic.TransparentColor, stored.TransparentColor);
            // The read-back pixmap must match the stored one cell for cell.
            Assert.Equal(graphic.Pixmap, stored.Pixmap);
            Assert.Single(sign.GetStoredGraphics());

            sign.DeleteGraphic(1);
            Assert.Empty(sign.GetStoredGraphics());
        }

        [Fact]
        public void PixelTestReportsTheSignsFailures()
        {
            var sign = Sign();
            // Returns a Guid token that identifies the test for the polling below.
            var test = sign.PerformPixelTest();

            var watch = Stopwatch.StartNew();
            // Polls every 100 ms for up to 20 seconds. If the test never completes, the assertion
            // below fails.
            while (!sign.GetPixelTestResults(test).IsComplete && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Thread.Sleep(100);
            }

            // Results fetched with Guid.Empty still come back complete here.
            var results = sign.GetPixelTestResults(Guid.Empty);
            Assert.True(results.IsComplete && results.Success);
            // Each failure is flattened to "x,y,failures", with the failures joined by '|'.
            Assert.Equal(new[] { "12,3,colorError", "40,17,dimTest" },
                results.PixelFailures.Select(f => f.X + "," + f.Y + "," + string.Join("|", f.FailureList)));
        }

        [Fact]
        public void ErrorStatusFromTheSignReachesTheCaller()
        {
            // The sign has 4 changeable message rows: row 9 is no object of it.
            var sign = Sign();
            sign.UseMsgIndex = 9;
            var ex = Assert.Throws<DMSCommsException>(() => sign.SetMessage(new DMSMessage("SLOW", false, "tests")));
            // The message carries the sign's error status number in parentheses.
            Assert.StartsWith("Error setting variables on sign: (2)", ex.RootCause.Message);

            // Font rows beyond the table answer noSuchName (v1) or noSuchInstance values (v2c); both read as empty slots.
            Assert.Single(sign.GetFontList(true));
            // Sign(2) uses SNMP v2c.
            Assert.Single(Sign(2).GetFontList(true));
        }

        [Fact]
        public void NoAnswerWithinTheTimeoutIsACommsFailure()
        {
            // The socket is bound to a free loopback port and never reads or replies, so every
            // request goes unanswered.
            using (var silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // A 200 ms timeout with 1 retry keeps the wait short.
                var sign = new NtcipDmsComms("127.0.0.1", ((IPEndPoint)silent.Client.LocalEndPoint).Port, "public", 1) { CommTimeoutMillis = 200, MaxRetries = 1 };
                sign.SetLogger(new QuietLogger());

                var ex = Assert.Throws<DMSCommsException>(() => sign.GetBrightnessStatus());
                // The SnmpException wraps a TimeoutException.
                Assert.IsType<TimeoutException>(Assert.IsAssignableFrom<SnmpException>(ex.RootCause).InnerException);
                // A set with no answer fails the same way as a get.
                Assert.Throws<DMSCommsException>(() => sign.SetMessage(new DMSMessage("SLOW", false, "tests")));
            }
        }

        /// <summary>
        /// Discards all log output so failing calls do not fill the test log.
        /// </summary>
        private class QuietLogger : ILogger
        {
            public void TraceDebug(string message)
            {
            }

            public void TraceError(string message)
            {
            }

            public void TraceError(Exception exception, string message)
            {
            }
        }
    }
}
