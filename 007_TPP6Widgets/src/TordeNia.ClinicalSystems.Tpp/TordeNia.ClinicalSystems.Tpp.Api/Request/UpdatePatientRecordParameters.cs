using System.Xml.Serialization;

namespace TordeNia.Widget.TargetSystems.SystmOne.Request
{
    /// <summary>
    /// https://webviewers.tpp-uk.com/online/system1/ehr/api/3.6/GPSuiteWebService.html?method=UpdatePatientRecord
    /// To update a patient's clinical record in SystmOne:
    /// Spine 2: GP2GPPatientRecordContent
    /// Spine direct: GP2GPPatientRecordContent (with the flag associated with spine direct set)
    /// CCE: CCEPatientRecordContent)
    /// </summary>
    public class UpdatePatientRecordParameters : FunctionParameters
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdatePatientRecordParameters"/> class.
        /// </summary>
        public UpdatePatientRecordParameters()
        {

        }

        /// <summary>
        /// Gets or sets the identity.
        /// </summary>
        /// <value>
        /// The identity.
        /// </value>
        public Identity Identity { get; set; }

        /// <summary>
        /// Gets or sets the clinical.
        /// </summary>
        /// <value>
        /// The clinical.
        /// </value>
        public Clinical Clinical { get; set; }

        /// <summary>
        /// Gets or sets the leave record open.
        /// </summary>
        /// <value>
        /// The leave record open.
        /// </value>
        public string LeaveRecordOpen { get; set; }
    }
}
