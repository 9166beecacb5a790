/*
 * Triage flag levels; StringEnumConverter makes Json.NET write and read them by name rather than
 * by number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TordeNia.DataAccess.InTray.Triage
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TriageFlagFilter
    {
        Normal,
        HighPriority,
        Urgent
    }
}
