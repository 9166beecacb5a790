/*
 * Talks to a demo clinical system over a TCP connection to localhost port 8910 using UTF-8 text,
 * and turns each text reply into a result object. ConnectToDemoSystem must run first, because it
 * creates the shared client that every request method except GetLocation writes to. Each request
 * sends one command and waits up to 20 seconds for a reply. A null reply becomes an error code, a
 * fixed sentinel reply becomes a not-found code, and any other reply is parsed into fields and
 * returned with a success code.
 */
using SimpleTCP;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using TordeNia.Common;

namespace TordeNia.Widget.TargetSystems.Demo
{
    internal class DemoAPIManager
    {
        /// <summary>
        /// Shared connection, replaced on each connect and null until ConnectToDemoSystem has run.
        /// </summary>
        SimpleTcpClient client;
        public CALL_RESULT ConnectToDemoSystem()
        {
            // Every path below overwrites this, so callers only ever see SUCCESS or
            // DEMO_FAILED_TO_CONNECT.
            CALL_RESULT result = CALL_RESULT.ERROR_UNKNOWN;
            try
            {
                //creating client object and connecting 
                if (client != null)
                {
                    // Releases the previous connection before a new one is opened, so repeated
                    // connects keep a single client.
                    client.Dispose();
                }
                client = new SimpleTcpClient();
                client.StringEncoder = Encoding.UTF8;
                client.Delimiter = 0x13;
                client.Connect(@"localhost", 8910);

                // A connect that throws lands in the catch blocks below, which report the same
                // failure code as a client that is not connected here.
                if (client.TcpClient.Connected == true)
                {
                    result = CALL_RESULT.SUCCESS;
                }
                else
                {
                    result = CALL_RESULT.DEMO_FAILED_TO_CONNECT;
                }
            }
            catch (SocketException)
            {
                result = CALL_RESULT.DEMO_FAILED_TO_CONNECT;
            }
            catch (Exception)
            {
                // Any other exception, including one thrown while disposing the old client, is
                // also reported as a connection failure.
                result = CALL_RESULT.DEMO_FAILED_TO_CONNECT;
            }

            return result;
        }

        public DemoAPIResponse GetLocation()
        {
            // Returns a fixed location ID and success without contacting the server, so it works
            // even before a connection exists.
            return new DemoAPIResponse() { CallResult = DEMO_RESULT.SUCCESS, LocationID = "BDYDEM" };
        }


        public DemoAPIResponse GetDemoSystemPatient()
        {
            DemoAPIResponse dar = new DemoAPIResponse();
            dar.CallResult = DEMO_RESULT.ERROR;
            // Needs a prior ConnectToDemoSystem, since client is created there; a null reply is
            // reported as ERROR.
            var reply = client.WriteLineAndGetReply("Patient", TimeSpan.FromSeconds(20));

            if (reply == null)
            {
                dar.CallResult = DEMO_RESULT.ERROR;
                return dar;
            }

            // The sentinel is compared before trimming, so it must match the reply exactly.
            if (reply.MessageString == "NO_PATIENT_SELECTED")
            {
                dar.CallResult = DEMO_RESULT.NO_PATIENT_LOADED;
                return dar;
            }

            // Expects six comma-separated fields in a fixed order: title, forename, surname,
            // mobile, patient ID, SMS consent. For example "T,F,S,M,P,opt in" fills those
            // properties in that order, and a reply with fewer than six fields throws
            // IndexOutOfRangeException.
            string[] sections = reply.MessageString.Trim().Split(",".ToCharArray());
            dar.Title = sections[0];
            dar.Forename = sections[1];
            dar.Surname = sections[2];
            dar.MobileNumber = sections[3];
            dar.PatientID = sections[4];
            dar.SMSConsent = sections[5];

            dar.CallResult = DEMO_RESULT.SUCCESS;
            
            return dar;
        }


        public DemoAPIResponse GetDemoSystemPatientID()
        {
            DemoAPIResponse dar = new DemoAPIResponse();
            dar.CallResult = DEMO_RESULT.ERROR;
            var reply = client.WriteLineAndGetReply("PatientID", TimeSpan.FromSeconds(20));

            if (reply == null)
            {
                dar.CallResult = DEMO_RESULT.ERROR;
                return dar;
            }

            if (reply.MessageString == "NO_PATIENT_SELECTED")
            {
                dar.CallResult = DEMO_RESULT.NO_PATIENT_LOADED;
                return dar;
            }

            // Only surrounding whitespace is removed; this trimmed value is the ID that callers
            // compare against.
            dar.PatientID = reply.MessageString.Trim();
            dar.CallResult = DEMO_RESULT.SUCCESS;

            return dar;
        }


        public GetAttachmentsResponse getDocumentResponses()
        {
            GetAttachmentsResponse r = new GetAttachmentsResponse();
            r.callresult = CALL_RESULT.ERROR_UNKNOWN;
            r.Attachments = new List<Attachment>();
            var reply = client.WriteLineAndGetReply("Attachments", TimeSpan.FromSeconds(20));

            if (reply == null)
            {
                r.callresult = CALL_RESULT.ERROR_UNKNOWN;
                return r;
            }

            // Same sentinel pattern as the patient calls, but this one maps to
            // NO_PATIENT_ATTACHEMENTS and leaves Attachments as an empty list.
            if (reply.MessageString == "none found")
            {
                r.callresult = CALL_RESULT.NO_PATIENT_ATTACHEMENTS;
                return r;
            }

            // Records are separated by '|' and the fields within each record by ','. Field 0 is
            // the UID, 1 the file name, 2 the size, 4 the owner and 5 a date that DateTime.Parse
            // reads with the current culture.
            var attachmentstrings = reply.MessageString.Trim().Split("|".ToCharArray());
            foreach(var str in attachmentstrings)
            {
                var fields = str.Trim().Split(",".ToCharArray());
                Attachment a = new Attachment()
                {
                    DocumentUID = fields[0],
                    FileName = fields[1],
                    FileSize = fields[2],
                    DateWritten = DateTime.Parse(fields[5]),
                    Owner = fields[4]
                };
                r.Attachments.Add(a);
            }

            r.callresult = CALL_RESULT.SUCCESS;
            return r;
        }

        public GetDocumentResponse GetPatientAttachment(string patientId, string DocumentUID, string WriteToPath)
        {
            GetDocumentResponse r = new GetDocumentResponse();
            r.CallResult = CALL_RESULT.ERROR_UNKNOWN;
            // For example, UID "D1" and path "C:\out" give "Attachment|D1|C:\out".
            string command = "Attachment|" + DocumentUID + "|" + WriteToPath;
            var reply = client.WriteLineAndGetReply(command, TimeSpan.FromSeconds(20));

            if (reply == null)
            {
                return r;
            }

            r.Response = new ResponseClass();
            // The raw reply text is stored as the document file without parsing, and any non-null
            // reply counts as success.
            r.Response.DocumentFile = reply.MessageString;
            r.CallResult = CALL_RESULT.SUCCESS;

            return r;
        }


        public DemoAPIResponse SaveAttachmentToClinicalSystem(string attachmentFile, string patientId)
        {
            DemoAPIResponse dar = new DemoAPIResponse();
            dar.CallResult = DEMO_RESULT.ERROR;
            // Any non-null reply counts as success, whatever it contains.
            string command = "SaveAttachment|" + attachmentFile;
            var reply = client.WriteLineAndGetReply(command, TimeSpan.FromSeconds(20));

            if (reply == null)
            {
                dar.CallResult = DEMO_RESULT.ERROR;
                return dar;
            }

            dar.CallResult = DEMO_RESULT.SUCCESS;

            return dar;
        }
    }
    
    /// <summary>
    /// Shared result type for the demo requests; each call fills only the properties its reply
    /// provides and leaves the rest null.
    /// </summary>
    public class DemoAPIResponse
    {
        public string PatientID { get; set; }
        public string PatientName { get; set; }
        public string Title { get; set; }

        public string Forename { get; set; }
        public string Surname { get; set; }
        public string MobileNumber { get; set; }
        public string SMSConsent { get; set; }
        public string LocationID { get;  set; }

        public DEMO_RESULT CallResult { get; set; }
    }
}
