/*
 * View model that exposes a single help link taken from the injected settings.
 */
namespace TordeNia.Widget.MessagingWindow;

internal class PatientNotInConnectViewModel : Common.ViewModels.ViewModelBase,
    IPatientNotInConnectViewModel
{
    private readonly ISettingsProvider _settingsProvider;

    public PatientNotInConnectViewModel(ISettingsProvider settingsProvider)
    {
        _settingsProvider = settingsProvider;
    }

    /// <summary>
    /// This is read on every access, so it is not cached here.
    /// </summary>
    public string HelpUrl => _settingsProvider.BuddyHelpUrl;
}
