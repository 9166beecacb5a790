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
            var proceedViewModel = new ProceedViewModel(
                BuddyState,
                MapClinicalSystemPatientSelectionSetting(
                    UserSettings.ClinicalSystemConsent == ClinicalSystemConsent.Consent,
                    sendMessageParameters,
                    sendMessageParameters.EnableMessageSchedulePerPatient),
                SettingsProvider);

            proceedViewModel.Subject = Subject;
            proceedViewModel.ProceedCompleted += async (s, args) =>
            {
                IsProgressVisible = true;
                await ExecuteSendMessage(sendMessageParameters);
            };
            proceedViewModel.ExceptionOccurred += (s, args) =>
            {
                _dispatchProvider.Invoke(() =>
                {
                    LogInfo($@"{nameof(ProceedViewModel)} called {nameof(ProceedViewModel.ExceptionOccurred)} event.");
                    CurrentViewModel = this;
                    DateSent = null;
                });
            };
            _dispatchProvider.Invoke(() =>
            {
                CurrentViewModel = proceedViewModel;
                LogInfo($@"{nameof(ProceedViewModel)} shown.");
                IsProgressVisible = false;
                IsSendMessageVisible = false;
            });
        }

        private async Task ImproveWithAI()
        {
            IsProgressVisible = true;
            var improveWithAIWindow = _improveWithAIWindowFactory.Create();
            improveWithAIWindow.PracticeCode = UserSettings.PracticeCode;
            improveWithAIWindow.Message = MessageInput.Message;
            improveWithAIWindow.Patient = Patient;
            improveWithAIWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (improveWithAIWindow.ShowDialog() == true)
            {
                MessageInput.Message = improveWithAIWindow.ImprovedMessage;
            }
            IsProgressVisible = false;
        }
    }
}
