/*
 * Hosts a logo graphic defined in XAML and exposes the fill brush of its dark path as a read-only
 * colour that callers can match.
 */
using System.Windows.Controls;
using System.Runtime.CompilerServices;

namespace TordeNia.Widget.Themes
{
    /// <summary>
    /// Interaction logic for myGPLogo.xaml
    /// </summary>
    public partial class myGPLogo : UserControl
    {
        public myGPLogo()
        {
            InitializeComponent();
        }

        public System.Windows.Media.Brush GraphicColour
        {
            get
            {
                return this.DarkColourPath.Fill;
            }
        }
    }
}
