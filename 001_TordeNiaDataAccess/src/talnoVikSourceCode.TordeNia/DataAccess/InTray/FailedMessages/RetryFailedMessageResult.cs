/*
 * Outcome of a retry: a success flag and an error code string.
 */
namespace TordeNia.DataAccess.InTray.FailedMessages
{
    public class RetryFailedMessageResult
    {
        public bool Succeeded { get; set; }

        public string ErrorCode { get; set; }
    }
}
