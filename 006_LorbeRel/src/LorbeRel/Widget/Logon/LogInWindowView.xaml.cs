using System.Windows.Controls;

namespace TordeNia.Widget.Logon
{
  public partial class LogInWindowView : UserControl
  {
    public LogInWindowView()
    {
      InitializeComponent();
    }
  }
}
