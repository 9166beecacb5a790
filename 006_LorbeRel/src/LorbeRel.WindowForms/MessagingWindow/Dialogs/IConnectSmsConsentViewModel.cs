using TordeNia.Widget.Common;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// Asks for the patient's consent to messages before the first one is sent: Confirmed when it is given,
    /// Canceled when the patient is skipped.
    /// </summary>
    public interface IConnectSmsConsentViewModel : IYesNoViewModel
    {
        string HelpUrl { get; }
    }
}
