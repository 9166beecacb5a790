/*
 * Normalizes UK phone numbers: GetNsn strips a leading +44, 0044 or 0, and the formatters put 0044
 * or +44 in front of the rest.
 */
using System.Linq;

namespace TordeNia.Widget.Common
{
    public static class PhoneNumberHelper
    {
        private static readonly string[] Prefixes;

        static PhoneNumberHelper()
        {
            string[] prefixes =  new string[3];
            prefixes[0] = "+44";
            prefixes[1] = "0044";
            prefixes[2] = "0";
            Prefixes = prefixes;
        }

        public static string GetNsn(string phoneNumber)
        {
            if (phoneNumber == null) return null;
            // Order matters: 0044 is tried before 0, so 00447700 yields 7700, not 047700. No match
            // gives null, and the formatters then return only their prefix.
            return Prefixes.Where(p => phoneNumber.StartsWith(p))
                .Select(p => phoneNumber.Substring(p.Length))
                .FirstOrDefault();
        }

        public static string GetConnectCompliantPhoneNumber(string phoneNumber)
        {
            return "0044" + GetNsn(phoneNumber);
        }

        public static string FormatPhoneNumber(string phoneNumber)
        {
            return "+44" + GetNsn(phoneNumber);
        }
    }
}
