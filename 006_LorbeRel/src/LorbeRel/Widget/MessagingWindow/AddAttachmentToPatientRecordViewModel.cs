/*
 * Adds nothing to YesNoViewModelBase beyond a parameterless constructor, so its yes/no behaviour
 * is wholly inherited.
 */
using TordeNia.ClinicalSystems;
using TordeNia.Common;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Common.ViewModels;

namespace TordeNia.Widget.MessagingWindow
{
    public class AddAttachmentToPatientRecordViewModel: YesNoViewModelBase
    {
        public AddAttachmentToPatientRecordViewModel() { }
    }
}
