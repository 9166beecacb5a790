/*
 * Immutable answer to asking a clinical system for its current patient id, keeping the call result
 * to decide selection.
 */
using TordeNia.Common;

namespace TordeNia.Widget.ClinicalSystems;

public readonly struct ClinicalSystemPatientIdResponse
{
    readonly CALL_RESULT _result;
    readonly string      _systemName;

    public ClinicalSystemPatientIdResponse( CALL_RESULT result, string patientId, string systemName )
    {
        _result      = result;
        _systemName  = systemName;
        PatientId    = patientId;
    }

    public string PatientId { get; }

    /// <summary>
    /// Only CALL_RESULT.OK counts as selected; any other result, state codes included, reads false.
    /// </summary>
    public bool IsPatientSelected => _result == CALL_RESULT.OK;
}
