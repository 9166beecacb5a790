using TordeNia.ClinicalSystems;
using TordeNia.Common;
using TordeNia.Widget.ClinicalSystems;

namespace TordeNia.Widget.MessagingWindow
{
    public class AddAttachmentToPatientRecordViewModel: YesNoViewModelBase
    {
        public AddAttachmentToPatientRecordViewModel() { }
    }
}
