/*
 * Save states of a clinical record entry; NotSaved, with value 0, is the default.
 */
namespace TordeNia.Widget.InTray
{
	public enum ClinicalRecordStatus
	{
		NotSaved,
		Saving,
		Awaiting,
		Sent,
		Saved,
	}
}
