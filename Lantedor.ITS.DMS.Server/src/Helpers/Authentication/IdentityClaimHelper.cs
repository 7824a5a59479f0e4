using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace Lantedor.ITS.DMS.Server.Helpers.Authentication
{
    /// <summary>
    /// Reads the user and the expiry from a signed-in user's claims ("sub" and "exp").
    /// </summary>
    public static class IdentityClaimHelper
    {
        /// <summary>
        /// Guid.Empty when no claim names the user as a guid.
        /// </summary>
        public static Guid GetUserId(IEnumerable<Claim> claims)
        {
            var value = claims?.FirstOrDefault(c => c.Type == "sub")?.Value;
            return Guid.TryParse(value, out var userId) ? userId : Guid.Empty;
        }

        /// <summary>
        /// DateTime.MinValue, already expired, when no claim gives the expiry in Unix seconds.
        /// </summary>
        public static DateTime GetExpirationUtc(IEnumerable<Claim> claims)
        {
            var value = claims?.FirstOrDefault(c => c.Type == "exp")?.Value;
            return long.TryParse(value, out var seconds) ? DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime : DateTime.MinValue;
        }
    }
}
