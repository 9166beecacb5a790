using System.Windows.Controls;

namespace TordeNia.Widget.Common
{
    /// <summary>
    /// Interaction logic for NeedHelpView.xaml
    /// </summary>
    public partial class NeedHelpView : UserControl
    {
        /// <summary>
        /// No logic here; the commands live in NeedHelpViewModel.
        /// </summary>
        public NeedHelpView()
        {
            InitializeComponent();
        }
    }
}
