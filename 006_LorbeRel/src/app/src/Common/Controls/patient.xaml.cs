/*
 * Hosts a patient graphic defined in XAML and lets callers read or replace the fill brush of its
 * coloured path, which recolours the graphic directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TordeNia.Widget.Themes
{
    /// <summary>
    /// Interaction logic for patient.xaml
    /// </summary>
    public partial class patient : UserControl
    {
        public patient()
        {
            InitializeComponent();
        }

        public System.Windows.Media.Brush GraphicColour
        {
            get
            {
                return this.ColourPath.Fill;
            }
            set
            {
                this.ColourPath.Fill = value;
            }
        }
    }
}
