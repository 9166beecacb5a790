namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// An entry of the self-book clinician list: a clinician or a category of clinicians.
    /// </summary>
    public interface IClinicianSearch
    {
    }
}
