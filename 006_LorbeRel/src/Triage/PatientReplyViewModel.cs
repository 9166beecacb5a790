/*
 * Part of the patient reply view model: it builds user-facing RichText messages from the
 * clinical-system state, the request flags and self-booking results, and it saves a reply as a
 * draft in the clinical system. UploadAttachments creates a new folder under the work folder and
 * points every file attachment at it. It then builds upload records and a
 * ClinicalSystemUpdateRequest, and asks the clinical-system interface for Con to save the draft. A
 * false result or an exception shows a modal error dialog through ShowError and stops there; only
 * a successful save raises replyCompleted. The message helpers only append to the shared Messages
 * collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using TordeNia.Common;
using TordeNia.Common.Enums;
using TordeNia.DataAccess;
using TordeNia.DataAccess.DataContracts;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.BuddyCommon.Logging;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.InTray.AppointmentSlotsSearch;
using TordeNia.Widget.InTray.ProcessMessage;
using TordeNia.Widget.MessageDialogs;
using TordeNia.Widget.MessagingWindow;
using TordeNia.Widget.Workflow;
using TordeNia.Widget.Workflow.Message;

namespace TordeNia.Widget.InTray.Triage;

public partial class PatientReplyViewModel : EditableViewModelBase, IPatientReplyViewModel
{
    /// <summary>
    /// Adds at most one message, chosen by the state-changed result for Con; each message gets the
    /// session's NDTName as its only argument.
    /// </summary>
    private void TryAddClinicalSystemErrorMessage()
    {
        ClinicalSystemStateResponse clinicalSystemStateResponse = ClinicalSystemStateManager.Instance.GetStateIfUsed(Con);
        var clinicalSystemsStateChanged = clinicalSystemStateResponse.GetClinicalSystemsStateChangedMessage();
        switch (clinicalSystemsStateChanged)
        {
            // An OK result adds no message.
            case CALL_RESULT.OK:
                break;
            case CALL_RESULT.CLINICAL_SYSTEM_ERROR:
            {
                Messages.Add(new RichText
                {
                    ResourceKey = "WS0119",
                    Arguments = new[] { _buddyState.SessionInfo.NDTName }
                });
                break;
            }
            case CALL_RESULT.CLINICAL_SYSTEM_WARNING:
            {
                Messages.Add(new RichText
                {
                    ResourceKey = "WS0131",
                    Arguments = new[] { _buddyState.SessionInfo.NDTName }
                });
                break;
            }
            case CALL_RESULT.CLINICAL_SYSTEM_UNAVAILABLE:
            {
                Messages.Add(new RichText
                {
                    ResourceKey = "ClinicalSystemUnavailable",
                    Arguments = new[] { _buddyState.SessionInfo.NDTName }
                });
                break;
            }
            // Any unlisted result adds a message only when the session's CONType is not tordenia;
            // for that connection type nothing is shown.
            default:
            {
                if (_buddyState.SessionInfo.CONType != CONType.tordenia)
                {
                    Messages.Add(new RichText
                    {
                        ResourceKey = "WS0120",
                        Arguments = new[] { _buddyState.SessionInfo.NDTName }
                    });
                }
                break;
            }
        }
    }

    /// <summary>
    /// When RequestingMessage is true, adds one message whose arguments are the out-of-hours email
    /// recipient and then the triage team name.
    /// </summary>
    private void TryAddOutOfHoursMessage(ProcessMessageRequestInfo request)
    {
        if (request.RequestingMessage)
        {
            Messages.Add(new RichText
            {
                ResourceKey = "PM0108",
                Arguments = new[] { _settingsProvider.OutOfHoursEmailRecipient, _settingsProvider.TriageTeamName }
            });
        }
    }

    /// <summary>
    /// Adds a message only when a self-booking response exists and it has zero available slots; a
    /// null response adds nothing.
    /// </summary>
    private void TrySelfbookNoSlotsMessage(ProcessMessageRequestInfo request)
    {
        if (request.SelfBookingResponse != null)
        {
            if (request.SelfBookingResponse.AvailableSlots.Length == 0)
            {
                Messages.Add(new RichText
                {
                    ResourceKey = "AS0116"
                });
            }
        }
    }

    private bool PatientAndRecipientMatch()
    {
        return false;
    }

    protected bool DoesPhoneNumberMatch => false;

    /// <summary>
    /// The description comes from ErrorHelper for errorNo, and the number itself is passed to the
    /// dialog as text; a null exception gives empty detail.
    /// </summary>
    private void ShowError(int errorNo, Exception ex)
    {
        string title = "WT0831";
        string descriptionText = ErrorHelper.GetErrorMessage(errorNo).Description;
        string detail = ex != null ? ex.ToString() : string.Empty;
        BuddyErrorDialogWindow.ShowModal(title, descriptionText, detail, "OK", errorNo.ToString(), Header);
    }

    /// <summary>
    /// Creates directory and its Attachments/&lt;id&gt; subfolder if they are missing, then returns
    /// the subfolder path, e.g. directory "W" and id g give Path.Combine("W", "Attachments", g).
    /// Any failure is logged and rethrown to the caller.
    /// </summary>
    private string CreateTemporaryAttachmentFolder(string directory, Guid id)
    {
        try
        {
            if (!Directory.Exists(directory))
            {
                var directoryInfo = Directory.CreateDirectory(directory);
            }

            if (!Directory.Exists(Path.Combine(directory, "Attachments", id.ToString())))
            {
                var directoryInfo = Directory.CreateDirectory(Path.Combine(directory, "Attachments", id.ToString()));
            }

            return Path.Combine(directory, "Attachments", id.ToString());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "CreateTemporaryAttachmentFolder", "Failed to create Attachment folder");
            throw ex;
        }
    }

    private void RefreshBindings()
    {
        RefreshCommands();
    }

    private void UploadAttachments()
    {
        // A new Guid on each call gives each upload its own folder.
        string folder = CreateTemporaryAttachmentFolder(_workFolder, Guid.NewGuid());
        // Only FileAttachment items get the folder; other attachment kinds are also left out of
        // the upload records below.
        Attachments.OfType<FileAttachment>().ToList().ForEach(item => item.RelativeFolder = folder);
        // The draft folder is MessageGuid/"Reply {MessageId}" under the message work path, e.g.
        // MessageId 7 gives "Reply 7".
        var relativeFolder = Path.Combine(DataProvider.RelativeMessageWorkFolderPath, MessageGuid, $"Reply {MessageId}");
        IEnumerable<AttachmentUploadRecord> attachments = Attachments.OfType<FileAttachment>().Select(x =>
            new AttachmentUploadRecord(x.Id, DataProvider.RelativeMessageWorkFolderPath, x.RelativeFolder,
            MessageGuid, x.FileInfo.Name, null, null, null, null, false, true, 0));

        // Email draft request whose attachments are not appended to the body and which allows no
        // further uploads.
        ClinicalSystemUpdateRequest request = new ClinicalSystemUpdateRequest(true, PatientId,
            PatientContactChannel.Email, relativeFolder, string.Empty, attachments, appendToBody: false,
            allowUploadOfAdditionalAttachments: false, messageSubject: MessageSubject, messageBody: MessageBody,
            _logger);

        try
        {
            // A false return means the draft was not saved, so error 90410 is shown and
            // replyCompleted is not raised.
            if (!ClinicalSystemManager.Instance.GetInterfaceIfUsed(Con).SaveDraftMessage(request))
            {
                System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    ShowError(90410, null);
                    return;
                });
                return;
            }
        }
        catch (Exception)
        {
            // An exception from the interface lookup or from the save shows error 90434 instead,
            // and the method also returns before completion.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(() =>
            {
                ShowError(90434, null);
                return;
            });
            return;
        }

        // Reached only after the draft is saved.
        System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(RaiseReplyCompleted);
    }

    private void RaiseReplyCompleted()
    {
        // Copying the delegate to a local first means a handler removed after the null check
        // cannot cause a null invocation.
        var handler = replyCompleted;

        if (handler == null) return;

        handler(this, EventArgs.Empty);
    }
}
