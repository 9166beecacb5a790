/*
 * Turns one conversation into bindable state for display. UpdateDetail copies a Conversation's
 * patient details, latest message time, filing state, status-change history and messages into
 * properties that raise change notifications. The filing state comes from the first message marked
 * Filed, and SetMessageFilingStatus sets FilingStatus, the filer, the time and the outcome text.
 * CanAddAttachments is recomputed whenever FilingStatus changes and whenever the Messages
 * collection changes, so it depends on both. A join-call view model is attached to the first
 * message only when the conversation is not filed and has a call link.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;

using TordeNia.DataAccess.InTray;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.Common.Extensions;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.DataAccess.InTray;
using TordeNia.Widget.ViewModels.InTray;
using TordeNia.Widget.Video;

namespace TordeNia.Widget.ViewModels.InTray
{
    public class InTrayConversationViewModel : ViewModelBase, IInTrayConversationViewModel
    {
        /// <summary>
        /// The {0} placeholder receives FilingUser and {1} receives FilingTime, formatted with the
        /// current culture; a null FilingTime formats as an empty string.
        /// </summary>
        private const string FiledText = "Filed to patient record by {0} at {1}";
        private const string ErrorText = "Sorry something went wrong saving to the record. Please contact support";
        /// <summary>
        /// Matches a whole run of mixed line breaks as one match, so SetMessagePreview turns
        /// "a\r\n\r\nb" into "a b" rather than "a  b".
        /// </summary>
        private readonly Regex _lineBreakPattern;

        protected readonly ITimeProvider _timeProvider;
        private readonly Func<IJoinCallViewModel> _joinCallViewModelFactory;
        private string _title;
        private bool _isSparse;
        private string _firstName;
        private string _lastName;
        private DateTime? _messageDateTime;
        private DateTime _dateOfBirth;
        private ConversationStatus _status;
        private bool _isVideoCall;
        private string _nhsNumber;
        private string _patientGender;
        private MessageFilingStatus _filingStatus;
        private bool _canIncludeAttachments;
        private bool _hasStatusChanges;
        private string _lastStatusChangedByName;
        private DateTime _lastStatusChangeTime;
        private string _filingMessage;
        private OperationResultStatus _filingResultStatus;
        private int _patientAge;
        private bool _isSelected;

        public InTrayConversationViewModel(
            ITimeProvider timeProvider, Func<IJoinCallViewModel> joinCallViewModelFactory)
        {
            _lineBreakPattern = new Regex("(\\r\\n|\\r|\\n)+");
            // IsSparse starts true unless the variable is exactly "0"; an unset variable gives
            // null, which also counts as true.
            _isSparse = Environment.GetEnvironmentVariable(TordeNiaWidget.MygpWidgetPharmacyOnlyEnvironmentVariable) != "0";
            Messages = new ObservableCollection<IMessageViewModel>();

            _timeProvider = timeProvider;
            _joinCallViewModelFactory = joinCallViewModelFactory;

            // Each Clear and Add on Messages recomputes CanAddAttachments, so its value stays in
            // step as UpdateDetail rebuilds the list.
            Messages.CollectionChanged += OnMessagesCollectionChanged;
        }

        private void OnMessagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SetCanAddAttachments();
        }

        /// <summary>
        /// While filing is in progress, attachments are allowed only if the latest patient message
        /// has none. Otherwise they are allowed only when NotFiled, so Filed or FilingError gives
        /// false.
        /// </summary>
        private void SetCanAddAttachments()
        {
            if (FilingStatus == MessageFilingStatus.FilingInProgress)
            {
                CanAddAttachments = !GetHasPatientAttachments();
                return;
            }

            CanAddAttachments = FilingStatus == MessageFilingStatus.NotFiled;
        }

        private bool GetHasPatientAttachments()
        {
            // OrderBy is a stable sort, so patient messages with equal times keep their list order
            // and the later-added one is taken. An empty list, or one with no patient message,
            // yields null and so false.
            var latestPatientMessage = Messages
                .OrderBy(m => m.MessageDateTime)
                .LastOrDefault(m => m.Role == MessageRole.Patient);
            return latestPatientMessage != null && latestPatientMessage.MessageAttachments.Any();
        }

        public string PatientClinicalSystemId { get; private set; }

        public ObservableCollection<IMessageViewModel> Messages { get; }

        public string ConversationId { get; set; }

	public string PatientId { get; set; }

        public string NhsNumber
        {
            get => _nhsNumber;
            set
            {
                if (_nhsNumber == value) return;
                _nhsNumber = value;
                RaisePropertyChanged();
            }
        }

        public string PatientGender
        {
            get => _patientGender;
            set
            {
                if (_patientGender == value) return;
                _patientGender = value;
                RaisePropertyChanged();
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (_title == value) return;
                _title = value;
                RaisePropertyChanged();
            }
        }

        public DateTime DateOfBirth
        {
            get => _dateOfBirth;
            set
            {
                if (_dateOfBirth == value) return;
                _dateOfBirth = value;
                RaisePropertyChanged();
                // The age is computed from the time provider's Now at the moment DateOfBirth
                // changes. It is not refreshed later as time passes.
                PatientAge = DateOfBirth.GetPatientAge(_timeProvider.Now);
            }
        }

        public int PatientAge
        {
            get => _patientAge;
            private set
            {
                if (_patientAge == value) return;
                _patientAge = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Unlike the guarded setters above, IsSparse, FirstName and LastName raise a notification
        /// even when the value is unchanged.
        /// </summary>
        public bool IsSparse
        {
            get => _isSparse;
            set
            {
                _isSparse = value;
                RaisePropertyChanged();
            }
        }

        public string FirstName
        {
            get => _firstName;
            set
            {
                _firstName = value;
                RaisePropertyChanged();
            }
        }

        public string LastName
        {
            get => _lastName;
            set
            {
                _lastName = value;
                RaisePropertyChanged();
            }
        }

        public DateTime? MessageDateTime
        {
            // Read-only and converted to local time on every read. Only UpdateDetail sets the
            // backing field, and it raises the notification by hand.
            get => _messageDateTime.HasValue ? _messageDateTime.Value.ToLocalTime() : (DateTime?)null;
        }

        public string MessagePreview { get; private set; }

        public ConversationStatusFilter ConversationStatusFilter { get; set; }

        public ConversationStatus Status
        {
            get => _status;
            set
            {
                if (_status == value) return;
                _status = value;
                RaisePropertyChanged();
            }
        }

        public bool IsVideoCall
        {
            get => _isVideoCall;
            set => SetProperty(ref _isVideoCall, value);
        }

        public bool CanAddAttachments
        {
            get => _canIncludeAttachments;
            private set
            {
                if (_canIncludeAttachments == value) return;
                _canIncludeAttachments = value;
                RaisePropertyChanged();
            }
        }

        public string LastReadDateTime { get; set; }

        public MessageFilingStatus FilingStatus
        {
            get => _filingStatus;
            set
            {
                if (_filingStatus == value) return;
                _filingStatus = value;
                RaisePropertyChanged();
                // Runs only on a real change, because the guard above returns early when the
                // status is unchanged.
                SetCanAddAttachments();
            }
        }

        public string FilingMessage
        {
            get => _filingMessage;
            protected set => SetProperty(ref _filingMessage, value);
        }

        public OperationResultStatus FilingResultStatus
        {
            get => _filingResultStatus;
            protected set => SetProperty(ref _filingResultStatus, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public bool HasStatusChanges
        {
            get => _hasStatusChanges;
            set
            {
                if (_hasStatusChanges == value) return;
                _hasStatusChanges = value;
                RaisePropertyChanged();
            }
        }

        public string LastStatusChangedByName
        {
            get => _lastStatusChangedByName;
            set
            {
                if (_lastStatusChangedByName == value) return;
                _lastStatusChangedByName = value;
                RaisePropertyChanged();
            }
        }

        public DateTime LastStatusChangeTime
        {
            // The getter returns local time, but the setter compares the raw stored value. Writing
            // back a value read from the getter can therefore count as a change.
            get => _lastStatusChangeTime.ToLocalTime();
            set
            {
                if (_lastStatusChangeTime == value) return;
                _lastStatusChangeTime = value;
                RaisePropertyChanged();
            }
        }

        protected string FilingUser { get; private set; }

        protected DateTime? FilingTime { get; private set; }

        /// <summary>
        /// Replaces all displayed state from the given conversation. The order of steps matters,
        /// because the message rebuild and the call check both read the FilingStatus set first.
        /// </summary>
        public void UpdateDetail(Conversation conversation)
        {
            ConversationId = conversation.ConversationId;
            PatientClinicalSystemId = conversation.PatientClinicalSystemId;
            NhsNumber = conversation.PatientNhsNumber;
            PatientGender = conversation.PatientGender;
            // Max over nullable values returns null for a conversation with no messages instead of
            // throwing.
            _messageDateTime = conversation.Messages.Select(m => (DateTime?)m.MessageDateTime).Max();
            RaisePropertyChanged(nameof(MessageDateTime));
            SetFilingStatus(conversation);
            SetConversationStatusMessage(conversation);
            // Clear raises a Reset notification and each later Add raises another.
            // CanAddAttachments is recomputed against the partly built list each time, and it ends
            // up reflecting every message.
            Messages.Clear();
            foreach (ConversationMessage message in conversation.Messages)
            {
                var messageViewModel = new MessageViewModel
                {
                    ConversationId = message.ConversationId,
                    MessageId = message.MessageId,
                    MessageDateTime = message.MessageDateTime,
                    Sender = new PersonViewModel
                    {
                        PersonId = message.SenderId,
                        Name = message.SenderName,
                        Role = message.SenderRole
                    },
                    Text = message.Text
		};
                foreach (MessageAttachment attachment in message.MessageAttachments)
                {
                    messageViewModel.MessageAttachments.Add(new MessageAttachmentViewModel
                    {
                        MessageId = attachment.MessageId,
                        AttachmentId = attachment.AttachmentId,
                        MimeType = attachment.MimeType,
                        Filename = attachment.Filename,
                        ConversationId = message.ConversationId,
                        PatientClinicalSystemId = PatientClinicalSystemId,
                        SizeInBytes = attachment.SizeInBytes
                    });
                }
                Messages.Add(messageViewModel);
            }

            var joinCallLink = conversation.JoinCallLink;
            // FilingStatus was just derived by SetFilingStatus, so a filed conversation never gets
            // a join-call view model.
            if (FilingStatus == MessageFilingStatus.NotFiled && joinCallLink != null)
            {
                IJoinCallViewModel call = _joinCallViewModelFactory();
                var vm = call;
                var model = new DataAccess.Video.CreateVideoSessionReponse();
                // First() is the conversation's first message, and Messages[0] is the view model
                // built from it in the same order. A call link on a conversation with no messages
                // would throw here.
                var message = conversation.Messages.First();
                model.MessageId = message.MessageId;
                model.CallAccessToken = joinCallLink.AccessToken;
                model.CallUrl = joinCallLink.Location;
                vm.CallModel = model;
                Messages[0].JoinCallViewModel = call;
            }
        }

        public void SetFilingStatusTransactionError()
        {
            // Changing FilingStatus to FilingError also makes CanAddAttachments false through the
            // setter.
            FilingStatus = MessageFilingStatus.FilingError;
            SetErrorMessage();
        }

        public void SetMessageFilingStatus(ConversationMessage message)
        {
            FilingStatus = message.FilingStatus;

            // With no update log, the filer is empty and FilingTime is null, so any filed text
            // would show empty placeholders.
            FilingUser = message.PatientRecordUpdateLog == null
                ? string.Empty
                : message.PatientRecordUpdateLog.UpdatedByName;
            FilingTime = message.PatientRecordUpdateLog?.UpdatedDateTime;

            // Only the in-progress and filed statuses update FilingMessage and FilingResultStatus.
            // Every other status leaves whatever text and result were set before.
            switch (message.FilingStatus)
            {
                case MessageFilingStatus.FilingInProgress:
                    SetIsFilingMessage();
                    break;
                case MessageFilingStatus.Filed:
                    SetIsFiledMessage();
                    break;
                default:
                    return;
            }
        }

        public void SetMessagePreview(string fullText)
        {
            // Null text gives an empty preview. Leading or trailing line breaks become single
            // spaces and are not trimmed.
            MessagePreview = fullText == null 
                ? string.Empty 
                : _lineBreakPattern.Replace(fullText, " ");
        }

        protected void SetErrorMessage()
        {
            FilingMessage = ErrorText;
            FilingResultStatus = OperationResultStatus.Error;
        }

        /// <summary>
        /// Virtual so derived classes can supply their own in-progress text. The base version shows
        /// the error text with an Error status.
        /// </summary>
        protected virtual void SetIsFilingMessage()
        {
            SetErrorMessage();
        }

        protected virtual void SetIsFiledMessage()
        {
            // For example, a filer "A" with a set time yields "Filed to patient record by A at "
            // followed by the time, with a Success status.
            FilingMessage = string.Format(FiledText, FilingUser, FilingTime);
            FilingResultStatus = OperationResultStatus.Success;
        }

        private void SetConversationStatusMessage(Conversation conversation)
        {
            // Skip(1) drops the first entry in list order, not the earliest by time. The latest
            // remaining entry by UpdatedDateTime is then shown; with three entries, it is the
            // later of the last two.
            var statusChanges = conversation.ConversationStatusChangeLog.Skip(1);
            var latestStatusChange = statusChanges.OrderBy(l => l.UpdatedDateTime).LastOrDefault();

            if (latestStatusChange != null)
            {
                LastStatusChangedByName = latestStatusChange.UpdatedByName;
                LastStatusChangeTime = latestStatusChange.UpdatedDateTime;
                // Both branches set HasStatusChanges the same way: true only when the log holds
                // more than one entry.
                HasStatusChanges = conversation.ConversationStatusChangeLog.Count > 1;
            }
            else
            {
                LastStatusChangedByName = string.Empty;
                // DateTime.MinValue marks "no change". The getter still passes it through
                // ToLocalTime.
                LastStatusChangeTime = DateTime.MinValue;
                HasStatusChanges = conversation.ConversationStatusChangeLog.Count > 1;
            }
        }


        private void SetFilingStatus(Conversation conversation)
        {
            // The cast to a nullable type lets FirstOrDefault return null when no message is
            // Filed, instead of a default value that cannot be told apart. The first Filed message
            // in list order wins.
            var filingMessage = conversation.Messages
                .Where(message => message.FilingStatus == MessageFilingStatus.Filed)
                .Select(message => (ConversationMessage?)message)
                .FirstOrDefault();

            if (!filingMessage.HasValue)
            {
                // Clears the filer and time, but FilingMessage and FilingResultStatus keep their
                // earlier values.
                FilingStatus = MessageFilingStatus.NotFiled;
                FilingUser = string.Empty;
                FilingTime = null;
                return;
            }

            // Reuses the per-message path, so filing from a loaded conversation and from a single
            // message update produce the same state.
            SetMessageFilingStatus(filingMessage.Value);
        }
    }
}
