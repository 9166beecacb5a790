using System.Windows.Controls;

namespace TordeNia.Widget.InTray.Triage
{
  /// <summary>
  /// Interaction logic for AddNoteView.xaml
  /// </summary>
  public partial class AddNoteView : UserControl
  {
    public AddNoteView()
    {
      // Builds the controls declared in AddNoteView.xaml; no other setup happens here.
      InitializeComponent();
    }
  }
}
