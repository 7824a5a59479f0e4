using System;
using System.Text;

namespace Lantedor.Plugins.Pbp.NorreLin.Helpers
{
    /// <summary>
    /// Contains methods for building token authorization strings.
    /// </summary>
    public static class TokenAuthorizationBuilder
    {
        /// <summary>
        /// Builds the header.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        public static string BuildHeader(string username, string password)
        {
            // Empty strings are accepted; only null is rejected.
            if (username == null || password == null)
            {
                throw new ArgumentNullException();
            }

            // For example, "a" and "b" give "a:b", which encodes to "YTpi".
            string tokenUsernamePassword = $"{username}:{password}";
            var tokenUsernamePasswordBytes = Encoding.UTF8.GetBytes(tokenUsernamePassword);
            return Convert.ToBase64String(tokenUsernamePasswordBytes);
        }
    }
}
