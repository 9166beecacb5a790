/*
 * Reads a JWT without validating it, looks up claim values by type, and estimates a local expiry
 * time from the token's lifetime.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;

namespace TordeNia.Widget.Manager
{
    internal class BuddyTokenHandler
    {
        private readonly Claim[] _claims;
        private readonly JwtSecurityToken _token;

        internal BuddyTokenHandler(string tokenString)
        {
            var tokenHandler = new JwtSecurityTokenHandler();
            _token = tokenHandler.ReadJwtToken(tokenString);
            _claims = _token?.Claims.ToArray() ?? Array.Empty<Claim>();
        }

        internal string GetClaimValue(string key)
        {
            // Gives the value of the first claim whose Type equals key, or an empty string when
            // none matches.
            var claimValue = _claims?.Where(c => c.Type == key).FirstOrDefault()?.Value;
            return claimValue ?? string.Empty;
        }

        internal DateTime GetTokenExpiry()
        {
            // Adds the lifetime (ValidTo minus ValidFrom) plus 30 seconds to local now: a one-hour
            // token read at 14:20 yields 15:20:30.
            var tokenValidTo = _token.ValidTo;
            var tokenLifetime = tokenValidTo.Subtract(_token.ValidFrom);
            var currentDateTime = DateTime.Now;
            currentDateTime = currentDateTime.Add(tokenLifetime);
            return currentDateTime.AddSeconds(30);
        }
    }
}
