/*
 * Base for adapters to a target clinical application: subclasses supply the system name and the
 * patient id lookup, while the base holds window, process and practice details and raises events
 * when the patient changes or is refreshed. GetCurrentPatientId wraps the abstract lookup into a
 * response.
 */
using System;
using System.Linq;
using System.Security;
using TordeNia.Common;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Patient;
using TordeNia.Widget.Resources;

namespace TordeNia.Widget.TargetSystems;

public abstract class TargetApplicationBase
{
    public IntPtr WindowHandle;

    public int ProcessId;

    public string ErrorMessage;

    public abstract string TargetSystem { get; }

    protected TargetApplicationBase( ClinicalRecordsSystemType clinicalRecordsSystemType, IBuddyLogger logger )
    {
        Logger = logger;
        TargetSystemID = clinicalRecordsSystemType;
    }


    /// <summary>
    /// Extract the GP's patient id from the target application's screens
    /// </summary>
    public abstract CALL_RESULT GetTargetSystemPatientID( out string patientId );

    public abstract string GetClinicalSystemIdForPatient( PatientUpdate patient );
    

    protected IBuddyLogger Logger { get; }
    public ClinicalRecordsSystemType TargetSystemID { get; }

    public SecureString TargetAPIKey { get; set; }
    

    public string Address { get; set; }

    public event EventHandler<PatientUpdate> PatientChanged;

    public event EventHandler< PatientUpdate > PatientRefreshed;

    PatientUpdate _patient;

    public PatientUpdate Patient
    {
        get => _patient;
        // Raises PatientChanged on every assignment, even when the same patient or null is set
        // again; handlers run synchronously on the setter's thread.
        set
        {
            _patient = value;
            PatientChanged?.Invoke( this, _patient );
        }
    }

    public bool Running { get; set; }
    public bool VideoEnabled { get; set; }

    public string WindowTitleString { get; set; }
    
    public string ProcessName { get; set; }
    
    public string ODSCode { get; set; }
    
    public string PracticeName { get; set; }
    
    public string ErrorInformation { get; set; }
    
    public Coding CodingDetails { get; set; }

    public ClinicalSystemPatientIdResponse GetCurrentPatientId()
    {
        var callResult = GetTargetSystemPatientID( out string patientId );

        // A subclass may leave the out id null; it becomes an empty string, so a failed lookup
        // gives an empty id with IsPatientSelected false.
        return new ClinicalSystemPatientIdResponse( callResult, patientId ?? string.Empty, TargetSystem );
    }

    /// <summary>
    /// Lets subclasses raise PatientRefreshed, since an event can only be invoked inside its
    /// declaring class.
    /// </summary>
    protected void RaisePatientRefreshed( PatientUpdate patient )
    {
        PatientRefreshed?.Invoke( this, patient );
    }
}
