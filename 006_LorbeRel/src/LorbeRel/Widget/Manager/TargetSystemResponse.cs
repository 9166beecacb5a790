using TordeNia.ClinicalSystems;
using TordeNia.Widget.ClinicalSystems;

namespace TordeNia.Widget.Manager
{
    public class TargetSystemResponse : ApplicationManagerResponse
    {
        public TargetSystemResponse() { }
        public TordeNia.Widget.ClinicalSystems.IClinicalSystemAdapter TargetSystem { get; set; }

        public bool IsHttpAndSmsActivated { get; set; }

        /// <summary>
        /// Another name for the inherited callSuccessful flag.
        /// </summary>
        public bool Success
        {
            get => callSuccessful;
            set => callSuccessful = value;
        }

        /// <summary>What the user is told when the clinical system could not be set up.</summary>
        public string Description => errorMessage;

        /// <summary>What is logged besides.</summary>
        public string LogMessage { get; private set; }

        /// <summary>
        /// Sets the inherited errorMessage, so Description and Message change too.
        /// </summary>
        public void SetMessage(string message) => errorMessage = message;

        /// <summary>
        /// A null argument leaves LogMessage null; any other object is stored as its ToString text.
        /// </summary>
        public void SetLogMessage(object logMessage) => LogMessage = logMessage?.ToString();
    }
}
