/*
 * Code-behind for a view whose only work is loading its XAML.
 */
using System.Windows.Controls;

namespace TordeNia.Widget.InTray.Triage
{
  public partial class TriageAssignView : UserControl
  {
    public TriageAssignView()
    {
      InitializeComponent();
    }
  }
}
