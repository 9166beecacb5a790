/*
 * Names the settings whose enum names serve as appSettings keys: GetOrFillSetting looks each one
 * up by its ToString.
 */
namespace TordeNia.Widget.Maintenance
{
    /// <summary>
    /// The user settings kept in the application's configuration, by key.
    /// </summary>
    public enum SettingType
    {
        /// <summary>
        /// Renaming any member changes its key. A value saved under the old name is then no longer
        /// found, and the default is stored again.
        /// </summary>
        IsShowBuddyToolbarWithClinicalSystemEnabled,
        IsAutoShowBuddyToolbarEnabled,
        IsShowBuddyToolbarWithBuddyStartEnabled,
        WorkingHoursStartTime,
        WorkingHoursEndTime,
        LowScreenWidth,
        LowScreenHeight,
        LowScreenScale,
        IsUserSignatureEnabled,
        UserSignatureText,
        MessageGreetingsTextForMinor,
        MessageGreetingsTextWithoutTitle,
        MessageGreetingsText,
        IsMessageGreetingsEnabled,
        CollapsedCategories,
        RecentlyUsedTemplates,
        IsDesktopNotificationEnabled,
        IsNewMessagingButtonShown,
        IsVideoConsultationButtonShown,
        IsInboxButtonShown,
        IsEmailButtonShown,
        ShowMessagePreview,
        LoggedInUserDetails
    }
}
