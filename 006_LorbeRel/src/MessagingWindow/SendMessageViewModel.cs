/*
 * Nested closure classes hold the state a sending view model needs to open dialogs. Each
 * confirmation method awaits the view model's _userConfirmationProvider, passing the view model as
 * owner and a fixed title, and ignores the answer. StartShowMessage shows an information dialog
 * owned by the view model's window.
 */
using System;
using System.Windows;
using TordeNia.ClinicalSystems.Common.Models.Messaging;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.ClinicalSystems.Common.Models.Troubleshooting;
using TordeNia.Widget.DataAccess.Messaging;
using TordeNia.Widget.MessageDialogs;

namespace TordeNia.Widget.MessagingWindow
{
    public partial class SendMessageViewModel : SendMessageViewModelBase, ISendMessageViewModel
    {
        internal sealed partial class SendClosure
        {
            /// <summary>
            /// Because this method is async void, it returns to its caller at the first await and
            /// leaves no task to wait on.
            /// </summary>
            internal async void StartFirstConfirmation()
            {
                await ViewModel._userConfirmationProvider.AskUserToConfirmContinue(ViewModel, "[confirmation message C]", "[dialog title]");
            }

            internal async void StartShowMessage()
            {
                MessageDialog.Show("[message title]", "[message text]", string.Empty, "[button text]", ViewModel.OwnerWindow, DisplayMessageType.Information);
            }
        }

        internal sealed class ErrorClosure
        {
            /// <summary>
            /// Its Message is the text of the confirmation, so it must be set before
            /// StartErrorConfirmation runs.
            /// </summary>
            public SendMessageException SendException;
            /// <summary>
            /// This supplies the view model through Runner.ViewModel and must also be set before
            /// StartErrorConfirmation runs.
            /// </summary>
            public SendClosure Runner;

            internal async void StartErrorConfirmation()
            {
                await Runner.ViewModel._userConfirmationProvider.AskUserToConfirmContinue(Runner.ViewModel, SendException.Message, "[dialog title]");
            }
        }

        internal sealed partial class AttachHandlersClosure
        {
            public SendMessageViewModel ViewModelOwner;
            public string messageId;
            public SendMessageParameters sendMessageParameters;

            internal async void StartRetrySend()
            {
                await ViewModelOwner._userConfirmationProvider.AskUserToConfirmContinue(ViewModelOwner, "[confirmation message A]", "[dialog title]");
            }

            internal async void StartRetryStatus()
            {
                await ViewModelOwner._userConfirmationProvider.AskUserToConfirmContinue(ViewModelOwner, "[confirmation message B]", "[dialog title]");
            }
        }
    }
}
