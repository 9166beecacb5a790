/*
 * Produces JSON request bodies for in-tray updates. Conversation status changes use fixed strings
 * held in a lookup. Filing-status updates serialize an AddMessageToPatientRecordData that carries
 * one of three status codes.
 */
using System.Collections.Generic;
using TordeNia.Widget.Common.Data;
using Newtonsoft.Json;

namespace TordeNia.Widget.DataAccess.InTray
{
    internal static class InTrayRequestHelper
    {
        private const string NotFiledCode = "not saved";
        private const string FiledCode = "saved";
        private const string FilingCode = "saving";

        private const string Quote = "\"";
        private const string CloseConversationRequest = "{\"status\":\"closed\"}";
        private const string ReOpenConversationRequest = "{\"status\":\"open\"}";

        /// <summary>
        /// Filled once by the static constructor and only read afterwards; it has entries for
        /// Closed and Reopened and nothing else.
        /// </summary>
        private static readonly Dictionary<ConversationStatus, string> Lookup;

        static InTrayRequestHelper()
        {
            var lookup = new Dictionary<ConversationStatus, string>();
            lookup.Add(ConversationStatus.Closed, CloseConversationRequest);
            lookup.Add(ConversationStatus.Reopened, ReOpenConversationRequest);
            Lookup = lookup;
        }

        public static string GetRequestForAddingToPatientRecord()
        {
            return GetUpdateMessageStatusRequest(FilingCode);
        }

        public static string GetRequestForStatus(ConversationStatus status)
        {
            // Indexing throws KeyNotFoundException for any status other than Closed or Reopened.
            return Lookup[status];
        }

        public static string GetRequestForAddedToPatientRecord()
        {
            return GetUpdateMessageStatusRequest(FiledCode);
        }

        public static string GetRequestForNotFiledToPatientRecord()
        {
            return GetUpdateMessageStatusRequest(NotFiledCode);
        }

        /// <summary>
        /// Shared by the three filing methods, which differ only in the status code they pass in.
        /// </summary>
        private static string GetUpdateMessageStatusRequest(string statusCode)
        {
            var request = new AddMessageToPatientRecordData { FilingStatus = statusCode };
            return JsonConvert.SerializeObject(request);
        }

    }
}
