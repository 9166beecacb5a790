/*
 * Code-behind that only loads the about view's XAML layout.
 */
using System.Windows.Controls;

namespace TordeNia.Widget.Maintenance;

public partial class AboutView : UserControl
{
    public AboutView()
    {
        InitializeComponent();
    }
}
