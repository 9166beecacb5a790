/*
 * Wraps a Patient Access COM object for Emis Web behind typed request/response methods.
 * InitializeWithID must run first: it turns the SecureString product key into the supplier ID,
 * registers, and stores the returned SessionID, which every later call passes back. Each call
 * reads its outcome from an out object, converts it to an integer and casts it to an enum. Success
 * payloads are XML strings, deserialized into MedicalRecordType or parsed with XDocument. Dispose
 * sets _isDisposed, so an exception from a call in progress becomes a DisposedMessage failure
 * instead of being rethrown.
 */
using TordeNia.Common;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.DataAccess.FileSystem;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace TordeNia.Widget.TargetSystems.Emis
{
    public class EmisAPIManager : IDisposable
    {
        /// <summary>
        /// Fixed value passed as the access password on every FileToClinicalRecord call.
        /// </summary>
        private const string FileRecordAccessPassword = "PASS";
        private const string DisposedMessage = "Connection with Emis Web was disposed while request was in progress";
        /// <summary>
        /// COM client created in the constructor, shared by all calls and released in Dispose.
        /// </summary>
        private Em_Pacc_WEB.PatientAccessEMISWeb _epa;
        private SecureString productKey;
        /// <summary>
        /// Out values from InitialiseWithSystemInfo, kept as fields so a failed initialisation can
        /// report all of them in ErrorInformation; oError and oOutcome are also reused by later
        /// calls.
        /// </summary>
        private object oCDB, oProductName, oProductVersion, oLoginID, oError, oOutcome;
        /// <summary>
        /// Field rather than local, so the error text of a later call can include the outcome of an
        /// earlier one.
        /// </summary>
        EmisWebEnums.EMIS_GET_MEDICALRECORD_OUTCOME calloutcome;
        private object oSessionID;
        /// <summary>
        /// Empty until InitializeWithID succeeds; all later requests pass this value.
        /// </summary>
        private string SessionID;
        /// <summary>
        /// Written by GetCurrentPatientID through its out argument.
        /// </summary>
        public int PatientID;
        private object oPatientDemographic;
        private readonly IClinicalSystemResultMapper _resultMapper;
        private readonly IBuddyLogger _logger;
        private readonly IFileSystemRepository _fileSystemRepository;
        /// <summary>
        /// Public and set before the COM object is released, so catch blocks in other methods can
        /// tell an in-flight failure caused by disposal from a real error.
        /// </summary>
        public bool _isDisposed = false;

        public int applicationType { get; set; }

        public string address { get; set; }

        public string uci { get; set; }

        public string volumeGroup { get; set; }

        public string supplierID { get; set; }

        public string ErrorInformation { get; set; }

        public EmisAPIManager(SecureString systemAPIKey, string address, IClinicalSystemResultMapper clinicalSystemResultMapper, IBuddyLoggerFactory buddyLoggerFactory,
            IFileSystemRepository fileSystemRepository)
        {
            productKey = systemAPIKey;
            this.address = address;
            _epa = new Em_Pacc_WEB.PatientAccessEMISWeb();
            _resultMapper = clinicalSystemResultMapper;
            this._logger = buddyLoggerFactory.GetLoggerFor<EmisAPIManager>();
            _fileSystemRepository = fileSystemRepository;
        }

        /// <summary>
        /// This method will be called when the object is to be discarded, such as when
        /// the parent security session ends. We use it to explicitly release resources.
        /// </summary>
        public void Dispose()
        {
            // Set first, so a request failing because of the unregister below is reported as
            // DisposedMessage.
            _isDisposed = true;

            // Nothing to do if Emis web was not initialised, i.e. remains null
            if (_epa != null)
            {
                // Record access is disabled before the app is unregistered.
                _epa.DisableRecordAccess();
                _epa.UnregisterApp();
            }
        }

        /// <summary>
        /// Copies the secret into an unmanaged BSTR only to build a managed string, then zeroes and
        /// frees the BSTR in finally, even if the conversion fails.
        /// </summary>
        private string GetString(SecureString ss)
        {
            IntPtr bstr = new System.IntPtr();
            try
            {
                bstr = Marshal.SecureStringToBSTR(ss);
                return Marshal.PtrToStringBSTR(bstr);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(bstr);
            }
        }
        /// <summary>
        /// Called to initialise registration with Emis Web
        /// </summary>
        public EmisWebEnums.EMIS_OUTCOME InitializeWithID(string databaseName)
        {
            EmisWebEnums.EMIS_OUTCOME final_result = EmisWebEnums.EMIS_OUTCOME.Unknown; ;
            // Fixed registration values: application type 3, and empty uci and volume group.
            applicationType = 3;
            uci = "";
            volumeGroup = "";
            // Keys that are null or shorter than 10 characters fail here, before any COM call.
            // Decryption and SessionID are then never touched.
            if ((productKey == null) || (productKey.Length < 10)) //validation failed
                return EmisWebEnums.EMIS_OUTCOME.Failure;

            string decrypted = GetString(productKey);
            // The decrypted product key is sent as the supplier ID.
            supplierID = decrypted;
            SessionID = "";

            try
            {
                ErrorInformation = "";
                _epa.InitialiseWithSystemInfo(applicationType, address, uci, volumeGroup, databaseName, supplierID,
                    out oCDB, out oProductName, out oProductVersion, out oLoginID, out oError, out oOutcome, out oSessionID);
            }
            catch
            {
                // Only a failure during disposal is turned into a result, with outcome Unknown;
                // any other exception propagates to the caller.
                if (_isDisposed)
                {
                    ErrorInformation = DisposedMessage;
                    return final_result;
                }
                else
                    throw;
            }

            // The outcome arrives as an object, so it is read through its string form. An outcome
            // of "0" would become enum value 0.
            final_result = (EmisWebEnums.EMIS_OUTCOME)Convert.ToInt32(oOutcome.ToString());
            if (final_result == EmisWebEnums.EMIS_OUTCOME.Success)
            {
                // Only a successful registration sets SessionID; on failure it stays empty.
                SessionID = oSessionID.ToString();
            }
            else
            {
                // The supplier ID is masked as asterisks so the product key never appears in the
                // error text.
                ErrorInformation = String.Format("InitialiseWithSystemInfo call failed. " +
                    "applicationType - {0}, address - {1}, uci - {2}, volumeGroup - {3}, databaseName - {4}, supplierID - {5}, " +
                    "oCDB - {6}, oProductName - {7}, oProductVersion - {8}, oLoginID - {9}, oError - {10}, oOutcome - {11}, oSessionID- {12}",
                    this.applicationType, this.address, this.uci, this.volumeGroup, databaseName, "********",
                    this.oCDB, this.oProductName, this.oProductVersion, this.oLoginID, this.oError, this.oOutcome, this.oSessionID);

            }
            return final_result;
        }

        public EmisWebEnums.EMIS_GET_PATIENTID_OUTCOME GetCurrentPatientID()
        {
            EmisWebEnums.EMIS_GET_PATIENTID_OUTCOME result = EmisWebEnums.EMIS_GET_PATIENTID_OUTCOME.Unknown;

            ErrorInformation = "";

            try
            {
                // PatientID is written directly by the out argument, so it keeps whatever the COM
                // call sets even when the outcome is an error.
                _epa.GetCurrentPatientID(SessionID, out PatientID, out oError,
                    out oOutcome);
            }
            catch (System.Exception)
            {
                if (_isDisposed)
                {
                    ErrorInformation = DisposedMessage;
                    return result;
                }
                else
                    throw;
            }

            result = (EmisWebEnums.EMIS_GET_PATIENTID_OUTCOME)Convert.ToInt32(oOutcome.ToString());

            // Success, NoPatientSelected and NoPatientSessions count as normal outcomes and leave
            // ErrorInformation empty.
            if (!((result == EmisWebEnums.EMIS_GET_PATIENTID_OUTCOME.Success) ||
                (result == EmisWebEnums.EMIS_GET_PATIENTID_OUTCOME.NoPatientSelected) ||
                (result == EmisWebEnums.EMIS_GET_PATIENTID_OUTCOME.NoPatientSessions)))
            {
                ErrorInformation = String.Format("GetCurrentPatientID call failed. SessionID - {0}, PatientID - {1}, oError - {2}, oOutcome - {3}", SessionID,
                    PatientID, oError.ToString(), oOutcome.ToString());
                // One specific OtherError text is remapped to NoPatientSelected. ErrorInformation
                // keeps the failure details, but callers see the same result as when no patient is
                // open.
                if (result == EmisWebEnums.EMIS_GET_PATIENTID_OUTCOME.OtherError)
                {
                    if (oError.ToString().Equals("invalid scenario - no current patient"))
                    {
                        result = EmisWebEnums.EMIS_GET_PATIENTID_OUTCOME.NoPatientSelected;
                    }
                }
            }
            return result;
        }

        public GetCurrentUserResponse GetCurrentUser()
        {
            object personType;
            object callOutcome;

            try
            {
                _epa.GetCurrentUser(SessionID, out personType, out oError,
                    out callOutcome);
            }
            catch
            {
                if (_isDisposed)
                {
                    ErrorInformation = DisposedMessage;
                    return new GetCurrentUserResponse(EmisWebEnums.EMIS_GET_CURRENT_USER_OUTCOME.OtherError, null);
                }
                else
                    throw;
            }

            int outcome = Convert.ToInt32(callOutcome.ToString());
            // A PersonType is built from the returned string only on Success; for every other
            // outcome the response carries null.
            PersonType result = outcome == (int)EmisWebEnums.EMIS_GET_CURRENT_USER_OUTCOME.Success ? new PersonType(personType as string) : null;
            return new GetCurrentUserResponse((EmisWebEnums.EMIS_GET_CURRENT_USER_OUTCOME)outcome, result);
        }

        /// <summary>
        /// Indented XML writer whose empty WriteStartDocument override means no XML declaration is
        /// written.
        /// </summary>
        public class XmlTextWriterNoDeclaration : XmlTextWriter
        {
            public XmlTextWriterNoDeclaration(System.IO.TextWriter w)
                : base(w)
            {
                this.Formatting = System.Xml.Formatting.Indented;
            }

            public override void WriteStartDocument()
            { }
        }

        /// <summary>
        /// Reader that reports an empty namespace for every node, so XML deserializes whatever
        /// namespace it declares.
        /// </summary>
        public class NamespaceIgnorantXmlTextReader : System.Xml.XmlTextReader
        {
            public NamespaceIgnorantXmlTextReader(System.IO.TextReader reader) : base(reader) { }

            public override string NamespaceURI
            {
                get { return ""; }
            }
        }

        #region Current Organisation
        /// <summary>
        /// Demographic information for the current organisation.
        /// </summary>
        public GetOrganisationResponse GetOrganisation()
        {
            object organisationXMLInfo;
            object organisationError;
            object callOutcome;
            try
            {
                _epa.GetCurrentOrganisation(SessionID, out organisationXMLInfo, out organisationError, out callOutcome);
            }
            catch
            {
                if (_isDisposed)
                {
                    ErrorInformation = DisposedMessage;
                    return new GetOrganisationResponse((int)EmisWebEnums.EMIS_GET_ORGANISATION_OUTCOME.OtherError, null);
                }
                else
                    throw;
            }
            // Unlike the other calls, the outcome is cast straight to string before conversion.
            int result = Convert.ToInt32((string)callOutcome);
            OrganisationInformation organisationInfo = result ==
                (int)EmisWebEnums.EMIS_GET_ORGANISATION_OUTCOME.Success ? new OrganisationInformation(organisationXMLInfo as string) : null;
            return new GetOrganisationResponse(result, organisationInfo);
        }
        #endregion

        #region Swap Patients
        /// <summary>
        /// Takes you from one patient record into another.
        /// </summary>
        public SwapPatientResponse SwapPatient(int patientId)
        {
            object callOutcome;
            try
            {
                _epa.SwapPatientUsingPatientID(SessionID, patientId, out oError, out callOutcome);
            }
            catch
            {
                if (_isDisposed)
                {
                    ErrorInformation = DisposedMessage;
                    return SwapPatientResponse.Failure(EmisWebEnums.EMIS_SWAP_PATIENT_OUTCOME.OtherError, false);
                }
                else
                    throw;
            }
            // The outcome is unboxed directly as an int here, not parsed from a string.
            int outcome = (int)callOutcome;
            bool boolResult = outcome == (int)EmisWebEnums.EMIS_SWAP_PATIENT_OUTCOME.Success;
            // The bool is true exactly when the outcome equals Success, and it is passed with the
            // outcome to SwapPatientResponse.Failure.
            return SwapPatientResponse.Failure((EmisWebEnums.EMIS_SWAP_PATIENT_OUTCOME)outcome, boolResult);
        }
        #endregion

        public GetPatientDataResponse GetPatientMedicalRecord(string patientID)
        {
            // Starts as a failure, so any outcome that is neither Success nor NoMedicalRecord
            // returns this failure with no error text.
            GetPatientDataResponse result = GetPatientDataResponse.Failure();
            result.CallResult = CALL_RESULT.Failure;
            // Conversion happens before the try, so a non-numeric patientID throws out of this
            // method instead of producing a failure response.
            int patientIDint = Convert.ToInt32(patientID);
            try
            {
                _epa.GetPatientMedicalRecord(SessionID, patientIDint, out oPatientDemographic, out oError,
                    out oOutcome);
            }
            catch (System.Exception criticalError)
            {
                if (_isDisposed)
                {
                    result.CallResult = CALL_RESULT.Failure;
                    ErrorInformation = DisposedMessage;
                    return result;
                }
                else
                {
                    // Logs only the length of any partial payload, or -1 when none was returned,
                    // not its content.
                    int oPatientDemographicLength = oPatientDemographic != null ? oPatientDemographic.ToString().Length : -1;
                    result = GetPatientDataResponse.Failure();
                    result.CallResult = CALL_RESULT.Failure;
                    result.ErrorInformation = String.Format("GetPatientMedicalRecord call failed - {0}. patientIDint - {1}, " +
                        "calloutcome - {2}, oPatientDemographic - {3}", criticalError, patientIDint, calloutcome, oPatientDemographicLength);
                    return result;
                }
            }

            try
            {
                calloutcome = (EmisWebEnums.EMIS_GET_MEDICALRECORD_OUTCOME)Convert.ToInt32(oOutcome.ToString());

                if (calloutcome == EmisWebEnums.EMIS_GET_MEDICALRECORD_OUTCOME.Success)
                {
                    // A Success with an empty string is treated as a failure; a null payload
                    // passes this test and fails later in ToString.
                    if ((oPatientDemographic as string) == String.Empty)
                    {
                        GetPatientDataResponse result1 = GetPatientDataResponse.Failure();
                        result1.CallResult = CALL_RESULT.Failure;
                        result1.ErrorInformation = String.Format("Get patient {0} returned success but empty record", patientIDint);
                        return result1;
                    }

                    // The record XML is deserialized into MedicalRecordType; malformed XML throws
                    // and is caught below.
                    XmlSerializer ser = new XmlSerializer((new MedicalRecordType()).GetType());

                    using (var sr = new StringReader(oPatientDemographic.ToString()))
                    {
                        result.patientType = ((MedicalRecordType)ser.Deserialize(sr));
                        result.CallResult = CALL_RESULT.Ok;
                    }
                }
                else if (calloutcome == EmisWebEnums.EMIS_GET_MEDICALRECORD_OUTCOME.NoMedicalRecord)
                {
                    GetPatientDataResponse result1 = GetPatientDataResponse.Failure();
                    result1.CallResult = CALL_RESULT.Failure;
                    result1.ErrorInformation = String.Format("No medical record", patientIDint);
                    return result1;
                }


            }
            catch (System.Exception deserializationException)
            {
                // Any exception in outcome parsing or deserialization becomes a failure response
                // holding the exception text, patient ID and payload length.
                int oPatientDemographicLength = oPatientDemographic != null ? oPatientDemographic.ToString().Length : -1;
                result = GetPatientDataResponse.Failure();
                result.CallResult = CALL_RESULT.Failure;
                result.ErrorInformation = String.Format("GetPatientMedicalRecord call failed - {0}. patientIDint - {1}, " +
                    "calloutcome - {2}, oPatientDemographic - {3}", deserializationException, patientIDint, calloutcome, oPatientDemographicLength);
            }
            return result;
        }

        #region Filling
        public TargetResponse FileToClinicalRecord(EmisFilingRequest request)
        {
            object fileRecordOutcome;
            object fileError;
            object callOutcome;
            try
            {
                // The request's Data, Type and Name go to the COM call unchanged, with the fixed
                // password and the current session.
                fileRecordOutcome = _epa.FileToClinicalRecord(SessionID, FileRecordAccessPassword, request.Data, request.Type, request.Name,
                    out fileError, out callOutcome);
            }
            catch
            {
                if (_isDisposed)
                {
                    ErrorInformation = DisposedMessage;
                    var res = new TargetResponse();
                    res.callresult = CALL_RESULT.Failure;
                    res.ErrorMessage = DisposedMessage;
                    return res;
                }
                else
                    throw;
            }
            var responseObj = new TargetResponse();
            // The raw outcome object is passed to the result mapper with "1", and the mapper
            // decides the CALL_RESULT.
            responseObj.callresult = _resultMapper.GetTargetSystemResult("1", callOutcome);
            // ErrorMessage is empty when no error object comes back.
            responseObj.ErrorMessage = fileError != null ? fileError.ToString() : string.Empty;
            return responseObj;
        }
        #endregion


        #region Get Attachments
        public GetAttachmentsResponse GetAttachments(int patientId)
        {
            object attachments = String.Empty;
            object errorCode = System.DBNull.Value;
            object callOutcome = System.DBNull.Value;

            try
            {
                _epa.GetAttachmentsSummaryForPatientIDWithError(SessionID, patientId, out attachments, out errorCode,
                    out callOutcome);
            }
            catch
            {
                if (_isDisposed)
                {
                    ErrorInformation = DisposedMessage;
                    var res = new GetAttachmentsResponse();
                    res.callresult = CALL_RESULT.Failure;
                    res.ErrorMessage = DisposedMessage;
                    return res;
                }
                else
                    throw;
            }

            var responseObj = new GetAttachmentsResponse();
            // Success is checked against the medical-record Success value, because the attachment
            // summary shares that outcome numbering.
            if (Convert.ToInt32((string)callOutcome) == (int)(EmisWebEnums.EMIS_GET_MEDICALRECORD_OUTCOME.Success))
            {
                XmlSerializer ser = new XmlSerializer((new MedicalRecordType()).GetType());

                using (var sr = new StringReader((string)attachments))
                {
                    var attachmentsResult = ((MedicalRecordType)ser.Deserialize(sr));
                    // Each summary item becomes an Attachment. Its date comes from TargetDate and
                    // TargetTime joined by a space and parsed with the current culture. If parsing
                    // fails, DateWritten is DateTime.MinValue.
                    responseObj.Attachments = attachmentsResult.Items.Select(a => new Attachment()
                    {
                        DocumentUID = a.DocumentID,
                        DocumentName = a.DocumentName,
                        MimeType = a.MimeType,
                        FileSize = a.Size,
                        DateWritten = DateTime.TryParse(String.Concat(a.TargetDate, " ", a.TargetTime), out DateTime targetDate) ? targetDate : DateTime.MinValue,
                        DocumentType = a.DocumentType
                    }).ToList();
                    responseObj.callresult = CALL_RESULT.Ok;
                }
            }
            else
            {
                // A failed summary is logged with the outcome and patient ID, and the error code
                // string is returned as ErrorMessage.
                _logger.Error(String.Format("GetAttachmentsResponse status {0} for patient {1}", callOutcome,
                    patientId), EmisWebEnums.EMIS_GET_MEDICALRECORD_OUTCOME.Success.ToString());
                responseObj.ErrorMessage = (string)errorCode;
                responseObj.callresult = CALL_RESULT.Failure;
            }
            return responseObj;
        }
        #endregion

        #region GetAttachment
        public GetDocumentResponse GetAttachment(int patientId, string documentId, string writeToPath)
        {
            object documentDataSection;
            object attachmentError;
            object callOutcome;
            try
            {
                _epa.RetrieveAttachmentUsingPatientIDWithError(SessionID, patientId, documentId, out documentDataSection,
                    out attachmentError, out callOutcome);
            }
            catch
            {
                if (_isDisposed)
                {
                    ErrorInformation = DisposedMessage;
                    var res = new GetDocumentResponse();
                    res.CallResult = CALL_RESULT.Failure;
                    res.ErrorMessage = DisposedMessage;
                    return res;
                }
                else
                    throw;
            }
            var responseObj = new GetDocumentResponse();
            if (Convert.ToInt32((string)callOutcome) == (int)EmisWebEnums.EMIS_GET_MEDICALRECORD_OUTCOME.Success)
            {
                // The payload is XML whose root element is DataSection. Its trimmed text is
                // decoded from Base64 into the file bytes.
                var attachmentData = Convert.FromBase64String(XDocument.Parse((string)documentDataSection).Element("DataSection").Value.Trim());
                // The file name is always documentId plus ".pdf", whatever the content. For
                // example, folder "docs" and ID "abc" give "docs\abc.pdf" on Windows.
                var writeToFileName = Path.Combine(writeToPath, documentId + ".pdf");
                this.SaveAtachedFile(attachmentData, writeToFileName);
                GetDocumentResponse result = responseObj;
                var document = new ResponseClass();
                // The response carries the path of the written file, not the bytes.
                document.DocumentFile = writeToFileName;

                result.Response = document;
                responseObj.CallResult = CALL_RESULT.Ok;
            }
            else
            {
                responseObj.CallResult = CALL_RESULT.Failure;
                // On failure no file is written, and the error object is cast to string for the
                // message.
                responseObj.ErrorMessage = (string)attachmentError;
            }
            return responseObj;
        }
        #endregion

        private void SaveAtachedFile(byte[] attachmentData, string fileName)
        {
            // Writing goes through the repository, so any exception it throws reaches
            // GetAttachment's caller, because this step sits outside the try block.
            _fileSystemRepository.SaveFile(attachmentData, fileName);
        }
    }
}
