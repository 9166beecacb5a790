using System.ComponentModel;
using TordeNia.Widget.Maintenance;

namespace TordeNia.Widget.Common.Extensions
{
    public static class SettingsExtensions
    {
        /// <summary>
        /// The setting's value; when it is not set yet, the default is filled in and returned.
        /// </summary>
        public static T GetOrFillSetting<T>(this ISettingsProvider settings, SettingType setting, T defaultValue)
        {
            var converter = TypeDescriptor.GetConverter(typeof(T));
            var value = ConfigurationManagerWrapper.AppSetting(setting.ToString());
            if (string.IsNullOrEmpty(value))
            {
                ConfigurationManagerWrapper.SetAppSetting(setting.ToString(), converter.ConvertToInvariantString(defaultValue));
                return defaultValue;
            }

            return (T)converter.ConvertFromInvariantString(value);
        }
    }
}
