/*
 * Exposes application configuration to the rest of the program, mostly by reading named app
 * settings through ConfigurationManagerWrapper. Host names and the attachment limits are read once
 * when the object is built, while the other expression-bodied and getter properties read the
 * setting again on every access, so later changes to the configuration reach them. Properties
 * keyed by SettingType are read through GetOrFillSetting, and their setters write the value's text
 * and save the configuration straight away. The auto-update flag comes from the machine registry
 * instead. LoadSettings runs MigrateSettings and records in SettingsLoaded whether that completed
 * without a configuration error.
 */
namespace TordeNia.Widget
{
    using System;
    using System.Configuration;
    using System.Diagnostics.CodeAnalysis;
    using Common.Extensions;
    using Maintenance;
    using Microsoft.Win32;

    [ExcludeFromCodeCoverage]
    public class SettingsManager : ISettingsManager, ISettingsProvider
    {
        /// <summary>
        /// Declared as long so that MaxAttachmentSizeInBytes multiplies in 64-bit arithmetic rather
        /// than int arithmetic.
        /// </summary>
        private const long BytesPerMb = 1024 * 1024; // 1 MB = 1024 x 1024 Bytes

        /// <summary>
        /// Auto-property initializers like this one run once, during construction, so a later
        /// change to the setting is not seen by this instance.
        /// </summary>
        public string ConnectHost { get; } = ConfigurationManagerWrapper.AppSetting("ConnectHost");

        public string ConnectWebHost { get; } = ConfigurationManagerWrapper.AppSetting("ConnectWebHost");

        public string NHSApiHost { get; } = ConfigurationManagerWrapper.AppSetting("NHSApiHost");

        public string NHSPublicHost { get; } = ConfigurationManagerWrapper.AppSetting("NHSPublicHost");

        public string CampaignsUrl { get; } = ConfigurationManagerWrapper.AppSetting("CampaignsUrl");

        public string AllowedAttachmentFileTypeFilter { get; } = ConfigurationManagerWrapper.AppSetting("AllowedAttachmentFileTypeFilter");

        /// <summary>
        /// Parsed at construction, so a value that is not a whole number within Int32 range makes
        /// int.Parse throw and the constructor fails. The parsed int is widened to long.
        /// </summary>
        public long MaxAttachmentSizeInMb { get; } = int.Parse(ConfigurationManagerWrapper.AppSetting("MaxAttachmentSizeInMB"));

        /// <summary>
        /// Derived on each read rather than stored. For example, a setting of 10 gives 10 ×
        /// 1,048,576 = 10,485,760 bytes.
        /// </summary>
        public long MaxAttachmentSizeInBytes => this.MaxAttachmentSizeInMb * BytesPerMb;

        public string SmsSnomedFilingCode => ConfigurationManagerWrapper.AppSetting("SmsSnomedFilingCode");

        public string SmsFilingDescription => ConfigurationManagerWrapper.AppSetting("SmsFilingDescription");

        public string SmsNewMessageFilingDescription => ConfigurationManagerWrapper.AppSetting("SmsNewMessageFilingDescription");

        public string EmailNewMessageFilingDescription => ConfigurationManagerWrapper.AppSetting("EmailNewMessageFilingDescription");

        public string ClinicianEmailNewMessageFilingDescription => ConfigurationManagerWrapper.AppSetting("ClinicianEmailNewMessageFilingDescription");

        public string EmisCulture => ConfigurationManagerWrapper.AppSetting("Culture");

        /// <summary>
        /// Declared long but parsed with int.Parse, so the configured value must fit in Int32. It
        /// is reparsed on every access.
        /// </summary>
        public long TokenExpiryWindowMinutes => int.Parse(ConfigurationManagerWrapper.AppSetting("TokenExpiryWindowMinutes"));

        public long TokenCheckPeriodInMinutes
        {
            get { return int.Parse(ConfigurationManagerWrapper.AppSetting("TokenCheckPeriodInMinutes")); }
        }

        public long IntrayPollingIntervalSeconds => int.Parse(ConfigurationManagerWrapper.AppSetting("IntrayPollingIntervalSeconds"));

        /// <summary>
        /// The setting is a count of seconds. For example, "30" yields a 30-second TimeSpan.
        /// </summary>
        public TimeSpan SystmOneSavingTimeout => TimeSpan.FromSeconds(int.Parse(ConfigurationManagerWrapper.AppSetting("SystmOneSavingTimeout")));

        public string MessageUrlExample => ConfigurationManagerWrapper.AppSetting("MessageUrlExample");

        public string SelfbookUrlExample => ConfigurationManagerWrapper.AppSetting("SelfbookUrlExample");

        /// <summary>
        /// The property name and the setting key are spelled differently, and the lookup uses the
        /// key "ClinicalSystemPollInterval".
        /// </summary>
        public TimeSpan ClincalSystemPollInterval
        {
            // Unlike SystmOneSavingTimeout, this value is in milliseconds. For example, "5000"
            // yields 5 seconds.
            get { return TimeSpan.FromMilliseconds(int.Parse(ConfigurationManagerWrapper.AppSetting("ClinicalSystemPollInterval"))); }
        }

        public string InstallerHostName => ConfigurationManagerWrapper.AppSetting("InstallerHostName");

        /// <summary>
        /// Auto-update counts as disabled only when the registry value exists and equals 1. A
        /// missing key or value, 0, or any other integer means it is not disabled.
        /// </summary>
        public bool IsAutoUpdateDisabled
        {
            get
            {
                var registrySetting = this.GetRegistrySetting("TordeNiaAutoUpdate");
                if (registrySetting != null)
                {
                    // The unboxing cast expects the registry value to be stored as a DWORD (boxed
                    // int). A value of any other registry type would make this cast throw
                    // InvalidCastException.
                    return (int)registrySetting == 1;
                }
                else
                {
                    return false;
                }
            }
        }

        public string Environment => ConfigurationManagerWrapper.AppSetting("Environment");

        /// <summary>
        /// Unlike most settings here, DeviceId can be written. The setter persists the
        /// configuration at once, so the new id survives a restart without a separate save.
        /// </summary>
        public string DeviceId
        {
            get
            {
                return ConfigurationManagerWrapper.AppSetting("DeviceId");
            }

            set
            {
                ConfigurationManagerWrapper.SetAppSetting("DeviceId", value);
                ConfigurationManagerWrapper.Save();
            }
        }

        public string LoginHelpUrl => ConfigurationManagerWrapper.AppSetting("LoginHelpUrl");

        public string NHSMailLoginUrl => ConfigurationManagerWrapper.AppSetting("NHSMailLoginUrl");

        public string ForgotPasswordUrl => ConfigurationManagerWrapper.AppSetting("ForgotPasswordUrl");

        public string BuddyHelpUrl => ConfigurationManagerWrapper.AppSetting("BuddyHelpUrl");

        public string PatientListUrl => ConfigurationManagerWrapper.AppSetting("PatientListUrl");

        public string NHSServiceFinderUrl => ConfigurationManagerWrapper.AppSetting("NHSServiceFinderUrl");

        public string VariableFieldsHelpUrl => ConfigurationManagerWrapper.AppSetting("VariableFieldHelpUrl");

        public string DiagnosticsScreenHelpEmailId => ConfigurationManagerWrapper.AppSetting("DiagnosticsScreenHelpEmailId");

        /// <summary>
        /// Parsed on every access. A missing or non-numeric value makes int.Parse throw when the
        /// port is requested.
        /// </summary>
        public int IllusionSystemCommunicationPort => int.Parse(ConfigurationManagerWrapper.AppSetting("IllusionSystemCommunicationPort"));

        public string UserProfileUrl => ConfigurationManagerWrapper.AppSetting("UserProfileUrl");

        /// <summary>
        /// Each SettingType-backed property follows the same pattern. The getter passes
        /// GetOrFillSetting the key named by the enum member together with the value given beside
        /// it. The setter stores value.ToString() under that same key and calls Save immediately.
        /// </summary>
        public bool IsShowBuddyToolbarWithClinicalSystemEnabled
        {
            get
            {
                return this.GetOrFillSetting(SettingType.IsShowBuddyToolbarWithClinicalSystemEnabled, true);
            }

            set
            {
                ConfigurationManagerWrapper.SetAppSetting(SettingType.IsShowBuddyToolbarWithClinicalSystemEnabled.ToString(), value.ToString());
                ConfigurationManagerWrapper.Save();
            }
        }

        public bool IsAutoShowBuddyToolbarEnabled
        {
            get
            {
                return this.GetOrFillSetting(SettingType.IsAutoShowBuddyToolbarEnabled, true);
            }

            set
            {
                ConfigurationManagerWrapper.SetAppSetting(SettingType.IsAutoShowBuddyToolbarEnabled.ToString(), value.ToString());
                ConfigurationManagerWrapper.Save();
            }
        }

        public bool IsShowToolbarWithBuddyStartEnabled
        {
            get
            {
                // The key used is IsShowBuddyToolbarWithBuddyStartEnabled, which differs from this
                // property's own name. Code that looks the setting up by name must use the enum
                // member's text.
                return this.GetOrFillSetting(SettingType.IsShowBuddyToolbarWithBuddyStartEnabled, false);
            }

            set
            {
                ConfigurationManagerWrapper.SetAppSetting(SettingType.IsShowBuddyToolbarWithBuddyStartEnabled.ToString(), value.ToString());
                ConfigurationManagerWrapper.Save();
            }
        }

        public TimeSpan WorkingHoursStartTime
        {
            // The value passed with the key here is 07:00. WorkingHoursEndTime uses 20:20.
            get { return this.GetOrFillSetting(SettingType.WorkingHoursStartTime, new TimeSpan(7, 0, 0)); }
        }

        public TimeSpan WorkingHoursEndTime
        {
            get { return this.GetOrFillSetting(SettingType.WorkingHoursEndTime, new TimeSpan(20, 20, 0)); }
        }

        /// <summary>
        /// LowScreenWidth, LowScreenHeight and LowScreenScale are read-only. They are given with
        /// the values 1200, 720 and 0.7, and none of them has a setter.
        /// </summary>
        public int LowScreenWidth
        {
            get { return this.GetOrFillSetting(SettingType.LowScreenWidth, 1200); }
        }

        public int LowScreenHeight
        {
            get { return this.GetOrFillSetting(SettingType.LowScreenHeight, 720); }
        }

        public double LowScreenScale
        {
            get { return this.GetOrFillSetting(SettingType.LowScreenScale, 0.7); }
        }

        public bool IsUserSignatureEnabled
        {
            get { return this.GetOrFillSetting(SettingType.IsUserSignatureEnabled, false); }
            set
            {
                ConfigurationManagerWrapper.SetAppSetting(SettingType.IsUserSignatureEnabled.ToString(), value.ToString());
                ConfigurationManagerWrapper.Save();
            }
        }

        public string UserSignatureText
        {
            get { return this.GetOrFillSetting(SettingType.UserSignatureText, string.Empty); }
            set
            {
                ConfigurationManagerWrapper.SetAppSetting(SettingType.UserSignatureText.ToString(), value.ToString());
                ConfigurationManagerWrapper.Save();
            }
        }

        public string MessageGreetingsTextForMinor
        {
            get { return this.GetOrFillSetting(SettingType.MessageGreetingsTextForMinor, string.Empty); }
            set
            {
                ConfigurationManagerWrapper.SetAppSetting(SettingType.MessageGreetingsTextForMinor.ToString(), value.ToString());
                ConfigurationManagerWrapper.Save();
            }
        }

        public string MessageGreetingsTextWithoutTitle
        {
            get { return this.GetOrFillSetting(SettingType.MessageGreetingsTextWithoutTitle, string.Empty); }
            set
            {
                ConfigurationManagerWrapper.SetAppSetting(SettingType.MessageGreetingsTextWithoutTitle.ToString(), value.ToString());
                ConfigurationManagerWrapper.Save();
            }
        }

        public string MessageGreetingsText
        {
            get { return this.GetOrFillSetting(SettingType.MessageGreetingsText, string.Empty); }
            set
            {
                ConfigurationManagerWrapper.SetAppSetting(SettingType.MessageGreetingsText.ToString(), value.ToString());
                ConfigurationManagerWrapper.Save();
            }
        }

        public bool IsMessageGreetingsEnabled
        {
            get { return this.GetOrFillSetting(SettingType.IsMessageGreetingsEnabled, false); }
            set
            {
                ConfigurationManagerWrapper.SetAppSetting(SettingType.IsMessageGreetingsEnabled.ToString(), value.ToString());
                ConfigurationManagerWrapper.Save();
            }
        }

        /// <summary>
        /// Held as a single string. Any structure inside it is left to the callers that build and
        /// parse it.
        /// </summary>
        public string CollapsedCategories
        {
            get { return this.GetOrFillSetting(SettingType.CollapsedCategories, string.Empty); }
            set
            {
                ConfigurationManagerWrapper.SetAppSetting(SettingType.CollapsedCategories.ToString(), value.ToString());
                ConfigurationManagerWrapper.Save();
            }
        }

        public string RecentlyUsedTemplates
        {
            get { return this.GetOrFillSetting(SettingType.RecentlyUsedTemplates, string.Empty); }
            set
            {
                ConfigurationManagerWrapper.SetAppSetting(SettingType.RecentlyUsedTemplates.ToString(), value.ToString());
                ConfigurationManagerWrapper.Save();
            }
        }

        public bool IsDesktopNotificationEnabled
        {
            get { return this.GetOrFillSetting(SettingType.IsDesktopNotificationEnabled, false); }
            set
            {
                ConfigurationManagerWrapper.SetAppSetting(SettingType.IsDesktopNotificationEnabled.ToString(), value.ToString());
                ConfigurationManagerWrapper.Save();
            }
        }

        public bool IsNewMessagingButtonShown
        {
            get { return this.GetOrFillSetting(SettingType.IsNewMessagingButtonShown, false); }
            set
            {
                ConfigurationManagerWrapper.SetAppSetting(SettingType.IsNewMessagingButtonShown.ToString(), value.ToString());
                ConfigurationManagerWrapper.Save();
            }
        }

        public bool IsVideoConsultationButtonShown
        {
            get { return this.GetOrFillSetting(SettingType.IsVideoConsultationButtonShown, false); }
            set
            {
                ConfigurationManagerWrapper.SetAppSetting(SettingType.IsVideoConsultationButtonShown.ToString(), value.ToString());
                ConfigurationManagerWrapper.Save();
            }
        }

        public bool IsInboxButtonShown
        {
            get { return this.GetOrFillSetting(SettingType.IsInboxButtonShown, false); }
            set
            {
                ConfigurationManagerWrapper.SetAppSetting(SettingType.IsInboxButtonShown.ToString(), value.ToString());
                ConfigurationManagerWrapper.Save();
            }
        }

        public bool IsEmailButtonShown
        {
            get { return this.GetOrFillSetting(SettingType.IsEmailButtonShown, false); }
            set
            {
                ConfigurationManagerWrapper.SetAppSetting(SettingType.IsEmailButtonShown.ToString(), value.ToString());
                ConfigurationManagerWrapper.Save();
            }
        }

        public bool ShowMessagePreview
        {
            get { return this.GetOrFillSetting(SettingType.ShowMessagePreview, false); }
            set
            {
                ConfigurationManagerWrapper.SetAppSetting(SettingType.ShowMessagePreview.ToString(), value.ToString());
                ConfigurationManagerWrapper.Save();
            }
        }

        /// <summary>
        /// Compares the stored DeviceId with the installer host name after removing every
        /// occurrence of "USERSERVERINFO.". When the id is empty, or differs from that host name,
        /// it clears the logged-in user details and stores the host name as the new id.
        /// </summary>
        public void MigrateSettings()
        {
            // Replace removes the marker wherever it appears, not only at the start. For example,
            // "USERSERVERINFO.PC01" becomes "PC01".
            var newHostName = this.InstallerHostName.Replace("USERSERVERINFO.", string.Empty);
            // Reads the raw setting rather than the DeviceId property. Both use the same key, so
            // the result is identical, but this avoids any confusion with the property's setter.
            var deviceId = ConfigurationManagerWrapper.AppSetting("DeviceId");

            // If it is not, or if the machine name has changed - there should only ever be one of this value
            if (string.IsNullOrWhiteSpace(deviceId) || !string.IsNullOrWhiteSpace(deviceId) && !string.Equals(deviceId, newHostName))
            {
                // Reset all values
                ConfigurationManagerWrapper.SetAppSetting(SettingType.LoggedInUserDetails.ToString(), null);
                // Storing the current host name makes the next run find a matching id and skip the
                // reset. With DeviceId "PC01" and host "PC01" nothing is written. With "PC02" the
                // reset runs. string.Equals compares ordinally, so "pc01" against "PC01" also
                // triggers it.
                ConfigurationManagerWrapper.SetAppSetting("DeviceId", newHostName);
                // A single Save persists both the cleared user details and the new device id
                // together.
                ConfigurationManagerWrapper.Save();
            }
        }

        /// <summary>
        /// Stays false until LoadSettings completes MigrateSettings.
        /// </summary>
        public bool SettingsLoaded { get; private set; }

        /// <summary>
        /// Only ConfigurationErrorsException is caught, which sets SettingsLoaded to false. Any
        /// other exception from MigrateSettings propagates to the caller and leaves SettingsLoaded
        /// at its previous value.
        /// </summary>
        public void LoadSettings()
        {
            try
            {
                MigrateSettings();
                SettingsLoaded = true;
            }
            catch (ConfigurationErrorsException)
            {
                SettingsLoaded = false;
            }
        }

        public string PatientQuestionnaireHelpUrl => ConfigurationManagerWrapper.AppSetting("PatientQuestionnaireHelpUrl");

        /// <summary>
        /// Returned as raw text, not parsed into a bool, so interpreting it is left to the caller.
        /// </summary>
        public string DarkModeEnabled => ConfigurationManagerWrapper.AppSetting("DarkModeEnabled");

        /// <summary>
        /// Returns the named value from the HKLM key, or null when either the key or the value is
        /// absent.
        /// </summary>
        private object GetRegistrySetting(string name)
        {
            // With the 64-bit view no registry redirection applies, so the explicit Wow6432Node
            // path below reaches the 32-bit software area whatever the bitness of the running
            // process.
            RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

            try
            {
                // Opened read-only, since this method only ever reads from the key.
                RegistryKey rk = localKey.OpenSubKey(@"SOFTWARE\Wow6432Node\GPBuddyV2", writable: false);

                // The nested try/finally blocks dispose the subkey before the base key, and both
                // are disposed even when GetValue throws or the method returns early.
                try
                {
                    if (rk == null)
                    {
                        return null;
                    }

                    // RegistryKey.GetValue returns null when no value with this name exists. That
                    // null is passed back unchanged, and IsAutoUpdateDisabled treats it as not
                    // disabled.
                    var autoUpdateValue = rk.GetValue(name);

                    return autoUpdateValue;
                }
                finally
                {
                    rk?.Dispose();
                }
            }
            finally
            {
                localKey?.Dispose();
            }
        }
    }
}
