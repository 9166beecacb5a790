/*
 * Extension method that copies each character of a string, in order, into a new SecureString and
 * leaves it writable.
 */
using System.Security;

namespace TordeNia.Widget.Manager
{
    internal static class ManagerStringExtensions
    {
        internal static SecureString ToSecureString(this string value)
        {
            var secure = new SecureString();
            foreach (var c in value) secure.AppendChar(c);
            return secure;
        }
    }
}
