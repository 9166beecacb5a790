using System.Windows.Controls;

namespace TordeNia.Widget.ImageControls
{
    /// <summary>
    /// Interaction logic for Success.xaml
    /// </summary>
    public partial class Success : UserControl
    {
        public Success()
        {
            // This icon exposes no colour property; its fills come from the XAML.
            InitializeComponent();
        }
    }
}
