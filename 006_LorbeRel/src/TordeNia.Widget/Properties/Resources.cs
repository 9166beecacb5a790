using System.Drawing;

namespace TordeNia.Widget.Properties
{
    /// <summary>
    /// The application's embedded resources.
    /// </summary>
    internal static class Resources
    {
        internal static Icon Phone_icon => LoadIcon("Phone_icon.ico");

        internal static Icon Phone_icon_dark => LoadIcon("Phone_icon_dark.ico");

        private static Icon LoadIcon(string name)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream(name))
            {
                return new Icon(stream);
            }
        }
    }
}
