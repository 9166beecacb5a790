/*
 * Contract for a window model that loads a patient's clinical-system attachments, supports
 * searching, previewing and toggling selections, and hands back the chosen items. InitialiseAsync
 * returns void and cannot be awaited, so the AttachmentsLoaded event is what signals that loading
 * has finished. Selections are read back per instance Guid, either as a single string or as a list
 * of strings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace TordeNia.Widget.MessagingWindow
{
    public interface IClinicalSystemAttachmentWindowModel
    {
        Guid InstanceId { get; set; }
        event EventHandler AttachmentsLoaded;
        event EventHandler<string> AttachPreviewedAttachment;

        IEnumerable<ClinicalSystemAttachment> Attachments { get; set; }
        ICommand PreviewAttachmentCommand { get; }
        string ActionHint { get; set; }
        string SelectedFile { get; set; }
        string SearchText { get; set; }
        string PatientName { get; set; }
        string Title { get; set; }

        bool IsValid { get; }
        bool IsLoading { get; set; }

        int ExistingAttachmentCount { get; set; }

        void InitialiseAsync(string patientName, string patientClinicalSystemId);

        void ToggleAttachmentSelection(ClinicalSystemAttachment attachment);

        void ClearSelection();

        /// <summary>
        /// Both optional arguments default to the empty string, so callers may pass only the
        /// instance Guid.
        /// </summary>
        string GetSelectedAttachment(Guid instanceId,string filename="",string documentUid="");

        List<string> GetSelectedAttachments(Guid instanceId);
    }
       
}
