/*
 * Contract for a window model holding source and rewritten text, each with a hint, for a chosen
 * contact channel; InitAsync returns void, so it cannot be awaited.
 */
using TordeNia.Common.Enums;
using TordeNia.Widget.Common.ViewModels;

namespace TordeNia.Widget.MessagingWindow
{
    public interface IImproveWithAIWindowModel
    {
        PatientContactChannel PatientContactChannel { get; set; }
        string SourceText { get; set; }
        string SourceTextHint { get; set; }
        string RewrittenText { get; set; }
        string RewrittenTextHint { get; set; }

        void InitAsync();

    }
}
