using TordeNia.ClinicalSystems;
using TordeNia.Widget.ClinicalSystems;

namespace TordeNia.Widget.Manager
{
    public class TargetSystemResponse : ApplicationManagerResponse
    {
        public TargetSystemResponse() { }
        public TordeNia.Widget.ClinicalSystems.IClinicalSystemAdapter targetApplication { get; set; }
    }
}
