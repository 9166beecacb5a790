/*
 * Pairs an error number with its message in an immutable value, and keeps a shared fallback
 * numbered 99999 for errors without their own entry.
 */
namespace TordeNia.Widget.MessageDialogs
{

    public readonly struct BuddyErrorMessage
    {
        public BuddyErrorMessage(int errorNo, string message)
        {
            ErrorNo = errorNo;
            Message = message;
        }
        public int ErrorNo { get; }
        public string Message { get; }

        public static BuddyErrorMessage UnknownBuddyError { get; } = new BuddyErrorMessage(99999,
            "Unknown Buddy Error. Please contact support");
    }
}
