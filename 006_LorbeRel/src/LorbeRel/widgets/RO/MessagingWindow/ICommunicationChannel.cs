/*
 * Contract for one patient contact channel: the content and channel type are settable, while
 * editability and explanation visibility are read-only.
 */
using TordeNia.Common.Enums;
using TordeNia.Widget.Common.ViewModels;
using System;

namespace TordeNia.Widget.MessagingWindow
{
    public interface ICommunicationChannel
    {
        string Content { get; set; }
        PatientContactChannel Type { get; set; }
        bool IsEditable { get; }
        bool ShowExplanation { get; }
    }
}
