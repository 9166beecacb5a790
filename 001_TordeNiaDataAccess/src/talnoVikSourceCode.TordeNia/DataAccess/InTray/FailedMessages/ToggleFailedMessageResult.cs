/*
 * Carries only a success flag and has no JSON key attributes.
 */
namespace TordeNia.DataAccess.InTray.FailedMessages
{
    public class ToggleFailedMessageResult
    {
        public bool Succeeded { get; set; }
    }
}
