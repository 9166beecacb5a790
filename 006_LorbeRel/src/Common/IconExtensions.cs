/*
 * Turns a System.Drawing icon into a WPF image source by saving it into a memory stream and
 * decoding it from there.
 */
namespace TordeNia.Widget.Common
{
    using System.Drawing;
    using System.IO;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public static class IconExtensions
    {
        public static ImageSource ToImageSource(this Icon icon)
        {
            using (MemoryStream stream = new())
            {
                icon.Save(stream);
                // Save leaves the position at the end of the stream, so it must be rewound before
                // the bitmap reads it.
                stream.Seek(0, SeekOrigin.Begin);

                BitmapImage result = new();
                result.BeginInit();
                // OnLoad decodes everything during EndInit, so the image stays usable after the
                // using block disposes the stream.
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.StreamSource = stream;
                result.EndInit();

                return result;
            }
        }
    }
}
