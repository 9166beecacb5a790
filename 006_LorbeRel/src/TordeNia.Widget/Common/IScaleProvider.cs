/*
 * Maps a WinForms Screen to an optional scale value, which may be null.
 */
using System.Windows.Forms;

namespace TordeNia.Widget.Common
{
    public interface IScaleProvider
    {
        double? GetScale(Screen screen);
    }
}
