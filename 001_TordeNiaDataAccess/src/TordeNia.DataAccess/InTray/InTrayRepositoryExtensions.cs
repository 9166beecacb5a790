/*
 * Adds an optional name-value pair to a string dictionary, and does nothing when the pair is
 * absent.
 */
using System.Collections.Generic;

namespace TordeNia.Widget.DataAccess.InTray
{
    public static class InTrayRepositoryExtensions
    {
        public static void AddIfNotNull(this Dictionary<string, string> dictionary, (string potentialParameter, string value)? potentialParameter)
        {
            if (!potentialParameter.HasValue)
            {
                return;
            }

            var (potentialParameterName, potentialParameterValue) = potentialParameter.Value;
            // Add throws on a name that is already present, so each name can go in only once.
            dictionary.Add(potentialParameterName, potentialParameterValue);
        }
    }
}
