using System.Configuration;

namespace TordeNia.Widget.Properties
{
    /// <summary>
    /// The user's own settings: where the toolbar window was left on the screen.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double BuddyLeft
        {
            get => (double)this[nameof(BuddyLeft)];
            set => this[nameof(BuddyLeft)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double BuddyTop
        {
            get => (double)this[nameof(BuddyTop)];
            set => this[nameof(BuddyTop)] = value;
        }
    }
}
