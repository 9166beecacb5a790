/*
 * Filter choices for conversation type: messages, patient questionnaires, or All.
 */
namespace TordeNia.DataAccess.InTray
{
    public enum ConversationTypeFilter
    {
        Messages,
        PatientQuestionnaires,
        All
    }
}
