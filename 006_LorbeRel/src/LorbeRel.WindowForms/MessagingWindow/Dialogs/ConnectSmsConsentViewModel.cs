namespace TordeNia.Widget.MessagingWindow
{
    using System.Windows;
    using TordeNia.Widget.TpPatientSystem.Controllers;

    public class ConnectSmsConsentViewModel : YesNoViewModelBase, IConnectSmsConsentViewModel
    {
        #region Fields

        private readonly ISettingsProvider _settingsProvider;
        

        #endregion

        public ConnectSmsConsentViewModel(ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        /// <summary>
        /// Define the Help link URL
        /// </summary>
        public string HelpUrl => _settingsProvider.ConnectSmsConsentUrl;
    }
}
