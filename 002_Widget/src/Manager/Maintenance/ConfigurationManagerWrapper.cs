/*
 * Opens the executable's configuration once, on first use, and shares that one object among all
 * calls. Changes made by SetAppSetting are seen by AppSetting at once but reach the file only when
 * Save runs.
 */
using System;
using System.Configuration;

namespace TordeNia.Widget.Common.Extensions
{
    /// <summary>
    /// The appSettings of the application's configuration file: read, changed in memory, and saved.
    /// </summary>
    public static class ConfigurationManagerWrapper
    {
        private static readonly Lazy<Configuration> Configuration =
            new Lazy<Configuration>(() => ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None));

        public static string AppSetting(string key)
        {
            // A missing key gives null.
            return Configuration.Value.AppSettings.Settings[key]?.Value;
        }

        public static void SetAppSetting(string key, string value)
        {
            var settings = Configuration.Value.AppSettings.Settings;
            if (settings[key] == null)
            {
                settings.Add(key, value);
            }
            else
            {
                settings[key].Value = value;
            }
        }

        public static void Save()
        {
            Configuration.Value.Save(ConfigurationSaveMode.Modified);
            // Refreshing the section makes later ConfigurationManager reads see the saved values.
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
