/*
 * Holds what is shown once a message or video invite has gone out. One of two RefreshData
 * overloads fills the patient, number, text and banner fields, most of them set through
 * SetProperty so bindings are notified, and the OK command closes the owning window. The video
 * overload also passes the session to the injected join-call view model, whose copy-link banner
 * flag this class exposes directly.
 */
using System;
using TordeNia.Common.Enums;
using TordeNia.Widget.DataAccess.Video;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Video;

namespace TordeNia.Widget.MessagingWindow
{
    public class MessageSentViewModel : ViewModelBase
    {
        private string _text;
        private string _patientNameAgeGender;
        private string _mobileNumber;
        private string _dateTimeDetails;
        private bool _isVideoInvite;
        private string _messageSentBannerText;

        public MessageSentViewModel(IJoinCallViewModel joinCallViewModel)
        {
            JoinCallViewModel = joinCallViewModel;
            OkCommand = new RelayCommand(ExecuteOk);
        }

        public bool IsVideoInvite
        {
            get => _isVideoInvite;
            set => SetProperty(ref _isVideoInvite, value);
        }

        /// <summary>
        /// Read from the join-call view model on each get; this class raises no change notification
        /// for it.
        /// </summary>
        public bool IsCopyLinkBannerVisible => JoinCallViewModel.IsCopyLinkBannerVisible;

        public string PatientNameAgeGender
        {
            get => _patientNameAgeGender;
            set => SetProperty(ref _patientNameAgeGender, value);
        }

        public string MobileNumber
        {
            get => _mobileNumber;
            set => SetProperty(ref _mobileNumber, value);
        }

        /// <summary>
        /// Plain auto-property, so setting it raises no change notification; the first RefreshData
        /// overload sets it to true only when a schedule time is given.
        /// </summary>
        public bool IsScheduleDetailsVisible { get; set; }

        /// <summary>
        /// Also a plain auto-property, assigned only by the text-message overload of RefreshData.
        /// </summary>
        public string Subject { get; set; }

        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }

        public string DateTimeDetails
        {
            get => _dateTimeDetails;
            set => SetProperty(ref _dateTimeDetails, value);
        }
        
        public IJoinCallViewModel JoinCallViewModel { get; }

        /// <summary>
        /// Cuts off the character before '(' and everything after it: for "X Y (40, M)" the '(' is
        /// at index 4, so the length is 3 and the result is "X Y". The value must contain '(' at
        /// index 1 or later, or Substring throws.
        /// </summary>
        public string PatientName => PatientNameAgeGender.Substring(0, PatientNameAgeGender.IndexOf('(') - 1);

        public string RecipientName { get; private set; }

        public System.Windows.Input.ICommand OkCommand { get; }

        public string MessageSentBannerText
        {
            get => _messageSentBannerText;
            private set => SetProperty(ref _messageSentBannerText, value);
        }

        /// <summary>
        /// Text-message path: the banner reads, for example, "Message sent to SMS", and when
        /// scheduledDateTime has a value it adds " schedule for" and that value in its default
        /// string form.
        /// </summary>
        public void RefreshData(string patientNameAgeGender, string recipientName, string customMobileNumber, string messageText,
        string subject, PatientContactChannel patientContactChannel, DateTime? scheduledDateTime)
        {
            RecipientName = recipientName;
            PatientNameAgeGender = patientNameAgeGender;
            MobileNumber = customMobileNumber;
            Text = messageText;
            Subject = subject;

            if (scheduledDateTime.HasValue)
            {
                IsScheduleDetailsVisible = true;
                MessageSentBannerText = $"Message {GetFormattedDeliveryChannel(patientContactChannel)} schedule for {scheduledDateTime}";
            }
            else
            {
                MessageSentBannerText = $"Message {GetFormattedDeliveryChannel(patientContactChannel)}";
            }
        }

        /// <summary>
        /// Maps a channel to the phrase used in the banner; any channel not listed gives plain
        /// "sent".
        /// </summary>
        private string GetFormattedDeliveryChannel(PatientContactChannel sentViaChannel)
        {
            switch (sentViaChannel)
            {
                case PatientContactChannel.Email: return "sent to email";
                case PatientContactChannel.SMS: return "sent to SMS";
                case PatientContactChannel.Email_and_SMS: return "sent to email and SMS";
                default: return "sent";
            }
        }

        /// <summary>
        /// Video path: the banner reads PatientName, so PatientNameAgeGender is assigned first.
        /// videoSession must not be null, since its Message is read before Initialize is called.
        /// </summary>
        public void RefreshData(string patientNameAgeGender, string customMobileNumber, CreateVideoSessionReponse videoSession)
        {
            IsVideoInvite = true;

            PatientNameAgeGender = patientNameAgeGender;
            Text = videoSession.Message;
            MobileNumber = customMobileNumber;
            MessageSentBannerText = $"Video invite sent to {PatientName}";
            JoinCallViewModel.Initialize(videoSession);
        }

        private void ExecuteOk(object obj)
        {
            // Does nothing when no owning window is set.
            OwningWindow?.Close();
        }
    }
}
