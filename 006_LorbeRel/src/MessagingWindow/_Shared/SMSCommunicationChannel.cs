using System;

namespace TordeNia.Widget.MessagingWindow
{
    public class SMSCommunicationChannel : ICommunicationChannel
    {
        public SMSCommunicationChannel()
        {
            Type = TordeNia.Common.Enums.PatientContactChannel.SMS;
#if DEBUG
            IsEditable = true;
            ShowExplanation = true;
#else
            IsEditable = false;
            ShowExplanation = false;
#endif
        }

        public string Content { get; set; }

        public TordeNia.Common.Enums.PatientContactChannel Type { get; set; }

        public bool IsEditable { get; }

        public bool ShowExplanation { get; }
    }
}
