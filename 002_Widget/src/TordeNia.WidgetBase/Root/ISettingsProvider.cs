/*
 * Read-only configuration for the widget: service hosts and help URLs, attachment limits, clinical
 * filing codes and descriptions, token and polling timings, working hours, low-screen thresholds,
 * and greeting and signature text. ShowMessagePreview is the only member with a setter, so it
 * alone can be changed through this interface.
 */
using System;

namespace TordeNia.Widget
{
    public interface ISettingsProvider
    {
        string ConnectHost { get; }
        string ConnectWebHost { get; }
        string NHSApiHost { get; }
        string NHSPublicHost { get; }
        string CampaignsUrl { get; }
        string AllowedAttachmentFileTypeFilter { get; }
        /// <summary>
        /// The attachment limit is offered in both megabytes and bytes; callers may read either, so
        /// an implementation has to keep the two in step.
        /// </summary>
        long MaxAttachmentSizeInMb { get; }
        long MaxAttachmentSizeInBytes { get; }
        string SmsSnomedFilingCode { get; }
        string SmsFilingDescription { get; }
        string SmsNewMessageFilingDescription { get; }
        string EmailNewMessageFilingDescription { get; }
        string ClinicianEmailNewMessageFilingDescription { get; }
        string EmisCulture { get;  }
        /// <summary>
        /// Token timings are whole minutes held as long, not TimeSpan values.
        /// </summary>
        long TokenExpiryWindowMinutes { get; }
        long TokenCheckPeriodInMinutes { get; }
        /// <summary>
        /// Seconds, unlike the minute-based token settings above.
        /// </summary>
        long IntrayPollingIntervalSeconds { get; }
        TimeSpan SystmOneSavingTimeout { get; }
        string MessageUrlExample { get; }
        string SelfbookUrlExample { get; }
        TimeSpan ClincalSystemPollInterval { get; }
        string InstallerHostName { get; }
        bool IsAutoUpdateDisabled { get; }
        string  Environment { get; }
        string LoginHelpUrl { get; }
        string NHSMailLoginUrl { get; }
        string ForgotPasswordUrl { get; }
        string BuddyHelpUrl { get; }
        string PatientListUrl { get; }
        string NHSServiceFinderUrl { get; }
        string VariableFieldsHelpUrl { get; }
        string DiagnosticsScreenHelpEmailId { get; }
        int IllusionSystemCommunicationPort { get; }
        string UserProfileUrl { get; }
        TimeSpan WorkingHoursStartTime { get; }
        TimeSpan WorkingHoursEndTime { get; }
        int LowScreenWidth { get; }
        int LowScreenHeight { get; }
        double LowScreenScale { get; }
        string PatientQuestionnaireHelpUrl { get; }
        bool IsUserSignatureEnabled { get; }
        string UserSignatureText { get; }
        string MessageGreetingsTextForMinor { get; }
        string MessageGreetingsTextWithoutTitle { get; }
        string MessageGreetingsText { get; }
        string CollapsedCategories { get; }
        bool ShowMessagePreview { get; set; }
        /// <summary>
        /// A string, unlike the bool flags here, so callers must parse it before use.
        /// </summary>
        string DarkModeEnabled { get; }
    }
}
