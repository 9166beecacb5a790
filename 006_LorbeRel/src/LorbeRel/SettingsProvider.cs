/*
 * Exposes application settings as properties, most passed straight through from the Section object
 * of this partial class and a few converted to bytes or TimeSpan values. Properties with
 * initializers read Section once when the provider is built, while expression-bodied ones read it
 * on every access. Auto-update state comes from the registry instead, and DeviceId is the only
 * setting written back.
 */
using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;
using TordeNia.ClinicalSystems.Tpp;
using TordeNia.Common;

namespace TordeNia.Widget
{
    [ExcludeFromCodeCoverage]
    public partial class SettingsProvider : ISettingsProvider, ISystmOneSettings
    {
        /// <summary>
        /// A binary megabyte, 1024 × 1024 = 1,048,576 bytes.
        /// </summary>
        private const long BytesPerMb = 1024 * 1024;

        public string ConnectHost { get; } = Section.ConnectionBaseUrl;
        public string CampaignsUrl { get; } = Section.CampaignBaseUrl;
        public string AllowedAttachmentFileTypeFilter { get; } = Section.AllowedAttachmentFileTypeFilter;
        public long MaxAttachmentSizeInMb { get; } = Section.MaxAttachmentSizeInMB;
        /// <summary>
        /// Built from the value captured at construction, e.g. 5 MB gives 5 × 1,048,576 = 5,242,880
        /// bytes.
        /// </summary>
        public long MaxAttachmentSizeInBytes => MaxAttachmentSizeInMb * BytesPerMb;

        public string SmsSnomedFilingCode => Section.SmsSnomedFilingCode;
        public string SmsRead2FilingCode => Section.SmsRead2FilingCode;
        public string SmsFilingDescription => Section.SmsFilingDescription;
        public int InTrayPageLimit => Section.InTrayPageLimit;
        public string SmtpHost => Section.SmtpHost;
        public int SmtpPort => Section.SmtpPort;
        public string EmisCulture => Section.EmisCulture;
        public long TokenExpiryWindowMinutes => Section.TokenExpiryWindowMinutes;
        public long TokenCheckPeriodInMinutes => Section.TokenCheckPeriodInMinutes;
        public string EmailSubjectPrefix => Section.EmailSubjectPrefix;
        public long IntrayPollingIntervalSeconds => Section.IntrayPollingIntervalSeconds;

        /// <summary>
        /// Seconds from configuration become a TimeSpan, e.g. 30 gives 00:00:30.
        /// </summary>
        public TimeSpan SystmOneSavingTimeout => TimeSpan.FromSeconds(Section.TppPatientSaveTimeout);

        public string PatientVideoUrlExample => Section.PatientVideoUrlExample;

        public TimeSpan ClincalSystemPollInterval => TimeSpan.FromSeconds(Section.PollPeriodSecs);
        public string InstallerHostName => Section.InstallerHostName;
        public bool IsAutoUpdateDisabled
        {
            get
            {
                // The 64-bit view of HKLM is opened explicitly so the same key is read whether the
                // process runs as 32-bit or 64-bit; the subkey is opened read-only.
                using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var alnelixRegKey = localMachine.OpenSubKey(RegistryConstants.LocalMachineAlnelixRegistryKey, false))
                {
                    // A missing subkey gives null here, so the property reports false; it is true
                    // only when the value exists and equals the disabled constant.
                    var autoUpdateValue = alnelixRegKey?.GetValue(RegistryConstants.AutoUpdateRegSettingsName);
                    return autoUpdateValue != null && (string)autoUpdateValue == RegistryConstants.AutoUpdateRegSettingsDisabledValue;
                }
            }
        }
        public string Environment => Section.Environment;

        public string DeviceId
        {
            get
            {
                return Section.DeviceId;
            }
            set
            {
                // Save follows the assignment so the new device ID is what gets persisted.
                Section.DeviceId = value;
                Section.Save();
            }
        }

        public string LoginHelpUrl => Section.LoginHelpUrl;
        public string ForgotPasswordUrl => Section.ForgotPasswordUrl;
        public string BuddyHelpUrl => Section.BuddyHelpUrl;
        public string DiagnosticsScreenHelpEmailId => Section.DiagnosticsScreenHelpEmailId;

    }
}
