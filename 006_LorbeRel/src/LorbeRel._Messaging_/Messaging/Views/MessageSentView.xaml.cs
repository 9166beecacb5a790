/*
 * Code-behind for a WPF user control that loads its XAML-declared content in the constructor and
 * adds no behaviour.
 */
namespace TordeNia.Widget.MessagingWindow
{
#pragma warning disable CS1591
    using System.Windows.Controls;

    public partial class MessageSentView : UserControl
    {
        public MessageSentView() { this.InitializeComponent(); }
    }
#pragma warning restore CS1591
}
