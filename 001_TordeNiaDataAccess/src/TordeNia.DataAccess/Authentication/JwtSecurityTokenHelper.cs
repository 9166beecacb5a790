/*
 * Adds a lookup that reads the value of one claim by exact type match.
 */
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
namespace TordeNia.DataAccess.Authentication
{
    public static class JwtSecurityTokenHelper
    {
        /// <summary>
        /// First throws InvalidOperationException when no claim matches; with duplicates, the
        /// earliest wins, compared case-sensitively.
        /// </summary>
        public static string GetClaimValue(this IEnumerable<Claim> claims, string key)
            => claims.First(c => c.Type.Equals(key)).Value;
    }
}
