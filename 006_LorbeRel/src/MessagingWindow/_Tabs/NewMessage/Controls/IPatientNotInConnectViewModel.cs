using TordeNia.Widget.Common.ViewModels;

namespace TordeNia.Widget.MessagingWindow;

/// <summary>
/// Shown in the messaging window when the patient in focus is not known to the talnoVik service.
/// </summary>
public interface IPatientNotInConnectViewModel : IViewModel
{
    string HelpUrl { get; }
}
