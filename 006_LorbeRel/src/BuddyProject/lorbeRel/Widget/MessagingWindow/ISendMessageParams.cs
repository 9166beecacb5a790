namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// What a messaging window sends: each window (message, clinician email, video invite) has its own parameters
    /// with the patient they are for.
    /// </summary>
    public interface ISendMessageParams
    {
        string PatientClinicalSystemId { get; set; }
        string PatientId { get; set; }
        string PatientNameAgeGender { get; set; }
    }
}
