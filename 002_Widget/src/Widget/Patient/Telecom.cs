/*
 * Holds one contact point as a system and its value.
 */
namespace TordeNia.Widget.Patient
{
    public class Telecom
    {
        public string system { get; set; }
        public string value { get; set; }
    }
}
