/*
 * Shows an error's title, message, optional help text and number in a window, and lets the user
 * send a report tagged with that number. The constructor fills the text blocks, keeps the number
 * for the report and centres the window over its owner when one is given. Send passes the number
 * to the reporting service; on success the window closes and a confirmation appears, on failure
 * the exception is logged and an error dialog is shown. Once loaded, the window can be dragged
 * with the left mouse button.
 */
using System;
using System.Windows;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.Messages;
using TordeNia.Widget.Common.Views;

namespace TordeNia.Widget.MessageDialogs
{
    /// <summary>
    /// Dialog to display detailed error message
    /// </summary>
    public partial class ErrorDisplayWindow : Window, IBuddyCustomWindow
    {
        private readonly IReportingService _reportingService;
        private readonly IBuddyLogger _logger;
        private string _errorNumber;

        /// <summary>
        /// Creates a new error display window owned by the passed window
        /// </summary>
        public ErrorDisplayWindow(string title, string errorMessage, string helpText, string errorNumber,
            bool showTitleBar, Window owner, IReportingService reportingService, IBuddyLoggerFactory loggerFactory)
        {
            InitializeComponent();

            _reportingService = reportingService;
            _logger = loggerFactory.GetLoggerFor<ErrorDisplayWindow>();
            _errorNumber = errorNumber;

            tbTitle.Text = title;
            tbErrorMessage.Text = errorMessage;
            // Empty help text leaves the help block as the markup defines it.
            if (helpText.Length > 0) { tbHelpText.Text = helpText; }
            tbErrorNumber.Text = $"{IniMessages.ERROR_NUMBER_PREAMBLE} {errorNumber} {IniMessages.ERROR_NUMBER_TAIL}";
            if (owner != null)
            {
                Owner = owner;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            TitleBar.Visibility = showTitleBar ? Visibility.Visible : Visibility.Collapsed;
        }

        UIElement IBuddyCustomWindow.InnerContent => InnerContent;

        private async void SendButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await _reportingService.SendLogsAsync(_errorNumber, ReportSeverity.Error);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error sending report", "ErrorDisplayWindow.SendButton_Click");
                DialogHandler.DisplayErrorMessage(IniMessages.ERROR_REDMINE_SENDING_MESSAGE,
                    DialogMessages.TheReportCouldNotBeSent, string.Empty, string.Empty, Owner);
                // Returning here keeps this window open so the user can retry, and skips the
                // success message.
                return;
            }
            // Closes this dialog first so the confirmation, owned by the same owner, is not shown
            // on top of it.
            btnOK_Click(sender, e);
            DialogHandler.DisplayInformationMessage(DialogMessages.TheReportHasBeenSent, Owner,
                DisplayMessageType.Information);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MakeInsetWindowMoveable(this);
        }

        private static void MakeInsetWindowMoveable(Window window)
        {
            // DragMove needs the left button to be held, which this handler guarantees by running
            // on the button press.
            window.MouseLeftButtonDown += (s, args) => window.DragMove();
        }
    }
}
