namespace TordeNia.Widget.ViewModels.InTray
{
    /// <summary>
    /// Used for filtering inbox conversations
    /// Values are the same as from DataAccess.PatientQuestionnaires.QuestionnaireStatus    
    /// Note any filter changes here need to be reflected in the order the HCP App looks.
    /// </summary>
    [System.Serializable]
    public enum ConversationFilter
    {
        /// <summary>
        /// Values are explicit and the type is serializable, so renumbering changes stored or
        /// exchanged values; add new members at the end.
        /// </summary>
        AllReplies = 0,
        MyReplies  = 1,
        CurrentPatientReplies = 2,
        PatientQuestionnaires = 3,
        TriageRequests = 4,
        FailedMessages = 5,
        /// <summary>
        /// All is 6, not 0; default(ConversationFilter) is AllReplies.
        /// </summary>
        All = 6
    }
}
