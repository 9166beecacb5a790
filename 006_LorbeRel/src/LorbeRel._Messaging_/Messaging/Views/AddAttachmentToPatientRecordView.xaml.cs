/*
 * Code-behind for a WPF user control whose constructor only calls InitializeComponent to load the
 * content declared in its XAML.
 */
namespace TordeNia.Widget.MessagingWindow
{
    #pragma warning disable CS1591
    using System.Windows.Controls;

    public partial class AddAttachmentToPatientRecordView : UserControl
    {
        public AddAttachmentToPatientRecordView() { this.InitializeComponent(); }
    }

    #pragma warning restore CS1591
}
