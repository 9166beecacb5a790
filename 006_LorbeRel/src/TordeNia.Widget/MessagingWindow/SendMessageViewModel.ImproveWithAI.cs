/*
 * Routes a message send through a confirmation step and lets the user rewrite the draft in a modal
 * dialog. SendMessage shows a ProceedViewModel as the current content. Confirming it starts the
 * asynchronous send, and cancelling it restores this view model. ImproveWithAI opens a dialog on
 * the current draft and copies back the rewritten text only when the dialog accepts.
 */
using TordeNia.Common;
using TordeNia.DataAccess;
using TordeNia.DataAccess.InTray;
using TordeNia.DataAccess.Selfbook;
using TordeNia.Widget.Common;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.DataAccess.Messaging;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace TordeNia.Widget.MessagingWindow
{
    public partial class SendMessageViewModel : SendMessageViewModelBase, ISendMessageViewModel
    {
        public async void SendMessage(SendMessageParameters sendMessageParameters)
        {
            // Consent is reduced to a flag that is true only for
            // ClinicalSystemConsent.ConsentGiven.
            var proceedViewModel = new ProceedViewModel(
                BuddyState,
                GetProceedInfo(
                    PatientDetailsViewModel.Consent == ClinicalSystemConsent.ConsentGiven,
                    sendMessageParameters,
                    sendMessageParameters.ScheduledDateTime),
                SettingsProvider);

            proceedViewModel.Subject = string.Empty;
            // Progress is shown before awaiting the send, so the view indicates work while
            // ProceedSendMessageAsync runs.
            proceedViewModel.Confirmed += async (s, args) =>
            {
                IsProgressVisible = true;
                await ProceedSendMessageAsync(sendMessageParameters);
            };
            // Cancelling clears ScheduledDateTime, so a schedule picked for this attempt does not
            // carry into the next send.
            proceedViewModel.Canceled += (s, args) =>
            {
                _dispatchProvider.Invoke(() =>
                {
                    _logger.Info($@"{nameof(ProceedViewModel)} called {nameof(ProceedViewModel.Canceled)} event.");
                    ContentViewModel = this;
                    ScheduledDateTime = null;
                });
            };
            // The confirmation screen replaces the content on the dispatcher, and progress is
            // hidden so the screen can take input.
            _dispatchProvider.Invoke(() =>
            {
                ContentViewModel = proceedViewModel;
                _logger.Info($@"{nameof(ProceedViewModel)} shown.");
                IsProgressVisible = false;
            });
        }

        private async Task ImproveWithAI()
        {
            IsProgressVisible = true;
            var improveWithAIWindow = _improveWithAIWindowFactory();
            improveWithAIWindow.PatientContactChannel = PatientDetailsViewModel.PatientContactChannel;
            improveWithAIWindow.SourceText = MessageInputViewModel.MessageText;
            improveWithAIWindow.Owner = OwningWindow;
            improveWithAIWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // ShowDialog returns a nullable bool, so false or null leaves the draft unchanged.
            if (improveWithAIWindow.ShowDialog() == true)
            {
                MessageInputViewModel.MessageText = improveWithAIWindow.RewrittenText;
            }
            IsProgressVisible = false;
        }
    }
}
