/*
 * Contract for a component that gathers message attachments from several sources: desktop files,
 * the clinical system, NHS advice links, self-booking links and patient care summaries. Every
 * attach, edit and clear method returns void. Outcomes are therefore read from the read-only
 * properties, and changes are announced through the separate change events and a window-closed
 * event. The file-based methods take the current and maximum file counts with each call, and
 * OwningWindow is settable by the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TordeNia.DataAccess.NHS;
using TordeNia.ClinicalSystems;
using TordeNia.DataAccess.Selfbook;
using System.Windows;

namespace TordeNia.Widget.MessagingWindow
{
    public interface IAttachmentSelector
    {
        FileInfo AttachmentInfo { get; }
        FileInfo PatientCareSummary { get; }
        Guid AttachmentId { get; }
        Guid InstanceId { get; set; }
        
        TordeNia.DataAccess.NHS.Condition ConditionInfo { get; }

        SlotType SelfbookSlot { get; }
        SelfbookAppointmentType SelfbookAppointmentType { get; }
        List<int> SelfbookRequestedClinicians { get; }

        Window OwningWindow { get; set; }

        /// <summary>
        /// The caller supplies both counts on every call, because the interface exposes no count of
        /// its own.
        /// </summary>
        void AttachFileFromDesktop(int currentFileCount, int maxFileCount);

        void AttachFileFromClinicalSystem(string patientName,string patientClinicalSystemId, int currentFileCount, int maxFileCount);

        void AttachLinkFromNHS();

        void AttachSelfbookLink();

        void AttachPatientCareSummary(string patientId, int currentFileCount, int maxFileCount);

        /// <summary>
        /// Takes the Guid of an existing self-booking link, unlike AttachSelfbookLink, which takes
        /// no arguments.
        /// </summary>
        void EditSelfbookLink(Guid selfbookLinkId);

        void ClearSelfbookLink();

        event EventHandler AttachmentChanged;

        event EventHandler PatientCareSummaryChanged;

        event EventHandler NHSAdviceAttachmentChanged;

        event EventHandler SelfbookAttachmentChanged;

        event EventHandler AttachmentWindowClosed;
    }
}
