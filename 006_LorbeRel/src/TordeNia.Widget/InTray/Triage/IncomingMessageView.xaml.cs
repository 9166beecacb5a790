/*
 * Code-behind for a received-message view that only loads its XAML, plus a view model for incoming
 * messages. The view model holds an author string and an attachment collection, and always reports
 * Recipient as its author type.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.Common.Localisation;
using TordeNia.Widget.ViewModels.InTray.Triage;

namespace TordeNia.Widget.InTray.Triage
{
  public partial class IncomingMessageView : UserControl
  {
    public IncomingMessageView()
    {
      InitializeComponent();
    }
  }

  public class IncomingMessageViewModel : MessageViewModel
  {
    private bool _isReadMessage;

    public IncomingMessageViewModel()
    {
    }

    public string Author { get; set; }

    public ObservableCollection<IAttachmentViewModel> Attachments { get; set; }

    public override MessageAuthorType AuthorType => MessageAuthorType.Recipient;
  }
}
