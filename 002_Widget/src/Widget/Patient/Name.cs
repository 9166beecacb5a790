/*
 * Holds one name: full text, family name, title and an array of given names.
 */
namespace TordeNia.Widget.Patient
{
    public class Name
    {
        public string text { get; set; }
        public string family { get; set; }
        public string title { get; set; }
        public string[] given { get; set; }
    }
}
