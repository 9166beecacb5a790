/*
 * Plain data holder pairing a url string with a boolean value.
 */
namespace TordeNia.Widget.Patient
{
    public class Extension
    {
        public string url { get; set; }
        public bool valueBoolean { get; set; }
    }
}
