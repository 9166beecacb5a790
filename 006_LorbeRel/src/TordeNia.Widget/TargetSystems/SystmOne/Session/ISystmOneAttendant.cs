using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Windows;
using System.Threading.Tasks;
using TordeNia.DataAccess.InTray;
using TordeNia.DataAccess.ReferenceData;
using TordeNia.Common;
using TordeNia.Common.Enums;
using TordeNia.Common.Patient;
using TordeNia.ClinicalSystems;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Patient;
using TordeNia.Widget.Common;

namespace TordeNia.Widget.TargetSystems.SystmOne.Session
{
    /// <summary>
    /// Interface for the class that controls calling and reconciling external systems
    /// </summary>
    public interface ISystmOneAttendant
    {
        /// <summary>
        /// Held as a SecureString rather than a plain string. It is filled from the adapter passed
        /// to SetTargetSystem.
        /// </summary>
        System.Security.SecureString TargetAPIKey { get; set; }
        string ClinicalCode { get; set; }

        Task CompleteFilingOperaionsAsync();

        /// <summary>Takes the API key and read code from the SystmOne adapter the practice uses.</summary>
        void SetTargetSystem(SystmOne systmOne);

        /// <summary>The SystmOne site the filings are made at.</summary>
        void SetClient(string siteNumber);

        /// <summary>Confirms the filings made for the patients since the last call.</summary>
        Task UpdatePatient();

    }
  

}
