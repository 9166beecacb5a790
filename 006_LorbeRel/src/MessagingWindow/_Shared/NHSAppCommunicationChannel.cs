using System;

namespace TordeNia.Widget.MessagingWindow
{
    public class NHSAppCommunicationChannel : ICommunicationChannel
    {
        public NHSAppCommunicationChannel()
        {
            Type = TordeNia.Common.Enums.PatientContactChannel.NHSApp;
#if DEBUG
            IsEditable = false;
            ShowExplanation = false;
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
