using System.Configuration;

namespace TordeNia.Widget.Properties
{
    /// <summary>
    /// The user's own settings: where the toolbar window was left on the screen (none yet: it goes to its default place).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("NaN")]
        public double BuddyLeft
        {
            get => (double)this[nameof(BuddyLeft)];
            set => this[nameof(BuddyLeft)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("NaN")]
        public double BuddyTop
        {
            get => (double)this[nameof(BuddyTop)];
            set => this[nameof(BuddyTop)] = value;
        }
    }
}
