namespace TordeNia.Widget.Maintenance
{
    /// <summary>
    /// Of the three toolbar flags below, the first one enabled takes effect. Each later flag
    /// applies only while every flag before it is disabled.
    /// </summary>
    public interface ISettingsManager : ISettingsProvider
    {
        /// <summary>
        /// if this is enabled then...
        /// 1) the toolbar is always open with a clinical system, if the rui is down then the toolbar won't be shown and will retry automatically in the background
        /// 2) when the toolbar is shown it will automatically resize to the correct width every x intervals (to keep up with the clinical system) (if the rui is down then the toolbar won't be shown and will retry automatically in the background)
        /// 3) when the buddy applicationn is started (without a clinical system) or when a clinical system is started then the toolbar will open automatically if the rui is running, the toolbar will pin to the clinical system if it is running (if the rui is down then the toolbar won't be shown and will retry automatically in the background)
        /// 4) if a doctor is logged in and the rui process stops/dies then log the user out
        /// </summary>
        bool IsShowBuddyToolbarWithClinicalSystemEnabled { get; set; }

        /// <summary>
        /// if this is enabled and IsShowBuddyToolbarWithClinicalSystemEnabled is disabled then when the ui is hidden with the keyboard shortcut (ctrl+shift+b) then it will continue check the ui every few seconds, once it comes back online then it will reopen the toolbar with the clinical system
        /// missing features - NOTE they are not necessary, when the toolbar is started again then the width will be set again and the patient lookup will be restored
        /// 1) when the toolbar is shown it will automatically resize to the correct width every x intervals (to keep up with the clinical system)
        /// </summary>
        bool IsAutoShowBuddyToolbarEnabled { get; set; }

        /// <summary>
        /// if this is enabled and IsShowBuddyToolbarWithClinicalSystemEnabled is disabled and IsAutoShowBuddyToolbarEnabled is disabled, when the buddy applicationn is started (without a clinical system start/patient
        /// selected) or when a clinical system is started then the toolbar will open automatically if the rui is running (if the rui is down then the toolbar won't be shown and won't retry)
        /// </summary>
        bool IsShowToolbarWithBuddyStartEnabled { get; set; }
        string DeviceId { get; set; }
        bool IsUserSignatureEnabled { get; set; }
        string UserSignatureText { get; set; }
        bool IsMessageGreetingsEnabled { get; set; }
        string MessageGreetingsText { get; set; }
        string MessageGreetingsTextForMinor { get; set; }
        string MessageGreetingsTextWithoutTitle { get; set; }
        /// <summary>
        /// Both are plain strings even though the names are plural, so any list they hold is
        /// encoded by the caller and written back as a whole value.
        /// </summary>
        string CollapsedCategories { get; set; }
        string RecentlyUsedTemplates { get; set; }
        bool IsDesktopNotificationEnabled { get; set; }
        bool IsNewMessagingButtonShown { get; set; }
        bool IsVideoConsultationButtonShown { get; set; }
        bool IsInboxButtonShown { get; set; }
        bool IsEmailButtonShown { get; set; }
        /// <summary>
        /// Migration and loading are separate calls and this interface fixes no order between them,
        /// so the caller decides whether migration runs before LoadSettings.
        /// </summary>
        void MigrateSettings();
        /// <summary>
        /// Get-only here, so callers can check whether settings are loaded but cannot mark them as
        /// loaded.
        /// </summary>
        bool SettingsLoaded { get; }
        void LoadSettings();
    }
}
