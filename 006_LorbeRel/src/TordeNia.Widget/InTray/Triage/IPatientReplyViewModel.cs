/*
 * Composer for a patient reply on a triage. Initialise takes patient, triage and clinical system
 * ids plus a mobile number. Commands attach files from the clinical system or desktop, attach NHS
 * links, delete attachments and send. Read-only status properties expose the appendix, input
 * errors and which buttons are enabled. Events ask the owner to send or to close.
 */
using TordeNia.Widget.MessagingWindow;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace TordeNia.Widget.InTray.Triage
{
	public interface IPatientReplyViewModel
	{
		event EventHandler PatientReplyRequestSendMessage;
		event EventHandler PatientReplyRequestClose;

		ICommand AttachFileFromClinicalSystemCommand { get; }
		ICommand AttachFileFromDesktopCommand { get; }
		ICommand AttachLinkFromNHSCommand { get; }
		ICommand DeleteAttachmentCommand { get; }
		ICommand SendPatientReplyCommand { get; }

		ObservableCollection<IAttachment> Attachments { get; set; }
		string ConversationId { get; set; }
		bool IsPatientAllowedToReply { get; set; }
		string PatientReplyText { get; set; }
		string Appendix { get; }
		bool HasInputError { get; }
		string InputStatus { get; }
		bool IsAttachmentButtonEnabled { get; }
		bool IsDisabled { get; }
		bool IsNHSAdviceAttachmentButtonEnabled { get; }

		void Initialise(string patientId, string triageId, string clinicalSystemId, string mobileNumber);

		Window OwningWindow { get; set; }
	}
}
