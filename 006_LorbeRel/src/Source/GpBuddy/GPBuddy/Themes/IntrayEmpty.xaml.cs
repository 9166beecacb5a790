/*
 * Exposes the graphic's colour, and an indicator's visibility and colour, as properties that read
 * and write ColourPath and MessagesTodo directly.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace TordeNia.Widget.Themes
{
    /// <summary>
    /// Interaction logic for IntrayEmpty.xaml
    /// </summary>
    public partial class IntrayEmpty : UserControl
    {
        public IntrayEmpty()
        {
            InitializeComponent();
        }

        public Brush GraphicColour
        {
            get { return ColourPath.Fill; }
            set { ColourPath.Fill = value; }
        }

        public bool MessagesIndicated
        {
            get
            {
                return MessagesTodo.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                // Hidden, not Collapsed, keeps the indicator's layout space. The getter treats any
                // state other than Visible as false.
                if (value) MessagesTodo.Visibility = System.Windows.Visibility.Visible;
                else MessagesTodo.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        public Brush MessagesTodoColour
        {
            get { return MessagesTodo.Fill; }
            set { MessagesTodo.Fill = value; }
        }
    }
}
