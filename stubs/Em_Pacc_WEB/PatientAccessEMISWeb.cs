// Stand-in for EMIS Web's COM partner API (Em_Pacc_WEB.PatientAccessEMISWeb), answering from the practice databases in EmisWeb.xml.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Em_Pacc_WEB
{
    /// <summary>
    /// EMIS Web as a partner application reaches it: one practice database per session, its logged-in user and
    /// organisation, the patient open in it, and the patients' records. What is filed is added to the open
    /// patient's record and comes back in later reads.
    /// </summary>
    public class PatientAccessEMISWeb
    {
        private const int TechnicalError = -1;
        private const int Succeeded = 1;
        private const int AccessDenied = 2;
        private const int UnableToConnect = 2;
        private const int NoActivePatient = 3;
        private const int NotFound = 3;
        private const int PatientNotFound = 4;

        private static readonly XNamespace MedicalRecord = "http://www.e-mis.com/emisopen/MedicalRecord";

        private readonly XElement _data = XElement.Load(Path.Combine(Path.GetDirectoryName(typeof(PatientAccessEMISWeb).Assembly.Location), "EmisWeb.xml"));
        private XElement _database;
        private string _sessionId;

        public object InitialiseWithSystemInfo(int applicationType, string address, string uci, string volumeGroup, string databaseName, string supplierId,
            out object cdb, out object productName, out object productVersion, out object loginId, out object error, out object outcome, out object sessionId)
        {
            _database = _data.Elements("Database").FirstOrDefault(d => (string)d.Attribute("name") == databaseName);
            _sessionId = _database == null ? null : Guid.NewGuid().ToString();

            cdb = databaseName;
            productName = "EMIS Web";
            productVersion = (string)_data.Attribute("version");
            loginId = (string)_database?.Attribute("loginId");
            sessionId = _sessionId ?? string.Empty;
            error = _database == null ? "No EMIS Web database " + databaseName : string.Empty;
            outcome = _database == null ? UnableToConnect : Succeeded;
            return outcome;
        }

        public object GetCurrentPatientID(string sessionId, out int patientId, out object error, out object outcome)
        {
            patientId = 0;
            if (IsSession(sessionId, out error, out outcome))
            {
                patientId = (int?)_database.Attribute("currentPatient") ?? 0;
                error = patientId == 0 ? "invalid scenario - no current patient" : string.Empty;
                outcome = patientId == 0 ? NoActivePatient : Succeeded;
            }

            return outcome;
        }

        public object GetCurrentUser(string sessionId, out object personXml, out object error, out object outcome)
        {
            personXml = IsSession(sessionId, out error, out outcome)
                ? _database.Element("Organisation").Descendants(MedicalRecord + "Person")
                    .First(p => (string)p.Element(MedicalRecord + "id") == (string)_database.Attribute("loginId")).ToString()
                : string.Empty;
            return outcome;
        }

        public object GetCurrentOrganisation(string sessionId, out object organisationXml, out object error, out object outcome)
        {
            organisationXml = IsSession(sessionId, out error, out outcome)
                ? _database.Element("Organisation").Element(MedicalRecord + "MedicalRecord").ToString()
                : string.Empty;
            outcome = outcome.ToString();
            return outcome;
        }

        public object SwapPatientUsingPatientID(string sessionId, int patientId, out object error, out object outcome)
        {
            if (IsSession(sessionId, out error, out outcome))
            {
                if (Patient(patientId) == null)
                {
                    error = "Patient " + patientId + " not found";
                    outcome = PatientNotFound;
                }
                else
                {
                    _database.SetAttributeValue("currentPatient", patientId);
                }
            }

            return outcome;
        }

        public object GetPatientMedicalRecord(string sessionId, int patientId, out object recordXml, out object error, out object outcome)
        {
            recordXml = string.Empty;
            if (IsSession(sessionId, out error, out outcome))
            {
                var patient = Patient(patientId);
                recordXml = patient?.Element(MedicalRecord + "MedicalRecord").ToString() ?? string.Empty;
                error = patient == null ? "Patient " + patientId + " not found" : string.Empty;
                outcome = patient == null ? NotFound : Succeeded;
            }

            return outcome;
        }

        public object FileToClinicalRecord(string sessionId, string password, string data, string type, string name, out object error, out object outcome)
        {
            if (IsSession(sessionId, out error, out outcome))
            {
                var patient = Patient((int?)_database.Attribute("currentPatient") ?? 0);
                if (patient == null)
                {
                    error = "No patient record is open";
                    outcome = AccessDenied;
                    return outcome;
                }

                var record = patient.Element(MedicalRecord + "MedicalRecord");
                try
                {
                    if (type == "xml")
                    {
                        record.Add(XElement.Parse(data).Elements(MedicalRecord + "Consultation"));
                    }
                    else
                    {
                        var documentId = "D" + (patient.Elements("Document").Count() + 1);
                        var now = DateTime.Now;
                        patient.Add(new XElement("Document", new XAttribute("id", documentId), data));
                        record.Add(new XElement(MedicalRecord + "Attachment",
                            new XElement(MedicalRecord + "DocumentID", documentId),
                            new XElement(MedicalRecord + "DocumentName", name),
                            new XElement(MedicalRecord + "Size", Convert.FromBase64String(data).Length),
                            new XElement(MedicalRecord + "TargetDate", now.ToString("yyyy-MM-dd")),
                            new XElement(MedicalRecord + "TargetTime", now.ToString("HH:mm:ss")),
                            new XElement(MedicalRecord + "DocumentType", type)));
                    }
                }
                catch (Exception exception)
                {
                    error = exception.Message;
                    outcome = TechnicalError;
                }
            }

            return outcome;
        }

        public object GetAttachmentsSummaryForPatientIDWithError(string sessionId, int patientId, out object attachmentsXml, out object error, out object outcome)
        {
            attachmentsXml = string.Empty;
            if (IsSession(sessionId, out error, out outcome))
            {
                var patient = Patient(patientId);
                attachmentsXml = patient == null
                    ? string.Empty
                    : new XElement(MedicalRecord + "MedicalRecord", patient.Element(MedicalRecord + "MedicalRecord").Elements(MedicalRecord + "Attachment")).ToString();
                error = patient == null ? "Patient " + patientId + " not found" : string.Empty;
                outcome = patient == null ? NotFound : Succeeded;
            }

            outcome = outcome.ToString();
            return outcome;
        }

        public object RetrieveAttachmentUsingPatientIDWithError(string sessionId, int patientId, string documentId, out object dataSectionXml, out object error,
            out object outcome)
        {
            dataSectionXml = string.Empty;
            if (IsSession(sessionId, out error, out outcome))
            {
                var document = Patient(patientId)?.Elements("Document").FirstOrDefault(d => (string)d.Attribute("id") == documentId);
                dataSectionXml = document == null ? string.Empty : new XElement("DataSection", document.Value).ToString();
                error = document == null ? "Document " + documentId + " not found" : string.Empty;
                outcome = document == null ? NotFound : Succeeded;
            }

            outcome = outcome.ToString();
            return outcome;
        }

        public void DisableRecordAccess()
        {
            _sessionId = null;
        }

        public void UnregisterApp()
        {
            _database = null;
        }

        private bool IsSession(string sessionId, out object error, out object outcome)
        {
            var isSession = _sessionId != null && sessionId == _sessionId;
            error = isSession ? string.Empty : "No EMIS Web session " + sessionId;
            outcome = isSession ? Succeeded : TechnicalError;
            return isSession;
        }

        private XElement Patient(int patientId)
        {
            return _database.Elements("Patient").FirstOrDefault(p => (int)p.Attribute("id") == patientId);
        }
    }
}
