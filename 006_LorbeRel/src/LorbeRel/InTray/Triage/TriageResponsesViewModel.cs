/*
 * Presents a triage item and its attachments as a message and derives a display label from the
 * triage topic; AuthorType is unsupported.
 */
using TordeNia.Common;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.DataAccess.InTray.Triage;
using TordeNia.Widget.ViewModels.InTray.Triage;
using System;
using System.Collections.ObjectModel;

namespace TordeNia.Widget.InTray.Triage
{
    public class TriageResponsesViewModel : MessageViewModel
    {
        public TriageDetailItem Triage { get; set; }
        public ObservableCollection<IAttachmentViewModel> Attachments { get; set; }

        public string RequestType
        {
            get
            {
                 // For the topic "e-Consult Request" with request type "Medication", this yields "
                 // /  Consultation type: Medication"; any other topic is returned unchanged.
                 // Triage must be set before this property is read.
                 if (Triage.Triage.Topic == "e-Consult Request")
                    return $"  /  Consultation type: {Triage.Triage.RequestType}";

                return Triage.Triage.Topic;
            }
        }

        public override MessageAuthorType AuthorType
        {
            get { throw new NotSupportedException(); }
        }
    }
}
