/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.InTray.Triage
{
    public partial class AttachmentView : UserControl
    {
        public AttachmentView()
        {
            InitializeComponent();
        }
    }
}
