/*
 * Exposes one message attachment's identifiers and metadata to the UI, and offers view and
 * download commands that both build the same GetMessageAttachmentRequest from MessageId, Id,
 * PatientId and FileName. The command parameter supplies the handler, so the binding must pass an
 * IMessageCommandHandler. Both commands are enabled only while the base's IsIdle is true.
 */
using System.Windows.Input;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.ViewModels;

namespace TordeNia.Widget.ViewModels.InTray
{
    public class MessageAttachmentViewModel : ViewModelBase, IMessageAttachmentViewModel
    {
        public MessageAttachmentViewModel()
        {
            // The commands are created once here and exposed through get-only properties, so
            // bindings always see the same instances.
            ViewAttachmentCommand = new RelayCommand(ExecuteViewAttachmentCommand, CanExecuteViewAttachmentCommand);

            DownloadAttachmentCommand =
                new RelayCommand(ExecuteDownloadAttachmentCommand, CanExecuteDownloadAttachmentCommand);
        }

        public string Id { get; set; }

        public string FileName { get; set; }

        public long AttachmentSizeInBytes { get; set; }

        public string Status { get; set; }

        public ICommand ViewAttachmentCommand { get; }

        public ICommand DownloadAttachmentCommand { get; }

        public string MessageId { get; set; }

        public string PatientId { get; set; }

        public bool IsExpired { get; set; }

        private bool CanExecuteViewAttachmentCommand(object parameter)
        {
            return IsIdle;
        }

        private void ExecuteViewAttachmentCommand(object parameter)
        {
            var commandHandler = GetAttachmentCommandHandler(parameter);

            commandHandler.Handle(new GetMessageAttachmentRequest(MessageId, Id, PatientId, FileName));
        }

        private async void ExecuteDownloadAttachmentCommand(object parameter)
        {
            var commandHandler = GetAttachmentCommandHandler(parameter);

            await commandHandler.Handle(new GetMessageAttachmentRequest(MessageId, Id, PatientId, FileName));
        }

        private bool CanExecuteDownloadAttachmentCommand(object parameter)
        {
            return IsIdle;
        }

        /// <summary>
        /// A plain cast: any other type that doesn't implement IMessageCommandHandler throws
        /// InvalidCastException, and a null parameter yields null, so the following Handle call
        /// then fails.
        /// </summary>
        private static IMessageCommandHandler GetAttachmentCommandHandler(object parameter)
        {
            return (IMessageCommandHandler) parameter;
        }
    }
}
