/*
 * Checks SettingsManager against app settings written through ConfigurationManagerWrapper. With an
 * empty DeviceId, LoadSettings marks the settings loaded, takes the installer host name as the
 * device id and removes the signed-in user. PatientListUrl plus the patient-list path constant
 * gives the local patient-list address, which differs from the help URL.
 */
using TordeNia.Tests.Hosts;
using TordeNia.Widget;
using TordeNia.Widget.Common.Extensions;
using TordeNia.Widget.Maintenance;
using Xunit;

namespace TordeNia.Tests.Settings
{
    // the settings file is shared with the tests that point the settings at the stand-ins
    [Collection(HostsCollection.Name)]
    public class LoadSettingsTests
    {
        [Fact]
        public void SettingsLoadedAtStartOnANewDeviceTakeItsIdAndForgetTheSignedInUser()
        {
            // The empty DeviceId makes this a new device, and the user name is stored first so
            // that its removal by LoadSettings can be seen.
            ConfigurationManagerWrapper.SetAppSetting("DeviceId", string.Empty);
            ConfigurationManagerWrapper.SetAppSetting(SettingType.LoggedInUserDetails.ToString(), "a.carter");
            var settings = new SettingsManager();

            settings.LoadSettings();

            Assert.True(settings.SettingsLoaded);
            Assert.Equal(settings.InstallerHostName, settings.DeviceId);
            Assert.Null(ConfigurationManagerWrapper.AppSetting(SettingType.LoggedInUserDetails.ToString()));
        }

        [Fact]
        public void ThePatientListOpensAtItsOwnAddressAndNotAtTheHelpPage()
        {
            var settings = new SettingsManager();

            Assert.Equal("http://127.0.0.1:5080/patient-list", settings.PatientListUrl + AppConstants.Buddy_Remote_Url_Patient_List);
            Assert.NotEqual(settings.BuddyHelpUrl, settings.PatientListUrl);
        }
    }
}
