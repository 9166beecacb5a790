using System.Windows.Controls;

namespace TordeNia.Widget.Themes
{
    /// <summary>
    /// The wait indicator: three dots that fade in and out.
    /// </summary>
    public partial class AnimatedEllipsis : UserControl
    {
        public AnimatedEllipsis()
        {
            InitializeComponent();
        }
    }
}
