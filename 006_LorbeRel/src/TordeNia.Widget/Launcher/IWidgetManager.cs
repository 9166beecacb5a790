/*
 * Reports widget visibility, and shows the widget asynchronously (with a post-login flag) or
 * resets its position.
 */
using System.Threading.Tasks;

namespace TordeNia.Widget.Launcher
{
    public interface IWidgetManager
    {
        bool IsWidgetVisible { get; }

        Task ShowWidgetAsync(bool postLogin);
        Task ResetWidgetPosition();
    }
}
