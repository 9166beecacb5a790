/*
 * User control that shows a wait message set by its constructor.
 */
using System.Windows.Controls;

namespace TordeNia.Widget.Common
{
    public partial class WaitView : UserControl
    {
        public WaitView(string message)
        {
            InitializeComponent();
            MessageTextBox.Text = message;
        }
    }
}
