/*
 * Reconciles pending filing operations with the clinical events held in a patient's remote record.
 * Pending operations are loaded from the session repository and grouped by NHS number. For each
 * patient the record's events are fetched once and shared by that patient's operations, which then
 * run concurrently. An operation with no matching event is rolled back, and one whose event
 * carries the expected software marker is completed. In either case the in-tray message is
 * updated, the pending operation is removed and a status event is published. SetTargetSystem must
 * supply the API key before any request is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.ClinicalSystems.Events;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.DataAccess.InTray;
using TordeNia.Widget.TargetSystems.SystmOne;
using TordeNia.Widget.TargetSystems.SystmOne.Request;
using TordeNia.Widget.TargetSystems.SystmOne.Response;

namespace TordeNia.Widget.TargetSystems.SystmOne.Session
{
    public class SystmOneAttendant : ISystmOneAttendant
    {
        private readonly ISystmOneClient _systmOneClient;
        private readonly IInTrayRepository _inTrayRepository;
        private readonly ISystmOneSessionRepository _sessionRepository;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDispatchProvider _dispatchProvider;
        private readonly IBuddyLogger _logger;
        /// <summary>
        /// IsSaved compares each event's Software value with this marker; an event carrying any
        /// other value does not count as saved.
        /// </summary>
        private static readonly String Software = "emVoS7T1";
        private static String ApplicationVersion = "3.22.3642.0";

        public SystmOneAttendant(ISystmOneClient systmOneClient,
                                IInTrayRepository inTrayRepository,
                                ISystmOneSessionRepository sessionRepository,
                                IEventAggregator eventAggregator,
                                IDispatchProvider dispatchProvider,
                                IBuddyLoggerFactory loggerFactory)
        {
            _systmOneClient = systmOneClient;
            _inTrayRepository = inTrayRepository;
            _sessionRepository = sessionRepository;
            _eventAggregator = eventAggregator;
            _dispatchProvider = dispatchProvider;
            _logger = loggerFactory.GetLoggerFor<SystmOneAttendant>();
        }


        /// <summary>
        /// Kept as a SecureString and turned into plain text only inside CreateRequest.
        /// </summary>
        public SecureString TargetAPIKey { get; set; }

        public String ClinicalCode { get; set; }

        public string SiteNumber { get; private set; }

        public void SetTargetSystem(SystmOne systmOne)
        {
            TargetAPIKey = systmOne.TargetAPIKey;
            // The null-conditional chain leaves ClinicalCode null when the coding details or the
            // outgoing read code are absent.
            ClinicalCode = systmOne.CodingDetails?.SmsReadCodeOutgoing?.ReadCode;
        }

        public void SetClient(string siteNumber) => SiteNumber = siteNumber;

        public Task UpdatePatient() => CompleteFilingOperaionsAsync();
        
        public async Task CompleteFilingOperaionsAsync()
         {
            // Grouping means one record fetch per patient rather than one per operation. Groups
            // run one after another, so an exception in one group stops the groups after it.
            var grouped = (await _sessionRepository.GetPendingFilingOperationsAsync()).GroupBy(t => t.NhsNumber);

            foreach (var group in grouped)
                await CompleteClinicalRecordUpdatesAsync(group.Key, group);
        }
        private async Task CompleteClinicalRecordUpdatesAsync(string nhsNumber, IEnumerable<SystmOneFilingOperation> operations)
        {
            var clinicalEvents = await GetClinicalEventsAsync(nhsNumber);

            // The operations run concurrently against the same event array; if any of them throws,
            // the awaited WhenAll rethrows once all have finished.
            await Task.WhenAll(operations.Select(o => CompleteFilingOperationAsync(o, clinicalEvents)));
        }

        private async Task CompleteFilingOperationAsync(SystmOneFilingOperation operation, IEnumerable<Event> clinicalEvents)
        {
            try
            {
                // A null event array also yields default, so a response with no clinical section
                // rolls back every operation for that patient. A matching event with a different
                // Software value takes neither branch, and the operation stays pending for the
                // next pass.
                var savedRecord = clinicalEvents?.FirstOrDefault(e => e.EventUID == operation.SystmOneEventId);
                if (savedRecord == default)
                    await RollbackAsync(operation);
                else if (IsSaved(savedRecord))
                    await CompleteAsync(operation);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Unable to queue event removal for {operation.MessageId}", "CompleteFilingOperationAsync");
                throw;
            }
        }



        private async Task<Event[]> GetClinicalEventsAsync(string nhsNumber)
        {
            // The filter asks only for clinical codes, with no attachments or demographics, and
            // the record is not left open afterwards.
            var request = CreateRequest(SystmOneFunctions.GetPatientRecord, new GetPatientRecordParameters
            {
                Identity = new Request.Identity { NhsNumber = nhsNumber },
                Filter = new Filter { Attachments = "N", Demographics = "N", ClinicalCode = "Y" },
                LeaveRecordOpen = "N"
            });

            var response = await _systmOneClient.SendRequestAsync<GetPatientRecordParameters, GetPatientRecordResponse>(request);

            // Returns null when the response or its clinical section is missing.
            return response.Response?.Clinical?.Event;
        }

        private async Task RollbackAsync(SystmOneFilingOperation operation)
        {
            // The message status is updated first, and the pending operation is deleted only when
            // MessageId is non-empty.
            var message = await _inTrayRepository.MarkMessageAsNotFiledToPatientRecordAsync(operation.MessageId);

            if (!string.IsNullOrEmpty(operation.MessageId))
                await _sessionRepository.DeletePendingFilingOperationAsync(operation);

            // Publishing goes through the dispatch provider, so subscribers receive the event on
            // whatever context that provider invokes on.
            _dispatchProvider.Invoke(() => _eventAggregator.Publish(new MessageFilingStatusChangedEvent(this, message)));
        }


        private async Task CompleteAsync(SystmOneFilingOperation operation)
        {
            var message = await _inTrayRepository.MarkMessageAsAddedToPatientRecordAsync(operation.MessageId);

            if (!string.IsNullOrEmpty(operation.MessageId))
                await _sessionRepository.DeletePendingFilingOperationAsync(operation);

            _dispatchProvider.Invoke(() => _eventAggregator.Publish(new MessageFilingStatusChangedEvent(this, message)));
        }

        private ClientIntegrationRequest<TFunctionParameters> CreateRequest<TFunctionParameters>(string functionName, TFunctionParameters functionParameters)
           where TFunctionParameters : FunctionParameters
        {
            // Each request gets a fresh GUID as its RequestUID, and DeviceID is the upper-cased
            // machine name.
            return new ClientIntegrationRequest<TFunctionParameters>
            {
                APIKey = GetString(TargetAPIKey),
                DeviceID = Environment.MachineName.ToUpper(),
                DeviceVersion = ApplicationVersion,
                RequestUID = Guid.NewGuid().ToString(),
                Function = functionName,
                FunctionVersion = "3.22.3642.0",
                FunctionParameters = functionParameters
            };
        }

        /// <summary>
        /// Copies the secure string into an unmanaged BSTR, reads it back as a managed string and
        /// frees the BSTR in finally, so the unmanaged copy is released even when reading fails.
        /// </summary>
        private string GetString(SecureString ss)
        {
            var bstr = IntPtr.Zero;

            try
            {
                bstr = Marshal.SecureStringToBSTR(ss);
                return Marshal.PtrToStringBSTR(bstr);
            }
            finally
            {
                Marshal.FreeBSTR(bstr);
            }
        }

        /// <summary>
        /// An event counts as saved only on an exact, case-sensitive match with the Software
        /// marker.
        /// </summary>
        private bool IsSaved(Event record)
        {
            return record.Software == Software;
        }

    }
}
