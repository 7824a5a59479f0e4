/*
 * Drives the sign driver against an in-process sign server that records every frame it receives.
 * Each test starts a fresh server and a driver aimed at the port the server reports, and Dispose
 * stops the server. Expected frames are written as space-separated hex bytes and compared with the
 * single recorded frame. Further cases cover range checks, a refused frame, a silent sign and an
 * unreachable sign.
 */
using System;
using System.Linq;
using DMSComms.Michat;
using MichatSign;
using Xunit;

namespace DMSComms.Tests
{
    /// <summary>
    /// The Michat driver against the MichatSign stand-in (drop address 1) on 127.0.0.1.
    /// </summary>
    public class MichatDmsCommsTests : IDisposable
    {
        /// <summary>
        /// The driver below connects to whatever Port the server reports after Start, using drop
        /// address 1 to match.
        /// </summary>
        private readonly MichatSignServer _sign = new MichatSignServer(0, 1);
        private readonly MichatDmsComms _comms;

        public MichatDmsCommsTests()
        {
            _sign.Start();
            _comms = new MichatDmsComms("127.0.0.1", _sign.Port, 1);
        }

        public void Dispose()
        {
            _sign.Stop();
        }

        /// <summary>
        /// Parses space-separated two-digit hex tokens into bytes; an empty or non-hex token, such
        /// as one from a double space, makes Convert throw.
        /// </summary>
        private static byte[] Hex(string hex)
        {
            return hex.Split(' ').Select(h => Convert.ToByte(h, 16)).ToArray();
        }

        [Fact]
        public void SetMessage_SendsTextFrameAndIsAcknowledged()
        {
            // The MULTI tags are not sent as text; the line break ends up as a space between the
            // two words.
            _comms.SetMessage(new DMSMessage("[jl3]HELLO[nl]WORLD", false, "test"));

            // STX, address 1, 'M', "HELLO WORLD", CR, ETX, XOR.
            Assert.Equal(Hex("02 01 4D 48 45 4C 4C 4F 20 57 4F 52 4C 44 0D 03 60"), Assert.Single(_sign.Frames));
        }

        [Fact]
        public void Blank_SendsEmptyText()
        {
            _comms.Blank();

            Assert.Equal(Hex("02 01 4D 0D 03 40"), Assert.Single(_sign.Frames));
        }

        /// <summary>
        /// The photocell frame carries no level even though 80 is passed, so it is shorter than the
        /// manual frame, which includes its level.
        /// </summary>
        [Theory]
        [InlineData(BrightnessMode.photocell, 80, "02 01 4C 02 03 4E")]
        [InlineData(BrightnessMode.manual, 200, "02 01 4C 04 32 30 30 03 7A")]
        public void SetBrightness_SendsModeAndLevelAndIsAcknowledged(BrightnessMode mode, int level, string frame)
        {
            _comms.SetBrightness(mode, level);

            Assert.Equal(Hex(frame), Assert.Single(_sign.Frames));
        }

        [Fact]
        public void SetBrightness_ManualLevelOutOfRange_ThrowsWithoutSending()
        {
            // 256 is rejected before anything is sent, so the server records no frame.
            Assert.Throws<DMSCommsException>(() => _comms.SetBrightness(BrightnessMode.manual, 256));

            Assert.Empty(_sign.Frames);
        }

        [Fact]
        public void SetMessage_Nak_IsReportedAsFailure()
        {
            // A hidden ETX in the text breaks the frame, and the sign refuses it.
            var e = Assert.Throws<DMSCommsException>(() => _comms.SetMessage(new DMSMessage("A[hc03]B", false, "test")));

            Assert.Equal("Sign returned nack from set message attempt.", e.Message);
            // A refusal is not retried: exactly one frame reaches the sign.
            Assert.Single(_sign.Frames);
        }

        [Fact]
        public void SetMessage_NoAnswer_IsReportedAfterEveryTry()
        {
            // The sign stays silent for another drop address.
            var comms = new MichatDmsComms("127.0.0.1", _sign.Port, 2) { CommTimeoutMillis = 300, MaxRetries = 3 };

            var e = Assert.Throws<DMSCommsException>(() => comms.SetMessage(new DMSMessage("HELLO", false, "test")));

            Assert.Equal("Sign returned no response.", e.Message);
            Assert.Equal(3, _sign.Frames.Count);
        }

        [Fact]
        public void SetBrightness_SignUnreachable_IsReportedAsFailure()
        {
            // One try: a failed try is followed by a fixed five-second pause before the next.
            _sign.Stop();
            // A single try keeps the test from waiting through the pause between tries.
            _comms.MaxRetries = 1;

            var e = Assert.Throws<DMSCommsException>(() => _comms.SetBrightness(BrightnessMode.photocell, 1));

            Assert.StartsWith("Error communicating with sign", e.Message);
        }
    }
}
