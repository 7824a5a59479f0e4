/*
 * Holds the service address, credentials and refresh intervals for the travel time engine, with a
 * factory for a blank starting object and a check of the required fields. GetDefaultConfiguration
 * sets every string except the admin pair to empty, with intervals of 15 and 1 and token
 * authentication. IsValid then tests the fields in a fixed order and reports the first one that
 * fails.
 */
namespace Lantedor.ITS.Common.TravelTimeEngine
{
    using System;

    public class TravelTimeEngineConfiguration
    {
        /// <summary>
        /// Get a default configuration object (blank settings)
        /// </summary>
        public static TravelTimeEngineConfiguration GetDefaultConfiguration()
        {
            // AdminUserName and AdminPassword stay null and IsInRelayMode stays false, so this
            // object fails IsValid at its first check, because an empty ServiceUrl is not an
            // absolute URI.
            TravelTimeEngineConfiguration configuration = new TravelTimeEngineConfiguration
            {
                ServiceUrl = "",
                UserName = "",
                Password = "",
                ClientId = "",
                Token = "",
                InventoryUpdateMinutes = 15,
                StatusUpdateMinutes = 1,
                AuthMethod = AuthenticationMethod.Token
            };
            return configuration;
        }
        public string ServiceUrl { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string ClientId { get; set; }

        public string Token { get; set; }

        public string AdminUserName { get; set; }

        public string AdminPassword { get; set; }

        /// <summary>
        /// IsValid does not check this interval or StatusUpdateMinutes, so zero or negative values
        /// pass.
        /// </summary>
        public int InventoryUpdateMinutes { get; set; }

        public int StatusUpdateMinutes { get; set; }

        public bool IsInRelayMode { get; set; }

        public enum AuthenticationMethod
        {
            Token,
            SharedSecret
        }

        /// <summary>
        /// Get authentication method
        /// </summary>
        public AuthenticationMethod AuthMethod { get; set; }

        /// <summary>
        /// Check if the configuration is valid
        /// </summary>
        public bool IsValid(out string failReason)
        {
            bool valid = true;
            failReason = "";
            // Only absolute URIs pass, so a relative value such as "api/travel" is rejected.
            if (!Uri.TryCreate(ServiceUrl, UriKind.Absolute, out Uri url))
            {
                valid = false;
                failReason = "No service URL specified.";
            }

            // Each later check runs only while valid is still true, so failReason names the first
            // failure: if both UserName and Token are blank, it reads "No User Name."
            if (valid && string.IsNullOrWhiteSpace(UserName))
            {
                valid = false;
                failReason = "No User Name.";
            }
            if (valid && string.IsNullOrWhiteSpace(Password))
            {
                valid = false;
                failReason = "No password specified.";
            }
            if (valid && string.IsNullOrWhiteSpace(AdminUserName))
            {
                valid = false;
                failReason = "No admin User Name.";
            }
            if (valid && string.IsNullOrWhiteSpace(AdminPassword))
            {
                valid = false;
                failReason = "No admin password specified.";
            }
            if (valid && string.IsNullOrWhiteSpace(ClientId))
            {
                valid = false;
                failReason = "No Client ID specified.";
            }
            // Token is required whatever AuthMethod is set to.
            if (valid && string.IsNullOrWhiteSpace(Token))
            {
                valid = false;
                failReason = "No token specified.";
            }

            // When every check passes, failReason is left as an empty string.
            return valid;
        }
    }
}
