using System.Text;

namespace Lantedor.Plugins.Pbp.NorreLin.Helpers
{
    /// <summary>
    /// Contains helper methods to build web urls.
    /// </summary>
    public static class UrlHelper
    {
        /// <summary>
        /// Build a web address URL.
        /// </summary>
        /// <param name="baseAddress">Base URI.</param>
        /// <param name="action">Method path.</param>
        /// <param name="urlParameters">Optional query string parameters.</param>
        /// <returns>A web address URL composed by the specified action and parameters.</returns>
        public static string BuildUrl(string baseAddress, string action, params (string Key, string Value)[] urlParameters)
        {
            var url = new StringBuilder();
            // The base is optional, and a missing trailing slash is added.
            if (!string.IsNullOrEmpty(baseAddress))
            {
                url.Append(baseAddress);
                if (!baseAddress.EndsWith("/"))
                {
                    url.Append("/");
                }
            }

            if (!string.IsNullOrEmpty(action))
            {
                url.Append(action);
            }

            if (urlParameters != null && urlParameters.Length > 0)
            {
                // For example, action "a/b" with ("x","1") and ("y","2") gives "a/b?x=1&y=2". No
                // parameters means no "?".
                url.Append("?");
                foreach ((string key, string value) in urlParameters)
                {
                    // Keys and values are appended exactly as given.
                    url.Append(key).Append("=").Append(value).Append("&");
                }

                // Removes the trailing "&" left by the loop.
                url.Remove(url.Length - 1, 1);
            }

            return url.ToString();
        }
    }
}
