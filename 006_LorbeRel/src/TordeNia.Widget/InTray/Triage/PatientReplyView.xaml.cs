/*
 * Code-behind for a view that loads its XAML and, on an upload-attachment click, opens the clicked
 * button's context menu placed against this whole view.
 */
using System.Windows;
using System.Windows.Controls;
using TordeNia.Widget.Common;

namespace TordeNia.Widget.InTray.Triage
{
  /// <summary>
  /// Interaction logic for PatientReplyView.xaml
  /// </summary>
  public partial class PatientReplyView : UserControl
  {
    public PatientReplyView()
    {
      InitializeComponent();
    }
    
    private void UploadAttachmentButton_Click(object sender, RoutedEventArgs e)
    {
      // The sender is cast directly to Button, so this handler must only be wired to a Button that
      // has a ContextMenu.
      var cm = ((Button)sender).ContextMenu;
      cm.IsOpen = true;
      cm.PlacementTarget = this;
    }
  }
}
