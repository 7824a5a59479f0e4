/*
 * Returns a new list in which every path starts with a slash: orders becomes /orders, while
 * /orders is kept unchanged.
 */
using System.Collections.Generic;

namespace Lantedor.ITS.Libs.Platform.RestEndpoint.Helpers
{
    public static class PathHelper
    {
        public static IEnumerable<string> NormalizePaths(IEnumerable<string> paths)
        {
            var normalized = new List<string>();

            foreach (var path in paths)
            {
                if (path.StartsWith("/"))
                {
                    normalized.Add(path);
                    continue;
                }

                normalized.Add("/" + path);
            }

            return normalized;
        }
    }
}
