/*
 * Code-behind for the SMS consent view; it only loads its XAML-defined content when constructed.
 */
using TordeNia.Widget.MessagingWindow;
using System.Windows.Controls;

namespace TordeNia.Widget.MessagingWindow
{
    public partial class ConnectSmsConsentView : UserControl
    {
        public ConnectSmsConsentView()
        {
            InitializeComponent();
        }
    }
}
