/*
 * Modal dialog contract; ShowDialog returns a nullable bool, as WPF's Window.ShowDialog does.
 */
namespace TordeNia.Widget.Common.Views
{
    public interface IDialog
    {
       bool? ShowDialog();
    }
}
