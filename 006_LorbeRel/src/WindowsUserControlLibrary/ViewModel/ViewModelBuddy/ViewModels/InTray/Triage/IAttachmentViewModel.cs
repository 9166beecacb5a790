/*
 * Declares a triage attachment view model keyed by a Guid rather than a string. It exposes the
 * file name, size in bytes, status, message and patient ids, expiry, and view and download
 * commands.
 */
using System;
using System.Windows.Input;

namespace TordeNia.Widget.ViewModels.InTray.Triage
{
    public interface IAttachmentViewModel
    {
        Guid Id { get; }

        string FileName { get; }

        long AttachmentSizeInBytes { get; }

        string Status { get; }

        string MessageId { get; }

        string PatientId { get; }

        bool IsExpired { get; }

        ICommand ViewAttachmentCommand { get; }

        ICommand DownloadAttachmentCommand { get; }
    }
}
