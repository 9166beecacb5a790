using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Windows;
using System.Threading.Tasks;
using TordeNia.Common.Utilities;
using TordeNia.DataAccess.InTray;
using TordeNia.DataAccess.ReferenceData;
using TordeNia.Common;
using TordeNia.Common.Enums;
using TordeNia.Common.Patient;
using TordeNia.ClinicalSystems;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Patient;
using TordeNia.DataAccess.SymptomFilter;
using TordeNia.Widget.Common;

namespace TordeNia.Widget.TargetSystems.SystmOne.Session
{
    /// <summary>
    /// Interface for the class that controls calling and reconciling external systems
    /// </summary>
    public interface ISystmOneAttendant
    {
        System.Security.SecureString TargetAPIKey { get; set; }
        string ClinicalCode { get; set; }

        Task CompleteFilingOperaionsAsync();

    }
  

}
