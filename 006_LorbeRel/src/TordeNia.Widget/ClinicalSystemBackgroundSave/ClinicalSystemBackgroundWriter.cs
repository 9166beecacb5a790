/*
 * Keeps a queue of messages that must be written to the clinical system, stores it in an XML file,
 * and works through it on a five-second timer. Enqueue adds an item and rewrites the file. Each
 * tick handles only items whose practice matches the current user's and runs four guarded steps in
 * order. It marks the message as being added, saves it locally through the clinical system or else
 * through the cloud service, marks outgoing locally saved messages as read-coded, and marks the
 * message as added. Every attempt is recorded as an Action on the item, and those records set the
 * retry limits and decide when an item leaves the queue.
 */
using TordeNia.Common;
using TordeNia.Common.Enums;
using TordeNia.DataAccess.Http;
using TordeNia.DataAccess.ReferenceData;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.Extensions;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.DataAccess.InTray;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.ClinicalSystems.Events;
using TordeNia.Widget.DataAccess.Messaging;

namespace TordeNia.Widget.ClinicalSystemBackgroundSave
{
    public class ClinicalSystemBackgroundWriter : IClinicalSystemBackgroundWriter
    {
        /// <summary>
        /// Compared exactly with the cloud error text. When it matches during a selfbook fallback,
        /// the failure is not recorded.
        /// </summary>
        private const string IgnoredSelfbookSaveErrorMessage = "Conversation has already been saved to the patient record";

        private readonly IInTrayRepository _inTrayRepository;
        private readonly IDirectoryLocationProvider _directoryLocationProvider;
        private readonly IMessagingRepository _messagingRepository;
        private readonly IEventAggregator _eventAggregator;
        private readonly IBuddyLogger Logger;
        private readonly string _filePath;
        /// <summary>
        /// Held for a whole tick, so an overlapping timer callback waits for the running pass
        /// instead of processing the same items at the same time.
        /// </summary>
        private readonly SemaphoreSlim _writeQueueSemaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Lets only one Enqueue call add an item and save the file at a time.
        /// </summary>
        private readonly SemaphoreSlim _enQueueSemaphore = new SemaphoreSlim(1);
        private System.Timers.Timer _queueReadTimer;
        private bool _isWritingToClinicalSystem;
        /// <summary>
        /// Tick interval in seconds, read once in Initialise.
        /// </summary>
        private int _timerCycle = 5;
        /// <summary>
        /// LoadFromDisk replaces this list entirely. Items leave it only when CanBeRemoved holds.
        /// </summary>
        private List<QueueItem> Queue = new List<QueueItem>();

        public ClinicalSystemBackgroundWriter
        (
            IInTrayRepository inTrayRepository, 
            IDirectoryLocationProvider directoryLocationProvider,
            IMessagingRepository messagingRepository,
            IBuddyLoggerFactory loggerFactory,
            IBuddyState buddyState,
            IEventAggregator eventAggregator)
        {
            _inTrayRepository = inTrayRepository;
            _directoryLocationProvider = directoryLocationProvider;
            _messagingRepository = messagingRepository;
            Logger = loggerFactory.GetLoggerFor<ClinicalSystemBackgroundWriter>();
            BuddyState = buddyState;
            _eventAggregator = eventAggregator;
            // CreateDirectory also succeeds when the folder already exists, so the queue file path
            // is usable before LoadFromDisk reads it.
            _filePath = Path.Combine(Directory.CreateDirectory(_directoryLocationProvider.StorageFolder).FullName, "clinicalsystemqueue.txt");
            // Loads any saved queue before the timer starts, so the first tick sees items left
            // pending earlier.
            Initialise();
        }

        protected IBuddyState BuddyState { get; }

        public int QueueCount
        {
            get
            {
                if (BuddyState?.CurrentUser == null)
                {
                    return 0;
                }

                // Items of other practices stay queued and are counted only while a user of that
                // practice is current.
                return Queue.Where(s => string.Equals(s.PracticeId, BuddyState.CurrentUser.PracticeId)).Count();
            }
        }

        public bool IsWritingToClinicalSystem
        {
            get => _isWritingToClinicalSystem;
            set => _isWritingToClinicalSystem = value;
        }

        public bool CanExit
        {
            get
            {
                if (BuddyState?.CurrentUser == null) return true;
                // A write in progress blocks exit even when the queue is empty.
                if (IsWritingToClinicalSystem) return false;
                if (Queue.Count == 0) return true; // no items

                var canExit = true;
                foreach (var item in Queue)
                {
                    // An item blocks exit while it still has save attempts or mark-as-added
                    // attempts left. Items whose retries are used up no longer block exit,
                    // although they stay queued.
                    if (item.CanMarkAsAddedToPatientRecord || item.CanSaveToPatientRecord)
                    {
                        canExit = false;
                        break;
                    }
                }

                return canExit;
            }
        }

        public event EventHandler QueueCleared;

        private void Initialise()
        {
            LoadFromDisk();

            _queueReadTimer = new System.Timers.Timer();
            // Elapsed can fire again while a previous pass is still awaiting, which is why the
            // tick takes _writeQueueSemaphore.
            _queueReadTimer.Elapsed +=
            async (s, args) => await QueueReadTimer_TickAsync();
            _queueReadTimer.Interval = TimeSpan.FromSeconds(_timerCycle).TotalMilliseconds;
            _queueReadTimer.Start();
        }

        /// <summary>
        /// Persisted form of one pending message. XmlSerializer needs the public parameterless
        /// constructor, and it writes only settable members, so the computed flags below are
        /// rebuilt from Actions after a reload.
        /// </summary>
        [Serializable]
        public class QueueItem
        {
            public QueueItem(){}

            public Guid Id { get; set; }

            public string MessageId { get; set; } // referral or conversation
            public string PracticeId { get; set; }
            public bool ContainsSelfbookLink { get; set; }
            /// <summary>
            /// Neither Attachments nor the update request is written to the file, so items restored
            /// by LoadFromDisk have null for both. For those items the attachment step in
            /// ProcessItem does not run.
            /// </summary>
            [XmlIgnore] public IEnumerable<AttachmentUploadRecord> Attachments;
            [XmlIgnore] public ClinicalSystemUpdateRequest ClinicalSystemUpdateRequest { get; set; }
            public List<Action> Actions { get; set; }

            public bool HasBeenSavedToPatientRecord => Actions.Where(ac => ac.ActionType == ActionTypeEnum.SaveToClinicalSystemLocally || ac.ActionType == ActionTypeEnum.SaveToClinicalSystemViaCloud).Any(s => s.Succeeded);

            public bool CanSaveToPatientRecord
            {
                get
                {
                    var localSaveAttempts = Actions.Where(ac => ac.ActionType == ActionTypeEnum.SaveToClinicalSystemLocally);
                    var remoteSaveAttempts = Actions.Where(ac => ac.ActionType == ActionTypeEnum.SaveToClinicalSystemViaCloud);

                    if (!HasBeenSavedToPatientRecord)
                    {
                        // Up to four failures of each save kind are allowed. With three failed
                        // cloud saves this returns true and one more try is made, but a fourth
                        // failure makes it false. A succeeded save of either kind also makes it
                        // false.
                        if (localSaveAttempts.Count(s => s.Succeeded == false) <= 3) return remoteSaveAttempts.Count(s => s.Succeeded == false) <= 3; // too many attempts
                    }

                    return false;
                }
            }

            /// <summary>
            /// Uses &gt;= 3, one below the limit in CanSaveToPatientRecord. After three local
            /// failures, SaveToClinicalSystem switches to the cloud while cloud attempts remain.
            /// </summary>
            public bool HasExhaustedAttemptsToSaveLocally => Actions.Where(ac => ac.ActionType == ActionTypeEnum.SaveToClinicalSystemLocally).Count(s => s.Succeeded == false) >= 3;

            public bool HasBeenMarkedAsReadCoded => Actions.Where(ac => ac.ActionType == ActionTypeEnum.MarkMessageAsReadCoded).Any(s => s.Succeeded);

            public bool HasBeenMarkedAsAddedToPatientRecord => Actions.Where(ac => ac.ActionType == ActionTypeEnum.AddedToPatientRecord).Any(s => s.Succeeded);

            public bool CanMarkAsAddedToPatientRecord
            {
                get
                {
                    var attempts = Actions.Where(ac => ac.ActionType == ActionTypeEnum.AddedToPatientRecord);

                    if (HasBeenSavedToPatientRecord)
                    {
                        // Applies only after a save succeeded. Up to four failed marks are tried
                        // before this gives up.
                        if (!HasBeenMarkedAsAddedToPatientRecord) return attempts.Count(s => s.Succeeded == false) <= 3; // too many attempts
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it, and the item may not be in Queue yet
        /// when the call returns. SaveToDisk logs its own errors instead of throwing them.
        /// </summary>
        public async void Enqueue(string messageId, IEnumerable<AttachmentUploadRecord> attachments, bool containsSelfbookLink, PatientContactChannel patientContactChannel, ClinicalSystemUpdateRequest clinicalSystemUpdateRequest, string practiceId)
        {
            // This method can be called by multiple threads at the same time.
            try
            {
                await _enQueueSemaphore.WaitAsync();
                var newEntry = new QueueItem();
                newEntry.Id = Guid.NewGuid();
                newEntry.MessageId = messageId;
                newEntry.Attachments = attachments;
                newEntry.ContainsSelfbookLink = containsSelfbookLink;
                newEntry.ClinicalSystemUpdateRequest = clinicalSystemUpdateRequest;
                newEntry.PracticeId = practiceId;
                // An empty history means every guard sees zero attempts, so every step runs on the
                // next tick.
                newEntry.Actions = new List<Action>();

                Queue.Add(newEntry);

                SaveToDisk();
            }
            finally
            {
                _enQueueSemaphore.Release();
            }
        }

        /// <summary>
        /// One recorded attempt of a step. The parameterless constructor lets XmlSerializer rebuild
        /// it, and every constructor stamps local time.
        /// </summary>
        public class Action
        {
            public Action()
            {
                ActionDateTime = DateTime.Now;
            }

            public Action(ActionTypeEnum actionType, bool succeeded)
            {
                ActionDateTime = DateTime.Now;
                ActionType = actionType;
                Succeeded = succeeded;
            }

            public Action(ActionTypeEnum actionType, bool succeeded, string fullException)
            {
                ActionDateTime = DateTime.Now;
                ActionType = actionType;
                Succeeded = succeeded;
                FullException = fullException;
            }

            public ActionTypeEnum ActionType { get; set; }

            public bool Succeeded { get; set; }

            public DateTime ActionDateTime { get; set; }

            public string FullException { get; set; }
        }

        public enum ActionTypeEnum
        {
            MarkAsReadyToSend,      // the message has been enqueued
            AddingToPatientRecord,  // the buddy has marked the message as eligable for bringing into the clinical system
            AddedToPatientRecord,   // the buddy should have added this to the patient record - no way to be certain
            MarkMessageAsReadCoded, // Whether we have successfully marked the message as read in EMIS (add a system message that says the message has been addded to the patient record)
            SaveToClinicalSystemLocally,  // The buddy wrote directly to the clinical system for this message
            SaveToClinicalSystemViaCloud, // The buddy sent information to the webservice to do the save
        }

        private async Task QueueReadTimer_TickAsync()
        {
            // With no current user nothing is processed, and the tick returns before touching the
            // semaphore.
            if (BuddyState?.CurrentUser == null) return;

            try
            {
                await _writeQueueSemaphore.WaitAsync();

                try
                {
                    // Iterates over a copy so items can be removed from Queue inside the loop.
                    foreach (var item in Queue.ToList())
                    {
                        // Items of other practices are skipped but kept.
                        if (string.Equals(item.PracticeId, BuddyState.CurrentUser.PracticeId))
                        {
                            await ProcessItem(item);
                            if (CanBeRemoved(item))
                            {
                                Queue.Remove(item);
                            }
                        }

                        // Rewrites the file after every item, including skipped ones, so recorded
                        // attempts are kept if a later item fails.
                        SaveToDisk();

                        // Checked once per item, so the event can fire several times in one pass.
                        if (CanExit)
                        {
                            QueueCleared?.Invoke(this, EventArgs.Empty);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the pass, and the remaining items wait for the next tick.
                    Logger.Warn(ex, nameof(QueueReadTimer_TickAsync));
                }

                // Saves once more so that progress made before an exception is kept.
                SaveToDisk();
            }
            finally
            {
                _writeQueueSemaphore.Release();
            }
        }

        /// <summary>
        /// An item leaves the queue only when marking-as-adding, saving and marking-as-added have
        /// all succeeded; read-coding is not required. An item whose retries run out never
        /// qualifies and stays in the file.
        /// </summary>
        private bool CanBeRemoved(QueueItem item)
        {
            var canBeRemoved = true;

            if (!item.Actions.Where(ac => ac.ActionType == ActionTypeEnum.AddingToPatientRecord).Any(s => s.Succeeded))
            {
                canBeRemoved = false;
            }

            if (!item.HasBeenSavedToPatientRecord)
            {
                canBeRemoved = false;
            }

            if (!item.HasBeenMarkedAsAddedToPatientRecord)
            {
                canBeRemoved = false;
            }

            return canBeRemoved;
        }

        private async Task<bool> ProcessItem(QueueItem item)
        {
            // Write the conversation message to the clinical system.
            // Any errors should be logged to disk as it's permitted that the buddy will try to write this message at a future date.
            var updatedWithAttachments = false;

            try
            {
                // Runs on every tick while the item is queued, because no Action is recorded for
                // this step.
                if (!item.ContainsSelfbookLink && item.Attachments != null)
                {
                    await _messagingRepository.MarkAttachmentsAsKeptInCloudAsync(item.MessageId);
                }

                // Each step checks its own Action history and returns early when it is done or out
                // of retries, so repeating the sequence each tick redoes only unfinished work. The
                // save is attempted even when the adding mark failed.
                await MarkMessageAsAddingToPatientRecord(item); 
                await SaveToClinicalSystem(item);
                // Read-coding applies only to outgoing messages saved directly through the
                // clinical system, not to those saved through the cloud.
                if (item.ClinicalSystemUpdateRequest.IsOutgoing && item.Actions.Any(ac => ac.ActionType == ActionTypeEnum.SaveToClinicalSystemLocally && ac.Succeeded))
                {
                    await MarkMessageAsReadCoded(item);
                }
                await MarkMessageAsAddedToPatientRecordAsync(item);
            }
            catch (Exception ex)
            {
                // An exception skips the remaining steps for this tick, and they run again on the
                // next one.
                Logger.Warn(ex, nameof(ProcessItem));
            }

            return updatedWithAttachments;
        }

        private async Task MarkMessageAsAddingToPatientRecord(QueueItem item)
        {
            var attempts = item.Actions.Where(ac => ac.ActionType == ActionTypeEnum.AddingToPatientRecord);
            // Retries stop only once failures exceed three, so at most four failed attempts are
            // made.
            if (attempts.Any(s => s.Succeeded) || attempts.Where(s => !s.Succeeded).Count() > 3) return; // already marked or too many attempts

            try
            {
                // A success is recorded only after the repository call returns. The returned
                // message is not used here.
                var message = await _inTrayRepository.MarkMessageAsAddingToPatientRecordAsync(item.MessageId);
                Logger.Info($"Attempting to mark message as adding to Patient record: {item.MessageId} for Practice: {item.PracticeId} with messagetype: {item.ContainsSelfbookLink}", nameof(MarkMessageAsAddingToPatientRecord));
                item.Actions.Add(new Action(ActionTypeEnum.AddingToPatientRecord, true));
            }
            catch (Exception ex)
            {
                Logger.Info($"Error attempting to mark message as adding to Patient record: {item.MessageId} for Practice: {item.PracticeId} with messagetype: {item.ContainsSelfbookLink}", nameof(MarkMessageAsAddingToPatientRecord));
                Logger.Info(ex.GetFullMessage(), nameof(MarkMessageAsAddingToPatientRecord));
                item.Actions.Add(new Action(ActionTypeEnum.AddingToPatientRecord, false, ex.GetFullMessage()));
            }
        }

        public readonly struct InternalClinicalSystemUpdateRequest
        {
            public string PatientClinicalSystemId { get; }
            public PatientContactChannel PatientContactChannel { get; }
            public string ConsultationText { get; }
            public string MessageId { get; }
            public AttachmentUploadRecord[] Attachments { get; }
            public bool IsOutgoing { get; }
            public bool IsPatientReply { get; }
            public bool IsToClinician { get; }
            public CodedTerm AdditionalCode { get; }
        }

        private async Task MarkMessageAsAddedToPatientRecordAsync(QueueItem item)
        {
            // CanMarkAsAddedToPatientRecord already requires a succeeded save. Together the two
            // checks skip items that are unsaved, already marked, or have four failed marks.
            if (!item.HasBeenSavedToPatientRecord || !item.CanMarkAsAddedToPatientRecord) return; // not saved yet, already marked or too many attempts

            try
            {
                var message = await _inTrayRepository.MarkMessageAsAddedToPatientRecordAsync(item.MessageId);
                Logger.Info($"Attempting to mark message as added to Patient record: {item.MessageId} for Practice: {item.PracticeId} with messagetype: {item.ContainsSelfbookLink}", nameof(MarkMessageAsAddedToPatientRecordAsync));
                item.Actions.Add(new Action(ActionTypeEnum.AddedToPatientRecord, true));
                // Listeners receive the message returned by the repository, so they see its
                // updated filing state.
                _eventAggregator.Publish(new MessageFilingStatusChangedEvent(this, message));
            }
            catch (Exception ex)
            {
                Logger.Info($"Error attempting to mark message as added to Patient record: {item.MessageId} for Practice: {item.PracticeId} with messagetype: {item.ContainsSelfbookLink}", nameof(MarkMessageAsAddedToPatientRecordAsync));
                Logger.Info(ex.GetFullMessage(), nameof(MarkMessageAsAddedToPatientRecordAsync));
                item.Actions.Add(new Action(ActionTypeEnum.AddedToPatientRecord, false, ex.GetFullMessage()));
            }
        }

        private async Task SaveToClinicalSystem(QueueItem item)
        {
            // The state is read before the retry check, so the clinical system is queried on every
            // call.
            var clinicalSystemState = BuddyState.ClinicalSystem.GetSystemState();

            if (!item.CanSaveToPatientRecord) return; // we've succeeded already or too many attempts have been made

            // Saving locally needs a patient id in the update request and fewer than three local
            // failures.
            var canSaveLocally = item.ClinicalSystemUpdateRequest.PatientClinicalSystemId != null && !item.HasExhaustedAttemptsToSaveLocally;
            // An already logged-in session and an already selected patient count as usable states,
            // alongside plain success.
            var clinicalSystemAvailable = clinicalSystemState.GetErrorCode() == CALL_RESULT.SUCCESS
                || clinicalSystemState.GetErrorCode() == CALL_RESULT.ALREADY_LOGGED_IN
                || clinicalSystemState.GetErrorCode() == CALL_RESULT.PATIENT_ALREADY_SELECTED;

            if (!canSaveLocally || !clinicalSystemAvailable)
            {
                // Passing canSaveLocally as the ignore flag means the selfbook already-saved error
                // is tolerated only when a local save was possible but the clinical system was
                // unavailable. An exception from this cloud call is not caught in this method.
                await SaveToClinicalSystemViaCloudAsync(item, canSaveLocally);
                return;
            }

            try
            {
                // A false result without an exception falls back to the cloud and records no local
                // failure.
                if (await BuddyState.ClinicalSystem.TryAddToClinicalRecordAsync(item.ClinicalSystemUpdateRequest))
                {
                    Logger.Info($"Attempting to create conversation for message {item.MessageId} from Practice {item.PracticeId} with messagetype {item.ContainsSelfbookLink}", nameof(SaveToClinicalSystem));
                    item.Actions.Add(new Action(ActionTypeEnum.SaveToClinicalSystemLocally, true));
                    return;
                }

                Logger.Info($"Attempting to upload conversation to cloud for message {item.MessageId} from Practice {item.PracticeId} with messagetype {item.ContainsSelfbookLink}", nameof(SaveToClinicalSystem));
                await SaveToClinicalSystemViaCloudAsync(item, false);
            }
            catch (Exception ex)
            {
                // This catch also receives failures of the cloud fallback inside the try and
                // records them as local failures. Three such failures turn off local saving
                // through HasExhaustedAttemptsToSaveLocally.
                Logger.Info($"Error attempting to save conversation for message {item.MessageId} from Practice {item.PracticeId} with messagetype {item.ContainsSelfbookLink}", nameof(SaveToClinicalSystem));
                item.Actions.Add(new Action(ActionTypeEnum.SaveToClinicalSystemLocally, false, ex.GetFullMessage()));
            }
        }

        private async Task SaveToClinicalSystemViaCloudAsync(QueueItem item, bool ignoreSelfbookSaveError)
        {
            // Selfbook messages use their own cloud endpoint.
            var result = item.ContainsSelfbookLink
                ? await _messagingRepository.SaveSelfbookToClinicalSystemAsync(item.MessageId)
                : await _messagingRepository.SaveToClinicalSystemAsync(item.MessageId);

            if (result.StatusCode == HttpStatusCode.OK)
            {
                Logger.Info($"Succeeded in uploading conversation to cloud for message {item.MessageId} from Practice {item.PracticeId} with messagetype {item.ContainsSelfbookLink}", nameof(SaveToClinicalSystem));
                item.Actions.Add(new Action(ActionTypeEnum.SaveToClinicalSystemViaCloud, true));
                return;
            }

            // Nothing is recorded on this path, so the attempt does not count toward the retry
            // limit and the save is tried again on the next tick.
            if (ignoreSelfbookSaveError && item.ContainsSelfbookLink && !string.IsNullOrEmpty(result.Error?.Message) && string.Equals(result.Error.Message, IgnoredSelfbookSaveErrorMessage))
            {
                return;
            }

            Logger.Info($"Bad status code saving conversation {item.MessageId} from Practice {item.PracticeId} with messagetype {item.ContainsSelfbookLink} to EMIS server", nameof(SaveToClinicalSystem));
            Logger.Info(result.Error?.GetFullMessage(), nameof(SaveToClinicalSystem));
            item.Actions.Add(new Action(ActionTypeEnum.SaveToClinicalSystemViaCloud, false, result.Error?.GetFullMessage() ?? string.Empty));
            // Once this failure uses up the retries, for example on a fourth failed cloud save,
            // the message is marked as not filed and listeners are told. Later ticks then skip the
            // save.
            if (!item.CanSaveToPatientRecord)
            {
                var message = await _inTrayRepository.MarkMessageAsNotFiledToPatientRecordAsync(item.MessageId);
                _eventAggregator.Publish(new MessageFilingStatusChangedEvent(this, message));
            }
        }

        private async Task MarkMessageAsReadCoded(QueueItem item)
        {
            var attempts = item.Actions.Where(ac => ac.ActionType == ActionTypeEnum.MarkMessageAsReadCoded);
            // Stops after a success, or once more than three failures are recorded, so at most
            // four attempts fail.
            if (attempts.Any(s => s.Succeeded) || attempts.Where(s => !s.Succeeded).Count() > 3) return; // we've succeeded already or too many attempts have been made

            try
            {
                await _messagingRepository.MarkMessageAsReadCodedAsync(item.MessageId);
                Logger.Info($"Succeeded in marking conversation as read code: {item.MessageId} for Practice: {item.PracticeId} with messagetype: {item.ContainsSelfbookLink}", nameof(MarkMessageAsReadCoded));
                item.Actions.Add(new Action(ActionTypeEnum.MarkMessageAsReadCoded, true));
            }
            catch (Exception ex)
            {
                Logger.Info($"Moronic exception in MarkMessageAsReadCoded: conversation for message {item.MessageId} from Practice {item.PracticeId} with messagetype {item.ContainsSelfbookLink}", nameof(MarkMessageAsReadCoded));
                Logger.Info(ex.GetFullMessage(), nameof(MarkMessageAsReadCoded));
                item.Actions.Add(new Action(ActionTypeEnum.MarkMessageAsReadCoded, false, ex.GetFullMessage()));
            }
        }

        /// <summary>
        /// Any read or parse error is logged and leaves Queue empty, so a later SaveToDisk
        /// overwrites the unreadable file.
        /// </summary>
        private void LoadFromDisk()
        {
            try
            {
                var xmlSerializer = CreateSerializer();

                if (File.Exists(_filePath))
                {
                    using (var file = new FileStream(_filePath, FileMode.Open))
                    {
                        var queue = (List<QueueItem>)xmlSerializer.Deserialize(file);
                        foreach (var queueItem in queue)
                        {
                            // Items read with an empty Id get a new one, so ids stay distinct.
                            if (queueItem.Id == Guid.Empty)
                            {
                                queueItem.Id = Guid.NewGuid();
                            }
                        }

                        Queue = queue;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, ex.Message);
            }
        }

        private void SaveToDisk()
        {
            try
            {
                var xmlSerializer = CreateSerializer();

                // FileMode.Create truncates an existing file, so each save replaces the whole
                // stored queue.
                using (var file = new FileStream(_filePath, FileMode.Create))
                {
                    // Serializes a copy of the list rather than Queue itself.
                    xmlSerializer.Serialize(file, Queue.ToList());
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, ex.Message);
            }
        }

        private XmlSerializer CreateSerializer()
        {
            return new XmlSerializer(typeof(List<QueueItem>));
        }
    }
}
