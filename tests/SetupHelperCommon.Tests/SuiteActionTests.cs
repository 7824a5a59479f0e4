/*
 * Tests the installer actions in CustomActions by filling a SuiteExtension with name/value
 * properties, running one action, then reading back the properties it set and the code it
 * returned. Missing properties read back as an empty string, so the tests check that flags are
 * cleared as well as set. Two tests reach members that need no suite: one calls a static action by
 * reflection against a fake helper program, and one checks the port probe against a real listener.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SetupHelperCommon;
using SetupSuiteHost;
using Xunit;

namespace SetupHelperCommon.Tests
{
    /// <summary>The install-suite actions whose work runs here, called through the suite stand-in.</summary>
    public class SuiteActionTests
    {
        /// <summary>
        /// Return code the tests expect from ValidateSilentInstallParameters when it rejects a
        /// parameter.
        /// </summary>
        private const uint Failure = 1603;

        /// <summary>
        /// Reads the arguments as name/value pairs in order, so an odd count throws
        /// IndexOutOfRangeException at the final i + 1.
        /// </summary>
        private static SuiteExtension Suite(params string[] properties)
        {
            SuiteExtension suite = new SuiteExtension();
            for (int i = 0; i < properties.Length; i += 2)
            {
                suite.set_Property(properties[i], properties[i + 1]);
            }

            return suite;
        }

        [Fact]
        public void ValidateServerPasswordSuite_AppliesLengthCharacterAndConfirmRules()
        {
            CustomActions actions = new CustomActions();

            // PWD_SH starts as "1" so the assertion shows the action resets the length flag to "0"
            // on a good password.
            SuiteExtension good = Suite("SERVERADMIN_PASSWORD", "Str0ng!Pass", "CONFIRM_PASSWORD", "Str0ng!Pass", "PWD_SH", "1");
            Assert.Equal(0u, actions.ValidateServerPasswordSuite(good));
            Assert.Equal("0", good.get_Property("PWD_SH"));
            Assert.Equal("", good.get_Property("SERVERADMIN_PASSWORD_INVALID"));
            Assert.Equal("", good.get_Property("PWDNOMATCH"));

            // Six characters and no confirm value; only the length flag is asserted.
            SuiteExtension tooShort = Suite("SERVERADMIN_PASSWORD", "Sh0rt!");
            actions.ValidateServerPasswordSuite(tooShort);
            Assert.Equal("1", tooShort.get_Property("PWD_SH"));

            // Long enough but with no special character, which marks the password invalid.
            SuiteExtension noSpecial = Suite("SERVERADMIN_PASSWORD", "NoSpecial12", "CONFIRM_PASSWORD", "NoSpecial12");
            actions.ValidateServerPasswordSuite(noSpecial);
            Assert.Equal("1", noSpecial.get_Property("SERVERADMIN_PASSWORD_INVALID"));

            SuiteExtension withSpace = Suite("SERVERADMIN_PASSWORD", "Has Space1", "CONFIRM_PASSWORD", "Has Space1");
            actions.ValidateServerPasswordSuite(withSpace);
            Assert.Equal("1", withSpace.get_Property("SERVERADMIN_PASSWORD_INVALID"));

            // Confirm value differs only by its last character; PWD_SH stays "0", so the match
            // check is separate from the length check.
            SuiteExtension mismatch = Suite("SERVERADMIN_PASSWORD", "Str0ng!Pass", "CONFIRM_PASSWORD", "Str0ng!Pas");
            actions.ValidateServerPasswordSuite(mismatch);
            Assert.Equal("1", mismatch.get_Property("PWDNOMATCH"));
            Assert.Equal("0", mismatch.get_Property("PWD_SH"));
        }

        [Fact]
        public void ValidatePasswordsMatch_FlagsMismatchAndClearsAnEarlierFlag()
        {
            // Differs only in letter case, so the comparison is case-sensitive, and a mismatch
            // also sets SERVERADMIN_PASSWORD_INVALID.
            SuiteExtension suite = Suite("SERVERADMIN_PASSWORD", "Str0ng!Pass", "CONFIRM_PASSWORD", "str0ng!Pass");
            new CustomActions().ValidatePasswordsMatch(suite);
            Assert.Equal("1", suite.get_Property("PWDNOMATCH"));
            Assert.Equal("1", suite.get_Property("SERVERADMIN_PASSWORD_INVALID"));

            // Reusing the same suite shows a later matching call clears both flags to empty rather
            // than leaving the earlier "1".
            suite.set_Property("CONFIRM_PASSWORD", "Str0ng!Pass");
            new CustomActions().ValidatePasswordsMatch(suite);
            Assert.Equal("", suite.get_Property("PWDNOMATCH"));
            Assert.Equal("", suite.get_Property("SERVERADMIN_PASSWORD_INVALID"));
        }

        [Fact]
        public void ValidateSilentInstallParameters_NewMainServerCopiesPasswordAndRejectsBadParameters()
        {
            // Builds a silent new-main-server install that passes; extra pairs are set after the
            // base ones, so each overrides one value.
            Func<string[], SuiteExtension> mainServer = extra =>
            {
                SuiteExtension suite = Suite("ISFeatureInstall", "Client,Server", "SERVER_TYPE", "Main", "MAINSERVER_PASSWORD", "Str0ng!Pass",
                    "COLLECTPOLICY", "Anonymous", "AGREETOLICENSE", "Yes");
                for (int i = 0; i < extra.Length; i += 2)
                {
                    suite.set_Property(extra[i], extra[i + 1]);
                }

                return suite;
            };
            CustomActions actions = new CustomActions();

            // With no overrides the action returns 0 and copies MAINSERVER_PASSWORD into
            // SERVERADMIN_PASSWORD.
            SuiteExtension valid = mainServer(new string[0]);
            Assert.Equal(0u, actions.ValidateSilentInstallParameters(valid));
            Assert.Equal("Str0ng!Pass", valid.get_Property("SERVERADMIN_PASSWORD"));

            // Each case breaks exactly one parameter, so every Failure result comes from that
            // single change.
            Assert.Equal(Failure, actions.ValidateSilentInstallParameters(mainServer(new[] { "AGREETOLICENSE", "" })));
            Assert.Equal(Failure, actions.ValidateSilentInstallParameters(mainServer(new[] { "COLLECTPOLICY", "on" })));
            Assert.Equal(Failure, actions.ValidateSilentInstallParameters(mainServer(new[] { "MAINSERVER_PASSWORD", "weakpass" })));
            Assert.Equal(Failure, actions.ValidateSilentInstallParameters(mainServer(new[] { "SERVICEPASSWORD", "a b" })));
            Assert.Equal(Failure, actions.ValidateSilentInstallParameters(mainServer(new[] { "PRODUCT_UPDATES", "yes" })));
        }

        [Fact]
        public void SetMainserverEndpointSuite_BracketsIPv6AndTrimsTheAddress()
        {
            // The address has spaces on both sides; the expected endpoint shows they are trimmed
            // and the IPv6 address is bracketed before ":4590".
            SuiteExtension ipv6 = Suite("MAINSERVER_ADDRESS", " fe80::1 ", "MAINSERVER_PORT", "4590");
            Assert.Equal(0u, new CustomActions().SetMainserverEndpointSuite(ipv6));
            Assert.Equal("[fe80::1]:4590", ipv6.get_Property("MAINSERVER_ENDPOINT"));

            // A trailing space is trimmed and an IPv4 address gets no brackets.
            SuiteExtension ipv4 = Suite("MAINSERVER_ADDRESS", "127.0.0.1 ", "MAINSERVER_PORT", "4590");
            new CustomActions().SetMainserverEndpointSuite(ipv4);
            Assert.Equal("127.0.0.1:4590", ipv4.get_Property("MAINSERVER_ENDPOINT"));
        }

        [Fact]
        public void GetLastDatabaseBackupDays_CountsWholeDaysAndReportsUnknown()
        {
            // One extra minute past three days keeps the whole-day count at 3 however long the
            // test takes, since 3 days 1 minute rounds down to "3".
            string threeDaysAgo = DateTime.UtcNow.AddDays(-3).AddMinutes(-1).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            SuiteExtension past = Suite("LAST_DATABASE_BACKUP_DATE_UTC", threeDaysAgo);
            new CustomActions().GetLastDatabaseBackupDays(past);
            Assert.Equal("3", past.get_Property("DAYS_SINCE_LAST_BACKUP"));

            // A backup date in the future gives "0", never a negative count.
            string tomorrow = DateTime.UtcNow.AddDays(1).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            SuiteExtension future = Suite("LAST_DATABASE_BACKUP_DATE_UTC", tomorrow);
            new CustomActions().GetLastDatabaseBackupDays(future);
            Assert.Equal("0", future.get_Property("DAYS_SINCE_LAST_BACKUP"));

            // With no backup date the action sets the Unknown flag and leaves the day count empty.
            SuiteExtension never = Suite();
            new CustomActions().GetLastDatabaseBackupDays(never);
            Assert.Equal("Unknown", never.get_Property("LAST_DATABASE_BACKUP_UKNOWN_OR_NEVER"));
            Assert.Equal("", never.get_Property("DAYS_SINCE_LAST_BACKUP"));
        }

        /// <summary>
        /// The helper is a script that writes the arguments it gets, one a line. The action is called by
        /// name, as it answers a Windows Installer type that the tests do not reference.
        /// </summary>
        [Fact]
        public void SendRequestToGusCA_PassesTheAdminPasswordAfterItsFlag()
        {
            // A unique folder per run, with a trailing separator so file paths can be built by
            // plain concatenation.
            string folder = Path.Combine(Path.GetTempPath(), "gus-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            // A /bin/sh script saved under the helper's name, which writes each argument it
            // receives to args.txt beside itself.
            File.WriteAllText(folder + "SendRequestToGUS.exe", "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$(dirname \"$0\")/args.txt\"\n");
            // Waiting for chmod ensures the script is executable before the action starts it.
            Process.Start("chmod", "+x " + folder + "SendRequestToGUS.exe").WaitForExit();
            try
            {
                // Invoke with a null target, so the action must be static.
                typeof(CustomActions).GetMethod("SendRequestToGusCA").Invoke(null, new object[] { Suite("SETUPSUPPORTDIR", folder, "SERVERADMIN_PASSWORD", "Str0ng!Pass") });

                // The helper must get exactly the password flag followed by the password, with
                // nothing before or after.
                Assert.Equal(new[] { "-p", "Str0ng!Pass" }, File.ReadAllLines(folder + "args.txt"));
            }
            finally
            {
                // Removes the folder and its files even when the assertion fails.
                Directory.Delete(folder, true);
            }
        }

        /// <summary>ValidatePortIsAvailable runs on a Windows Installer Session only, so its port check is called directly.</summary>
        [Fact]
        public void PortCheck_SeesAListeningPortAsTaken()
        {
            // Port 0 lets the system pick a free port, which is read back from the bound endpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                Assert.False(CustomActions.isPortAvailable(port));
            }
            finally
            {
                listener.Stop();
            }

            // Once the listener stops, the same port must be reported as available again.
            Assert.True(CustomActions.isPortAvailable(port));
        }
    }
}
