/*
 * Dialog message kinds numbered 1 to 4, so default(DisplayMessageType), which is 0, matches no
 * member.
 */
namespace TordeNia.Widget.MessageDialogs
{
    public enum DisplayMessageType
    {
        Information = 1,
        Success     = 2,
        Warning     = 3,
        Critical    = 4
    }   
}
