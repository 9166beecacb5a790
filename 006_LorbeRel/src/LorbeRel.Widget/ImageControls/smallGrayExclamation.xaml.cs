/*
 * Code-behind for a vector icon with no colour property; all of its drawing comes from its XAML.
 */
using System.Windows.Controls;

namespace TordeNia.Widget.ImageControls
{
    /// <summary>
    /// Interaction logic for smallGrayExclamation.xaml
    /// </summary>
    public partial class smallGrayExclamation : UserControl
    {
        public smallGrayExclamation()
        {
            InitializeComponent();
        }
    }
}
