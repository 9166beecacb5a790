// Stands in for the records of the talnoVik Demo practice system: answers the Demo commands from DemoPractice.xml and
// adds to the open patient's record the attachments that are saved to it.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Hosts.Demo
{
    public sealed class DemoPractice
    {
        public const string NoPatientSelected = "NO_PATIENT_SELECTED";
        public const string NoneFound = "none found";

        private readonly XElement _practice;
        private int _nextId = 2000;

        private DemoPractice(XElement practice)
        {
            _practice = practice;
        }

        public static DemoPractice Load()
        {
            using var stream = typeof(DemoPractice).Assembly.GetManifestResourceStream("Hosts.Demo.DemoPractice.xml");
            return new DemoPractice(XElement.Load(stream));
        }

        /// <summary>Opens that patient's record, as the user would; null closes it.</summary>
        public void OpenPatient(string patientId)
        {
            lock (_practice)
            {
                _practice.SetAttributeValue("OpenPatient", patientId);
            }
        }

        /// <summary>The patient's attachments, as stored: their names and content.</summary>
        public (string FileName, byte[] Content)[] Attachments(string patientId)
        {
            lock (_practice)
            {
                return Patient(patientId)?.Elements("Attachment")
                    .Select(a => ((string)a.Attribute("FileName"), Convert.FromBase64String(a.Value))).ToArray() ?? new (string, byte[])[0];
            }
        }

        public string Answer(string command)
        {
            lock (_practice)
            {
                var parts = command.Split('|');
                var patient = Patient((string)_practice.Attribute("OpenPatient"));
                if (patient == null)
                {
                    return parts[0] == "Attachments" ? NoneFound : NoPatientSelected;
                }

                switch (parts[0])
                {
                    case "Patient":
                        return string.Join(",", new[] { "Title", "Forename", "Surname", "Mobile", "PatientID", "SMSConsent" }.Select(n => (string)patient.Attribute(n)));
                    case "PatientID":
                        return (string)patient.Attribute("PatientID");
                    case "Attachments":
                        var attachments = patient.Elements("Attachment").Select(a => string.Join(",", (string)a.Attribute("UID"), (string)a.Attribute("FileName"),
                            Convert.FromBase64String(a.Value).Length, string.Empty, (string)a.Attribute("Owner"), (string)a.Attribute("DateWritten"))).ToArray();
                        return attachments.Length == 0 ? NoneFound : string.Join("|", attachments);
                    case "Attachment" when parts.Length == 3:
                        var attachment = patient.Elements("Attachment").FirstOrDefault(a => (string)a.Attribute("UID") == parts[1]);
                        if (attachment == null)
                        {
                            return NoneFound;
                        }

                        var path = Path.Combine(parts[2], (string)attachment.Attribute("FileName"));
                        File.WriteAllBytes(path, Convert.FromBase64String(attachment.Value));
                        return path;
                    case "SaveAttachment" when parts.Length == 2:
                        if (!File.Exists(parts[1]))
                        {
                            return "FILE_NOT_FOUND";
                        }

                        patient.Add(new XElement("Attachment", new XAttribute("UID", "A" + _nextId++), new XAttribute("FileName", Path.GetFileName(parts[1])),
                            new XAttribute("Owner", (string)_practice.Attribute("User")), new XAttribute("DateWritten", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")),
                            Convert.ToBase64String(File.ReadAllBytes(parts[1]))));
                        return "OK";
                    default:
                        return "UNKNOWN_COMMAND";
                }
            }
        }

        private XElement Patient(string patientId) =>
            string.IsNullOrEmpty(patientId) ? null : _practice.Elements("Patient").FirstOrDefault(p => (string)p.Attribute("PatientID") == patientId);
    }
}
