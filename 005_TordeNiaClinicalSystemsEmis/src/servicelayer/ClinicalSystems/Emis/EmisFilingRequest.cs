namespace TordeNia.Widget.TargetSystems.Emis
{
    public class EmisFilingRequest
    {

        public EmisFilingRequest()
        {
            
        }

        public string MedicalRecord { get; internal set; }

        //patient id
        public string PatientId { get; internal set; }

        //Path to attachment
        public string AttachmentPath { get; internal set; }
    }
}
