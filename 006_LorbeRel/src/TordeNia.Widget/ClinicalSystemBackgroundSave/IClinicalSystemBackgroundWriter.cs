/*
 * Queue for writing to the clinical system in the background. Enqueue takes a message id,
 * attachments, a self-book link flag, a contact channel, an update request and a practice id.
 * QueueCount and QueueCleared report the backlog, and CanExit tells whether shutdown may go ahead.
 */
using TordeNia.Common.Enums;
using TordeNia.Widget.ClinicalSystems;
using System;
using System.Collections.Generic;

namespace TordeNia.Widget.ClinicalSystemBackgroundSave
{
	public interface IClinicalSystemBackgroundWriter
	{
		event EventHandler QueueCleared;
		int QueueCount { get; }
		bool CanExit { get; }
		bool IsWritingToClinicalSystem { get; set; }
		void Enqueue(string messageId, IEnumerable<AttachmentUploadRecord> attachments, bool containsSelfbookLink, PatientContactChannel patientContactChannel, ClinicalSystemUpdateRequest clinicalSystemUpdateRequest, string practiceId);
	}
}
