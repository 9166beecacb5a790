/*
 * Maps target-system state codes to localized text, built once in the static constructor and
 * exposed only through a read-only interface.
 */
using System.Collections.Generic;
using TordeNia.Common;

namespace TordeNia.Widget.TargetSystems;

public static class Localization
{
    /// <summary>
    /// Holds only the eight STATE_ codes; other CALL_RESULT values such as OK have no entry, so the
    /// indexer throws KeyNotFoundException for them.
    /// </summary>
    public static readonly IReadOnlyDictionary< CALL_RESULT, string > TargetSystemStates;

    static Localization()
    {
        // Strings are read from resources once, in the culture current at first use, and Add
        // throws on a duplicate key.
        var targetSystemStates = new Dictionary< CALL_RESULT, string >();
        targetSystemStates.Add( CALL_RESULT.STATE_NOT_FOUND,              Resources.Resources.I_Targetstate_Notfound );
        targetSystemStates.Add( CALL_RESULT.STATE_NOT_VISIBLE,            Resources.Resources.I_Targetstate_Notvisible );
        targetSystemStates.Add( CALL_RESULT.STATE_INITIALIZING,           Resources.Resources.I_Targetstate_Initializing );
        targetSystemStates.Add( CALL_RESULT.STATE_UNINITIALIZING,         Resources.Resources.I_Targetstate_Uninitializing );
        targetSystemStates.Add( CALL_RESULT.STATE_STRUCTURE_CHANGED,      Resources.Resources.I_Targetstate_Structurechanged );
        targetSystemStates.Add( CALL_RESULT.STATE_PATIENT_SELECT_STARTED, Resources.Resources.I_Targetstate_Patientselectstarted );
        targetSystemStates.Add( CALL_RESULT.STATE_PATIENT_SELECT_ENDED,   Resources.Resources.I_Targetstate_Patientselectended );
        targetSystemStates.Add( CALL_RESULT.STATE_PATIENT_DETAILS_CALLED, Resources.Resources.I_Targetstate_Patientdetailscalled );

        TargetSystemStates = targetSystemStates;
    }
}
