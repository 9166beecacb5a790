/*
 * Plain data holder pairing a value string with a system string.
 */
namespace TordeNia.Widget.Patient
{
    public class Identifier
    {
        public string system { get; set; }
        public string value { get; set; }
    }
}
