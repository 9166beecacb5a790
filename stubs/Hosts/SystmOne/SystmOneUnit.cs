// Stands in for a practice's SystmOne unit as its client integration service sees it: answers each function from the
// records in SystmOne.xml and adds to them the events that are filed, with their read codes and attachments.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Hosts.SystmOne
{
    /// <summary>
    /// Keeps the unit as one XML tree loaded from an embedded resource, and each public instance
    /// method locks that tree while using it. Answer matches the request's APIKey to an Integration
    /// entry, dispatches on Function and returns the result beside copies of the request's other
    /// elements, with FunctionParameters left out; an unknown key or function gives an error marked
    /// permanent. OpenPatient sets what GetCurrentActivity reports. Filed events carry the unit's
    /// user and site and the caller's software, and one counter starting at 2000 numbers events and
    /// attachments alike, so a first filing with one attachment gets E2000 and D2001.
    /// </summary>
    public sealed class SystmOneUnit
    {
        /// <summary>The error SystmOne gives for a patient it has no record of.</summary>
        public const string NoSuchRecord = "Error 4, Open non-existent patient record";
        private static readonly XNamespace DocumentNamespace = "http://tempuri.org/XMLSchema.xsd";

        private readonly XElement _unit;
        private int _nextId = 2000;

        private SystmOneUnit(XElement unit)
        {
            _unit = unit;
        }

        public static SystmOneUnit Load()
        {
            using var stream = typeof(SystmOneUnit).Assembly.GetManifestResourceStream("Hosts.SystmOne.SystmOne.xml");
            return new SystmOneUnit(XElement.Load(stream));
        }

        /// <summary>Opens that patient's record in SystmOne, as the user would; null closes it.</summary>
        public void OpenPatient(string nhsNumber)
        {
            lock (_unit)
            {
                _unit.Element("OpenPatient").SetAttributeValue("NHSNumber", nhsNumber);
            }
        }

        /// <summary>The events of the patient's record, as stored: attributes, read codes, free text and attachments.</summary>
        public XElement[] Events(string nhsNumber)
        {
            lock (_unit)
            {
                return Patient(nhsNumber)?.Element("Clinical").Elements("Event").Select(e => new XElement(e)).ToArray() ?? new XElement[0];
            }
        }

        /// <summary>Takes an event out of the patient's record, as when the user does not save it.</summary>
        public void DiscardEvent(string nhsNumber, string eventUid)
        {
            lock (_unit)
            {
                Patient(nhsNumber)?.Element("Clinical").Elements("Event").Where(e => (string)e.Attribute("EventUID") == eventUid).Remove();
            }
        }

        public XElement Answer(XElement request)
        {
            lock (_unit)
            {
                var function = (string)request.Element("Function");
                var parameters = request.Element("FunctionParameters") ?? new XElement("FunctionParameters");
                var software = _unit.Elements("Integration").FirstOrDefault(i => (string)i.Attribute("APIKey") == (string)request.Element("APIKey"));
                XElement response;
                if (software == null)
                {
                    response = Error("The API key is not recognised", permanent: true);
                }
                else
                {
                    switch (function)
                    {
                        case "GetOrganisationMetaData":
                            response = new XElement("Response", new XElement("Site", new XElement("ID", (string)_unit.Element("Site").Attribute("ID"))));
                            break;
                        case "GetCurrentActivity":
                            response = GetCurrentActivity();
                            break;
                        case "GetPatientRecord":
                            response = GetPatientRecord(parameters);
                            break;
                        case "GetDocument":
                            response = GetDocument(parameters);
                            break;
                        case "UpdatePatientRecord":
                            response = UpdatePatientRecord(parameters, (string)software.Attribute("Software"));
                            break;
                        default:
                            response = Error($"Unknown function {function}", permanent: true);
                            break;
                    }
                }

                return new XElement("ClientIntegrationResponse",
                    request.Elements().Where(e => e.Name != "FunctionParameters").Select(e => new XElement(e)),
                    response);
            }
        }

        private XElement GetCurrentActivity()
        {
            var open = (string)_unit.Element("OpenPatient").Attribute("NHSNumber");
            return string.IsNullOrEmpty(open)
                ? new XElement("Response", new XElement("Activity", "Appointments"))
                : new XElement("Response", Identity(open), new XElement("Activity", "Patient record"));
        }

        private XElement GetPatientRecord(XElement parameters)
        {
            var nhsNumber = NhsNumber(parameters);
            var patient = Patient(nhsNumber);
            if (patient == null)
            {
                return Error(NoSuchRecord);
            }

            var filter = parameters.Element("Filter");
            var withAttachments = (string)filter?.Element("Attachments") == "Y";
            return new XElement("Response",
                Identity(nhsNumber),
                (string)filter?.Element("Demographics") == "Y" ? new XElement(patient.Element("Demographics")) : null,
                new XElement("Clinical", patient.Element("Clinical").Elements("Event").Select(e => new XElement("Event",
                    e.Attributes(),
                    withAttachments ? e.Elements("Attachment").Select(a => new XElement("Attachment", a.Attributes())) : null))));
        }

        private XElement GetDocument(XElement parameters)
        {
            var uid = (string)parameters.Element("DocumentUID");
            var document = Patient(NhsNumber(parameters))?.Descendants("Attachment").FirstOrDefault(a => (string)a.Attribute("DocumentUID") == uid);
            return document == null
                ? Error($"No document {uid}")
                : new XElement("Response", new XElement(DocumentNamespace + "DocumentFile", document.Value));
        }

        private XElement UpdatePatientRecord(XElement parameters, string software)
        {
            var nhsNumber = NhsNumber(parameters);
            var patient = Patient(nhsNumber);
            if (patient == null)
            {
                return Error(NoSuchRecord);
            }

            var user = _unit.Element("User");
            var filed = new XElement("Event",
                new XAttribute("DateTime", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")),
                new XAttribute("UserName", (string)user.Attribute("Name")),
                new XAttribute("DoneBy", (string)user.Attribute("DoneBy")),
                new XAttribute("DoneAt", (string)_unit.Element("Site").Attribute("Name")),
                new XAttribute("Software", software),
                new XAttribute("EventUID", "E" + _nextId++));
            foreach (var item in parameters.Element("Clinical")?.Element("Event")?.Elements() ?? Enumerable.Empty<XElement>())
            {
                if (item.Name == "ClinicalCode")
                {
                    var code = item.Element("Code");
                    filed.Add(new XElement("ClinicalCode", new XAttribute("Code", (string)code?.Attribute("Code") ?? string.Empty),
                        new XAttribute("Scheme", (string)code?.Attribute("Scheme") ?? string.Empty), (string)item.Element("FreeText")));
                }
                else if (item.Name == "Attachment")
                {
                    var path = (string)item.Element("DocumentPath");
                    if (!File.Exists(path))
                    {
                        return Error($"Cannot read {path}");
                    }

                    var content = File.ReadAllBytes(path);
                    filed.Add(new XElement("Attachment", new XAttribute("FileName", Path.GetFileName(path)), new XAttribute("FileSize", content.Length),
                        new XAttribute("DocumentUID", "D" + _nextId++), Convert.ToBase64String(content)));
                }
            }

            patient.Element("Clinical").Add(filed);
            return new XElement("Response", Identity(nhsNumber), new XElement("EventUID", (string)filed.Attribute("EventUID")));
        }

        private XElement Patient(string nhsNumber) =>
            _unit.Elements("Patient").FirstOrDefault(p => (string)p.Attribute("NHSNumber") == nhsNumber);

        private static string NhsNumber(XElement parameters) => (string)parameters.Element("Identity")?.Element("NHSNumber");

        private static XElement Identity(string nhsNumber) => new XElement("Identity", new XElement("NHSNumber", nhsNumber));

        private static XElement Error(string message, bool permanent = false) =>
            new XElement("Response", new XElement("ErrorMessage", message), permanent ? new XElement("PermanentError", "Y") : null);
    }
}
