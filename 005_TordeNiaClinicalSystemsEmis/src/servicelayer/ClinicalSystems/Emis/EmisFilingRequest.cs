namespace TordeNia.Widget.TargetSystems.Emis
{
    /// <summary>
    /// Setters are internal, so only code in this assembly can fill a request; other assemblies can
    /// only read it.
    /// </summary>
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

        //What is filed: a MedicalRecord ("xml") or a document (its file type) in base64, and its name
        public string Data { get; internal set; }

        public string Type { get; internal set; }

        public string Name { get; internal set; }
    }
}
