/*
 * Asks the repository to create a patient care summary, then polls for the resulting PDF until it
 * arrives, an error occurs, the caller sets Cancelled, or about nine seconds pass. Progress is
 * published through the two flag properties and OnPropertyChanged for the bound window. Once a
 * file has been downloaded, PreviewCommand opens it.
 */
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.MyGPService.Repository;
using TordeNia.Widget.MessageDialogs;
using ICommand = System.Windows.Input.ICommand;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace TordeNia.Widget.MessagingWindow
{
    public class AttachPatientCareSummaryWindowModel : ViewModelBase, IAttachPatientCareSummaryWindowModel
    {
        private ITordeNiaConnectRepository _tordeNiaConnectRepository;
        private readonly IBuddyLogger _logger;

        /// <summary>
        /// Taken from the directory provider once at construction; later changes to the provider's
        /// folder are not seen.
        /// </summary>
        private string _workFolder;

        public AttachPatientCareSummaryWindowModel(ITordeNiaConnectRepository tordeNiaConnectRepository, IBuddyLoggerFactory loggerFactory, IDirectoryLocationProvider directoryLocationProvider)
        {
            _logger = loggerFactory.GetLoggerFor<AttachPatientCareSummaryWindowModel>();
            _tordeNiaConnectRepository = tordeNiaConnectRepository;
            _workFolder = directoryLocationProvider.WorkFolder;
            IsRetrievingPatientCareSummary = false;

            // PreviewCommand uses PatientCareSummaryFilename, which is only set after a successful
            // retrieval.
            PreviewCommand = new RelayCommand(ExecutePreview);
        }

        public ICommand PreviewCommand { get; }

        public string PatientCareSummaryFilename { get; private set; }

        public bool IsRetrievingPatientCareSummary { get; private set; }

        public bool HasValidPatientCareSummary { get; private set; } = false;

        /// <summary>
        /// Set from outside while GetPatientCareSummary is awaiting. It is checked at the top of
        /// every poll iteration, and when it is set the failure dialog is not shown.
        /// </summary>
        public bool Cancelled { get; set; } = false;

        public async Task<bool> GetPatientCareSummary(string patientId, System.Guid instanceId)
        {
            TordeNia.Common.Patient.CreatePatientCareSummaryResponse CreatePatientCareSummaryResponse;

            // Both flags are reset and announced before the first await, so bindings show the busy
            // state while the create request is in flight.
            this.IsRetrievingPatientCareSummary = true;
            this.HasValidPatientCareSummary = false;
            this.OnPropertyChanged(nameof(IsRetrievingPatientCareSummary));
            this.OnPropertyChanged(nameof(HasValidPatientCareSummary));

            // The RequestId from this response is the key used by every later retrieve call.
            var createResponse = await _tordeNiaConnectRepository.CreatePatientCareSummary(patientId);
            CreatePatientCareSummaryResponse = createResponse;

            if (!Directory.Exists(_workFolder))
            {
                // Failures here are logged and rethrown by CreateWorkDirectory, so they leave this
                // method as an exception.
                this.CreateWorkDirectory(_workFolder);
            }
            if (!Directory.Exists(Path.Combine(_workFolder, instanceId.ToString())))
            {
                Directory.CreateDirectory(Path.Combine(_workFolder, instanceId.ToString()));
            }

            // This blocks the calling thread for 333 ms. It happens before the deadline is
            // computed, so it does not use up the nine-second polling window.
            System.Threading.Thread.Sleep(333);
            var patientCareSummaryFetchTime = DateTime.Now.AddMilliseconds(9000);

            var random = new Random();

            // The name is a random six-digit number from 100000 to 999999 with a .pdf extension,
            // placed directly in the work folder rather than in the instance subfolder.
            var workingFileName = Path.Combine(_workFolder, string.Format(@"{0}.pdf", random.Next(100000, 999999)));

            var retrieveSummary = false;
            var errorDetails = string.Empty;
            // If every reply is NotFound and each call is instant, each retry costs 777 ms, so
            // 9000 ms allows about a dozen attempts.
            while ((DateTime.Now < patientCareSummaryFetchTime) && (!Cancelled))
            {
                try
                {

                    var retrieveResponse = await _tordeNiaConnectRepository.RetrievePatientCareSummary(CreatePatientCareSummaryResponse.RequestId, workingFileName);

                    this.PatientCareSummaryFilename = workingFileName;
                    this.HasValidPatientCareSummary = true;
                    this.IsRetrievingPatientCareSummary = false;
                    this.OnPropertyChanged(nameof(PatientCareSummaryFilename));
                    this.OnPropertyChanged(nameof(HasValidPatientCareSummary));
                    this.OnPropertyChanged(nameof(IsRetrievingPatientCareSummary));
                    retrieveSummary = true;
                    break;
                }
                catch (UpdateDataException e)
                {
                    if (e.InnerException != null)
                    {
                        // A NotFound inner message means the summary is not ready yet, so the loop
                        // waits and tries again. Any other inner message stops polling.
                        if (e.InnerException.Message.Trim().StartsWith("NotFound"))
                        {
                            System.Threading.Thread.Sleep(777);

                        }
                        else
                        {
                            var errorstring = e.InnerException.Message;
                            errorDetails = errorstring;
                            // The message text, not the exception, is kept in errorDetails so it
                            // can be shown to the user after the loop.
                            _logger.Error(e, "AttachPatientCareSummaryWindowModel.GetPatientCareSummary[4579]: Error retrieving the patient's joyspace summary.", "Error retrieving the patient's joyspace summary.");
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    var errorstring = e.Message;
                    errorDetails = errorstring;
                    _logger.Error(e, "AttachPatientCareSummaryWindowModel.GetPatientCareSummary[4579]: Error retrieving the patient's joyspace summary.", "Error retrieving the patient's joyspace summary.");
                    break;
                }

            }

            // A retrieval that fails without cancellation is reported in a warning dialog. When
            // cancelled, nothing is shown and IsRetrievingPatientCareSummary is left unchanged.
            if (!retrieveSummary)
            {
                if (!Cancelled)
                {
                    DialogHandler.DisplayInformationMessage(string.Format("{0}:- {1}", "The patient care summary could not be attached", errorDetails), OwningWindow, DisplayMessageType.Warning);

                    this.IsRetrievingPatientCareSummary = false;
                    this.OnPropertyChanged(nameof(IsRetrievingPatientCareSummary));
                }
            }

            // Returns true only if a retrieve call completed without throwing within the window.
            return retrieveSummary;

        }

        /// <summary>
        /// Repeats the existence check, so calling it for a folder that already exists does
        /// nothing.
        /// </summary>
        private void CreateWorkDirectory(string directory)
        {
            try
            {
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "AttachPatientCareSummaryWindowModel.CreateWorkDirectory[4583]: Attach failed create work folder.", "Attach failed");
                throw;
            }
        }
        private void ExecutePreview(object obj)
        {
            // Asks the operating system to open the PDF path. Before a successful retrieval, the
            // filename is still null.
            Process.Start(this.PatientCareSummaryFilename);
        }
    }
}
