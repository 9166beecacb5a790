/*
 * A pub/sub event that carries a clinical records system type, which is set once in the
 * constructor, and hands its sender to the PubSubEvent base.
 */
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.TargetSystems;

namespace TordeNia.Widget.BuddyCommon;

public class ClinicalRecordsSystemTypeChangedEvent : PubSubEvent
{
    public ClinicalRecordsSystemTypeChangedEvent(object sender, ClinicalRecordsSystemType clinicalRecordsSystemType) : base(
        sender)
    {
        ClinicalRecordsSystemType = clinicalRecordsSystemType;
    }

    public ClinicalRecordsSystemType ClinicalRecordsSystemType { get; }
}
