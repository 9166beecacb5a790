using System.Windows.Controls;

namespace TordeNia.Widget.ImageControls
{
    /// <summary>
    /// Interaction logic for paperclip.xaml
    /// </summary>
    public partial class paperclip : UserControl
    {
        public paperclip()
        {
            // Builds the XAML graphic; this icon exposes no colour property.
            InitializeComponent();
        }
    }
}
