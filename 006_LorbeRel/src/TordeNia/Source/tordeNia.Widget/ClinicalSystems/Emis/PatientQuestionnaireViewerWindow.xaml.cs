/*
 * Shows one patient questionnaire in an embedded browser control. On load it asks the template
 * repository for the viewer's root URL and points the browser at the route for
 * PatientQuestionnaireId, so that ID must be set before the window loads. If the root URL is blank
 * it shows an error dialog instead. The close button ends the window with a false result.
 */
using CefSharp;
using TordeNia.Common;
using TordeNia.DataAccess.MessageTemplates;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Maintenance;
using System;
using System.Windows;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// Interaction logic for TordeNia.Widget.MessagingWindow.PatientQuestionnaireViewerWindow.xaml
    /// </summary>
    public partial class PatientQuestionnaireViewerWindow : Window
    {
        private readonly ISettingsManager _settingsManager;
        private readonly ITemplateRepository _templateRepository;
        private IBuddyLogger _logger { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PatientQuestionnaireViewerWindow"/> class.
        /// </summary>
        public PatientQuestionnaireViewerWindow(ISettingsManager settingManager, IBuddyLoggerFactory buddyLoggerFactory, ITemplateRepository templateRepository)
        {
            InitializeComponent();
            _settingsManager = settingManager;
            _templateRepository = templateRepository;
            _logger = buddyLoggerFactory.GetLoggerFor<PatientQuestionnaireViewerWindow>();
            btnClose.Click += BtnClose_Click;
            Loaded += PatientQuestionnaireViewerWindow_Loaded;
        }

        public int PatientQuestionnaireId { get; set; }

        /// <summary>
        /// handle click event of close button
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // When the window was opened with ShowDialog, this makes the call return false to the
            // caller.
            DialogResult = false;
            Close();
        }

        private async void PatientQuestionnaireViewerWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var response = await _templateRepository.GetPqViewerRootAsync();
                if (!string.IsNullOrWhiteSpace(response.PqViewerRootUrl))
                {
                    // With root R and ID 42, the address becomes
                    // "R#/questionnaire/42?back=true&buttonPanel=false"; the parts after '#' are
                    // read by the viewer page, not by the server.
                    WebControl.Address = $"{response.PqViewerRootUrl}#/questionnaire/{this.PatientQuestionnaireId}?back=true&buttonPanel=false";
                }
                else
                {
                    MessageDialogs.DialogHandler.DisplayErrorMessage(AppConstants.ApplicationName, AppResources.ManagePatientQuestionnaireTemplates_NoResponse, string.Empty, string.Empty, this);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, nameof(PatientQuestionnaireViewerWindow_Loaded), nameof(PatientQuestionnaireViewerWindow));
                // The failure is logged and then thrown again; because this handler is async void,
                // the exception is raised on the UI dispatcher and not to any caller.
                throw ex;
            }
        }
    }
}
