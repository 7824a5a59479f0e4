/*
 * Checks that the push data source's authenticator grants access only when a user both signs in
 * with the right password and holds the custom-message privilege. Each test starts a sign-in
 * server on a loopback port found by briefly binding a listener to port 0. Users are added both to
 * the shared platform engine and to the sign-in server under the same guid.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Server.Comms.DataSources.Push;
using Lantedor.Sdk.Entities;
using SignInService;
using Xunit;

namespace DMSServer.Tests
{
    /// <summary>
    /// A push data source's authenticator asking the stand-in sign-in service and the platform.
    /// </summary>
    [Collection(PlatformCollection.Name)]
    public class AuthenticationTests : IDisposable
    {
        private readonly PlatformFixture m_platform;
        private readonly SignInServer m_signIn;
        private readonly int m_port;

        public AuthenticationTests(PlatformFixture platform)
        {
            m_platform = platform;
            // The OS picks a free port; the probe is stopped so that the sign-in server can bind
            // to it right after.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            m_port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_signIn = new SignInServer(m_port);
            m_signIn.Start();
        }

        public void Dispose()
        {
            m_signIn.Dispose();
        }

        /// <summary>
        /// Registers the user in the engine and with the sign-in server under one guid, optionally
        /// granting the custom-message privilege.
        /// </summary>
        private User User(string name, string password, bool mayPostMessages)
        {
            var user = new User(name);
            if (mayPostMessages)
            {
                user.GrantPrivilege(Constants.PrivilegeSetDmsCustomMessage);
            }

            m_platform.Engine.AddEntity(user);
            m_signIn.AddUser(name, password, user.Guid);
            return user;
        }

        private static string Basic(string name, string password)
        {
            // A Basic authorization header: "name:password" encoded as UTF-8, then base64.
            return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(name + ":" + password));
        }

        [Fact]
        public void Only_a_signed_in_user_with_the_custom_message_privilege_is_authorized()
        {
            User("writer", "s3cret", true);
            User("reader", "s3cret", false);
            var authenticator = new EndpointAuthenticator(m_platform.Engine, "127.0.0.1", m_port);

            // The right password with the privilege passes; a wrong password, or the right
            // password without the privilege, fails.
            Assert.True(authenticator.IsAuthorized("/text", Basic("writer", "s3cret")));
            Assert.False(authenticator.IsAuthorized("/text", Basic("writer", "wrong")));
            Assert.False(authenticator.IsAuthorized("/text", Basic("reader", "s3cret")));
        }
    }
}
