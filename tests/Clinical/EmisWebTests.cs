/*
 * Drives EmisWeb against a local partner API host for three practice codes, building each instance
 * the way the application registers it. That means an EmisAPIManager factory that also keeps the
 * created manager in a field, settings answered by a DispatchProxy over a dictionary, a loopback
 * address, an ODS code, a token and a coding set. Tests call GetSystemState first, since an
 * unconnected instance answers SYSTEM_NOT_AWAILABLE. They then read details, switch the open
 * patient, file messages and attachments as consultations, and add and fetch documents. The
 * captured manager lets them read the record back directly to see what was filed, or that nothing
 * was.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading.Tasks;
using TordeNia.Common;
using TordeNia.Common.Enums;
using TordeNia.Tests.Hosts;
using TordeNia.Widget;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Patient;
using TordeNia.Widget.TargetSystems;
using TordeNia.Widget.TargetSystems.Emis;
using Xunit;

namespace TordeNia.Tests.Clinical
{
    /// <summary>
    /// EMIS Web through its partner API (the stand-in in stubs/Em_Pacc_WEB answers from its EmisWeb.xml):
    /// practice A81001 has patient 500123 open, practice A81002 has no patient open.
    /// </summary>
    public class EmisWebTests : IDisposable
    {
        private const string OpenPatient = "500123";
        private const string OtherPatient = "500124";

        /// <summary>
        /// Directory.CreateTempSubdirectory gives each test instance a unique folder; Dispose
        /// deletes it with everything written into it.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("emis").FullName;
        private EmisAPIManager _emisApiManager;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        // as DependencyHelper.ConfigureEmis registers it and ApplicationManager.CreateTargetSystem sets it up
        private EmisWeb CreateEmisWeb(string practiceCode = "A81001")
        {
            var loggerFactory = new BuddyNLoggerFactory();
            // Whenever EmisWeb calls this factory, the new manager is also kept in _emisApiManager
            // so tests can query the record with the same key and address. With several EmisWeb
            // instances in one test, the field holds whichever manager was created last.
            Func<SecureString, string, EmisAPIManager> emisApiManagerFactory = (apiKey, address) =>
                _emisApiManager = new EmisAPIManager(apiKey, address, new EmisResultMapper(), loggerFactory, new CacheFolder());

            var emisWeb = new EmisWeb(loggerFactory, Settings(), emisApiManagerFactory);
            emisWeb.SetIpAddress("127.0.0.1");
            emisWeb.AddOdsCode(practiceCode);
            // The token is built from the same practice code that AddOdsCode was given, so both
            // name one practice.
            emisWeb.AddSecurityToken(EmisWeb.CreateToken("TALNOVIK-SUPPLIER-01", practiceCode));
            // Coding takes the incoming and outgoing SMS codes and then their terms, followed by
            // the email pairs and the Read code version. An outgoing SMS is expected to file as
            // XaIrO with the term SMS to patient, and ReadCodeV2_Emis is expected to yield the
            // CTV2 scheme.
            emisWeb.CodingDetails = new Coding("XaIrN", "XaIrO", "SMS from patient", "SMS to patient", "XaPzS", "Email to patient",
                "XaQ7y", "Email to clinician", ReadCodeVersion.ReadCodeV2_Emis);
            return emisWeb;
        }

        [Fact]
        public void ReadsTheOpenPatientsDetailsFromTheRecord()
        {
            var emisWeb = CreateEmisWeb();

            // Besides reporting availability, this call connects the instance; without it, the
            // refusal test shows the id lookup answers SYSTEM_NOT_AWAILABLE.
            Assert.True(emisWeb.GetSystemState().IsAvailable);
            Assert.Equal(CALL_RESULT.SUCCESS, emisWeb.GetTargetSystemPatientID(out var patientId));
            var details = emisWeb.GetTargetSystemPatientDetails(patientId);

            Assert.Equal(CALL_RESULT.SUCCESS, details.callresult);
            Assert.Equal(OpenPatient, details.patient.ClinicalSystemPatientId);
            Assert.Equal("Mrs Jane Example", details.patient.FullName);
            Assert.Equal("9434765919", details.patient.NhsNumber);
            Assert.Equal("1975-04-12", details.patient.DateOfBirth);
            Assert.Equal("07700900123", details.patient.MobileNumber);
        }

        [Fact]
        public void SwapsToAnotherPatient()
        {
            var emisWeb = CreateEmisWeb();
            emisWeb.GetSystemState();

            Assert.True(emisWeb.ShowPatientInClinicalSystem(OtherPatient));
            Assert.Equal(OtherPatient, emisWeb.GetCurrentPatientId().PatientId);
            Assert.Equal("Sample", emisWeb.GetTargetSystemPatientDetails(OtherPatient).patient.LastName);

            // An unknown id returns false, and the repeated current-id check shows the open
            // patient was left unchanged.
            Assert.False(emisWeb.ShowPatientInClinicalSystem("999999"));
            Assert.Equal(OtherPatient, emisWeb.GetCurrentPatientId().PatientId);
        }

        [Fact]
        public async Task FilesAMessageWithItsReadCodeIntoTheRecord()
        {
            var emisWeb = CreateEmisWeb();
            emisWeb.GetSystemState();
            // This throws InvalidOperationException on an unconnected instance, as the refusal
            // test shows, so it must pass here after GetSystemState.
            emisWeb.AssertCanAddClinicalRecord();
            // No attachments are passed, so the filed consultation is expected to hold exactly one
            // element.
            var request = new ClinicalSystemUpdateRequest(OpenPatient, PatientContactChannel.SMS, "Your blood test results are normal", "m-1",
                null, true, false, false, null);

            Assert.True(await emisWeb.TryAddToClinicalRecordAsync(request));

            // The record is read through the captured manager rather than through EmisWeb. The
            // event's comment, SMS sent, comes from the SmsFilingDescription setting in Settings,
            // and its code and term come from the outgoing SMS pair in CodingDetails.
            var record = _emisApiManager.GetPatientMedicalRecord(OpenPatient).patientType;
            var consultation = Assert.Single(record.Item);
            var filed = (EventType)consultation.ElementList.Single().Item;
            Assert.Equal("Your blood test results are normal", filed.value);
            Assert.Equal("SMS sent", filed.comment);
            Assert.Equal("XaIrO", filed.code.value);
            Assert.Equal(StringCodeTypeScheme.CTV2, filed.code.scheme);
            Assert.Equal("SMS to patient", filed.code.displayTerm);
            // Nothing in this class sets the author id; it comes from the host's practice data.
            Assert.Equal("2001", consultation.author.AuthorUserInRoleRN.id);
        }

        [Fact]
        public async Task FilesAMessageWithItsAttachmentAsANumberedElementOfTheConsultation()
        {
            var emisWeb = CreateEmisWeb();
            emisWeb.GetSystemState();
            var file = Path.Combine(_folder, "Results.pdf");
            File.WriteAllBytes(file, new byte[] { 37, 80, 68, 70, 1 });
            var request = new ClinicalSystemUpdateRequest(OpenPatient, PatientContactChannel.SMS, "Your results are attached", "m-3",
                new[] { new AttachmentUploadRecord("Results.pdf", file) }, true, false, false, null);

            Assert.True(await emisWeb.TryAddToClinicalRecordAsync(request));

            var consultation = Assert.Single(_emisApiManager.GetPatientMedicalRecord(OpenPatient).patientType.Item);
            var attachment = consultation.ElementList.Single(e => e.Item is AttachmentType);
            Assert.Equal("Results.pdf", ((AttachmentType)attachment.Item).attachmentLabel);
            // The only attachment element carries sequence number 1, so numbering of the
            // consultation's elements starts at one.
            Assert.Equal("1", attachment.SequenceNumber.value);
        }

        [Fact]
        public void AddsADocumentToTheRecordAndFetchesItBack()
        {
            var emisWeb = CreateEmisWeb();
            emisWeb.GetSystemState();
            var file = Path.Combine(_folder, "Referral.pdf");
            File.WriteAllBytes(file, new byte[] { 37, 80, 68, 70, 1, 2, 3 });

            // Only ClinicalSystemPatientId is set, and it names the open patient; a different id
            // gets PATIENT_MISMATCH, as the refusal test shows.
            var added = emisWeb.SaveAttachmentToClinicalSystem(file, new PatientUpdate { ClinicalSystemPatientId = OpenPatient });
            var list = emisWeb.GetPatientAttachments(OpenPatient);

            Assert.Equal(CALL_RESULT.SUCCESS, added.callresult);
            Assert.Equal(CALL_RESULT.SUCCESS, list.callresult);
            // The existing document is listed by name without an extension, while the added one
            // keeps its file name and comes last, which the next line relies on.
            Assert.Equal(new[] { "Discharge letter", "Referral.pdf" }, list.Attachments.Select(a => a.DocumentName));
            // The document is fetched with _folder as target, and the returned DocumentFile path
            // must hold the same bytes as the original.
            var document = emisWeb.GetPatientAttachment(OpenPatient, list.Attachments.Last().DocumentUID, _folder);
            Assert.Equal(CALL_RESULT.SUCCESS, document.CallResult);
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(document.Response.DocumentFile));
        }

        [Fact]
        public async Task RefusesWhatCannotBeDoneAsItsCallersExpect()
        {
            // not connected yet, or no such practice database
            var emisWeb = CreateEmisWeb();
            // Before GetSystemState nothing is connected, so the id lookup fails and
            // AssertCanAddClinicalRecord throws.
            Assert.Equal(CALL_RESULT.SYSTEM_NOT_AWAILABLE, emisWeb.GetTargetSystemPatientID(out _));
            Assert.Throws<InvalidOperationException>(() => emisWeb.AssertCanAddClinicalRecord());
            // An unknown practice code makes GetSystemState itself fail, with SYSTEM_NOT_AWAILABLE
            // as its error code.
            var unknown = CreateEmisWeb("Z99999");
            Assert.False(unknown.GetSystemState().IsAvailable);
            Assert.Equal(CALL_RESULT.SYSTEM_NOT_AWAILABLE, unknown.GetSystemState().GetErrorCode());

            // no patient open in EMIS Web
            var noPatient = CreateEmisWeb("A81002");
            noPatient.GetSystemState();
            Assert.Equal(CALL_RESULT.GET_PATIENT_NO_PATIENT_SELECTED, noPatient.GetTargetSystemPatientID(out _));

            // a message or document for a patient who is not the one open
            emisWeb.GetSystemState();
            var request = new ClinicalSystemUpdateRequest(OtherPatient, PatientContactChannel.SMS, "text", "m-2", null, true, false, false, null);
            Assert.False(await emisWeb.TryAddToClinicalRecordAsync(request));
            var file = Path.Combine(_folder, "letter.pdf");
            File.WriteAllBytes(file, new byte[] { 1 });
            Assert.Equal(CALL_RESULT.PATIENT_MISMATCH,
                emisWeb.SaveAttachmentToClinicalSystem(file, new PatientUpdate { ClinicalSystemPatientId = OtherPatient }).callresult);
            // _emisApiManager holds the manager created last. A null Item list for the open
            // patient shows that the refused message filed no consultation.
            Assert.Null(_emisApiManager.GetPatientMedicalRecord(OpenPatient).patientType.Item);
            // Only the pre-existing document is listed, so the mismatched document was not added.
            Assert.Single(emisWeb.GetPatientAttachments(OpenPatient).Attachments);
        }

        /// <summary>
        /// DispatchProxy.Create returns an ISettingsProvider whose every call goes to
        /// SettingsValues.Invoke; the cast reaches that proxy to give it the dictionary.
        /// </summary>
        private static ISettingsProvider Settings()
        {
            var settings = DispatchProxy.Create<ISettingsProvider, SettingsValues>();
            ((SettingsValues)(object)settings).Values = new Dictionary<string, object>
            {
                ["SmsFilingDescription"] = "SMS sent",
                ["SmsNewMessageFilingDescription"] = "SMS conversation",
                ["EmailNewMessageFilingDescription"] = "Email sent"
            };
            return settings;
        }

        public class SettingsValues : DispatchProxy
        {
            public Dictionary<string, object> Values;

            /// <summary>
            /// Property getters arrive as get_Name, so removing get_ turns each into its dictionary
            /// key; reading SmsFilingDescription calls get_SmsFilingDescription and returns SMS
            /// sent. A name missing from the dictionary returns the type's default: zero or false
            /// for value types, null otherwise.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                return Values.TryGetValue(targetMethod.Name.Replace("get_", ""), out var value) ? value
                    : targetMethod.ReturnType.IsValueType ? Activator.CreateInstance(targetMethod.ReturnType) : null;
            }
        }
    }
}
