/*
 * Code-behind for a sent-message view that only loads its XAML, plus a view model for outgoing
 * messages that always reports Sender as its author type. SetDeliveryStatus turns a raw delivery
 * status string and the message times into localised display text and a failure flag. Both of
 * those properties raise change notifications through SetProperty.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.Common.Localisation;
using TordeNia.Widget.ViewModels.InTray.Triage;

namespace TordeNia.Widget.InTray.Triage
{
  public partial class OutgoingMessageView : UserControl
  {
    public OutgoingMessageView()
    {
      InitializeComponent();
    }
  }

  public class OutgoingMessageViewModel : MessageViewModel
  {
    private const string DeliveredStatus = "delivered";
    private const string ScheduledStatus = "scheduled";
    private const string FailedStatus = "failed";
    private const string ExpiredStatus = "expired";

    private bool _isFailed;
    private string _deliveryStatusText;

    public OutgoingMessageViewModel()
    {
    }

    public string Author { get; set; }

    public override MessageAuthorType AuthorType => MessageAuthorType.Sender;

    public string DeliveryStatusText
    {
      get => _deliveryStatusText;
      private set => this.SetProperty(ref _deliveryStatusText, value);
    }

    public ObservableCollection<IAttachmentViewModel> Attachments { get; set; }

    public bool IsFailed
    {
      get => _isFailed;
      private set => this.SetProperty(ref _isFailed, value);
    }

    /// <summary>
    /// Matching is exact and case-sensitive against the four constants, so "Delivered" or "FAILED"
    /// falls through to the default branch.
    /// </summary>
    public void SetDeliveryStatus(string deliveryStatus, DateTime messageDateTime, DateTime? deliveryTime)
    {
      switch (deliveryStatus)
      {
        case DeliveredStatus:
          // With a delivery time, the text is the localised "Sent" string followed by that time in
          // DateTime's default format; without one, a fixed localised sentence is used.
          DeliveryStatusText = deliveryTime.HasValue ? $@"{LocalisedStrings.GetString("Sent")} {deliveryTime.Value}" : LocalisedStrings.GetString("YourMessageHasBeenSent");
          break;
        case ScheduledStatus:
          DeliveryStatusText = $@"{LocalisedStrings.GetString("Scheduled")} {messageDateTime}";
          break;
        case FailedStatus:
          DeliveryStatusText = $@"{LocalisedStrings.GetString("Failed")} {messageDateTime}";
          // Failed and expired both set IsFailed, and no branch in this method sets it back to
          // false.
          IsFailed = true;
          break;
        case ExpiredStatus:
          DeliveryStatusText = $@"{LocalisedStrings.GetString("Expired")} {messageDateTime}";
          IsFailed = true;
          break;
        default:
          // A null status shows the localised "Unknown". Any other unmatched string fills
          // DeliveryStatusFormat with the message time as argument 0 and the raw status as
          // argument 1, so "pending" is shown as-is inside that format.
          DeliveryStatusText = deliveryStatus == null
            ? LocalisedStrings.GetString("Unknown")
            : string.Format(LocalisedStrings.GetString("DeliveryStatusFormat"), messageDateTime, deliveryStatus);
          break;
      }
    }
  }
}
