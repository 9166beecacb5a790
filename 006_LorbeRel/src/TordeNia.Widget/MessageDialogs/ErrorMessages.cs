/*
 * Maps numeric error codes to user-facing message text and holds a large set of fixed message
 * strings for the rest of the program to show. The static constructor builds one shared
 * dictionary, then has the two nested code groups, SMS sending and in-tray processing, register
 * their entries into it. GetErrorMessage is the only lookup path into that dictionary. It pairs a
 * code with its registered text, or falls back to the catch-all text under code 3000 when the code
 * is unknown. The named string constants sit outside the dictionary and are used directly by
 * callers; several contain a {0} placeholder that must be filled through string.Format.
 */
using System.Collections.Generic;
using TordeNia;
using TordeNia.Common;

namespace TordeNia.Widget.MessageDialogs
{
    /// <summary>
    /// Static holder for messages: named constants are read directly, while numbered errors go
    /// through GetErrorMessage and the dictionary filled at type initialisation.
    /// </summary>
    public static class ErrorMessages
    {
        /// <summary>
        /// A complete contact sentence kept apart from the other messages, so a caller can show it
        /// after any of them. Like every const here, its value is copied into calling assemblies at
        /// compile time, so changing it means rebuilding those callers too.
        /// </summary>
        public const string CallSupport =
            "If the problem persists please contact your local IT or talnoVik support via: " +
            "help@helpdesk.example.";

        /// <summary>
        /// Runs once, before the first access to Errors or GetErrorMessage. Accessing const members
        /// does not trigger it, because the compiler inlines their values. If any AddErrors call
        /// throws, for example on a duplicate code, the type fails to initialise and every later
        /// GetErrorMessage call throws TypeInitializationException.
        /// </summary>
        static ErrorMessages()
        {
            // Must be assigned before the AddErrors calls below, because both nested classes write
            // into this dictionary; calling them first would hit a null field.
            Errors = new Dictionary<int, string>();
            // SMS codes register first. A code registered here and again by the in-tray group
            // would make Dictionary.Add throw ArgumentException, so the two groups use separate
            // numeric ranges (3001 to 3999 for SMS, with the in-tray codes 3501 to 3517 falling
            // inside it but not colliding with any SMS code).
            SmsErrors.AddErrors();
            // In-tray codes are added second; entry order has no effect on lookup, only on which
            // duplicate would throw.
            InTrayErrors.AddErrors();
        }

        /// <summary>
        /// Shared by the outer class and both nested classes, which can reach this private field
        /// because they are nested inside it. It is filled only during static construction and is
        /// read-only afterwards, through GetErrorMessage.
        /// </summary>
        private static readonly Dictionary<int, string> Errors;

        /// <summary>
        /// Logon and patient lookup messages. These are plain text with no placeholders, so they
        /// can be shown as they are.
        /// </summary>
        public const string ERROR_LOGON_FAILED = "Sorry, the username / password combination is incorrect...";
        public const string ERROR_INVALID_LOGON_DETAILS = "Sorry, the format of the username and / or password " +
                                                          "does not meet the required format...";
        public const string ERROR_LOGON_FAILED_CONFIG = "The system is incorrectly configured. Closing down.";
        public const string ERROR_PATIENT_NOT_FOUND = "Sorry, the patient was not found in the talnoVik" +
                                                      " database.";
        /// <summary>
        /// Contains {0}, so it needs string.Format with one argument, presumably the source the
        /// details came from; shown unformatted, the user would see the literal braces.
        /// </summary>
        public const string ERROR_PATIENT_CHANGE = "Sorry, there was a problem fetching the patient details from " +
                                                   "{0}.";

        /// <summary>
        /// Ends with a trailing space, so any text a caller appends starts one space after the full
        /// stop.
        /// </summary>
        public const string ERROR_MFCAPTURER_DLL = "Sorry, there has been a problem while trying to scan for video " +
                                                   "equipment. ";

        public const string ERROR_MESSAGE_INVALID_OR_TOO_LONG = "Invalid message or message too long.";

        public const string ERROR_GET_MESSAGE = "Sorry it has not been possible to retrieve the message.";

        public const string ERROR_BAD_GATEWAY = "Bad gateway or gateway is down.";

        public const string ERROR_BAD_MESSAGE_HEADERS = "Bad gateway or gateway is down.";

        public const string ERROR_DIAGNOSTICS_RUN = "Sorry there has been a problem running the diagnostics.";

        public const string ERROR_DIAGNOSTICS_COPY = "Sorry there has been a problem copy the diagnostics output to " +
                                                     "the clipboard.";

        public const string ERROR_SMS_SETTINGS = "Sorry there has been a problem getting the SMS settings.";

        public const string ERROR_TIMEOUT = "Sorry there has been a problem connecting to the " +
                                            "Connect API.";

        /// <summary>
        /// Also the fallback text GetErrorMessage returns, under code 3000, for any code that is
        /// not in the dictionary.
        /// </summary>
        public const string ERROR_CATCHALL = "Sorry there has been a problem.";

        public const string ERROR_CREATE_STARTUP = "Sorry there has been a problem creating the startup short " +
                                                   "cut.";

        public const string ERROR_ATTACHMENTS1 = "Selected attachment - the file appears to have been removed " +
                                                "or moved since it was selected to send.";

        public const string ERROR_MESSAGE_WINDOW_OPENING = "Sorry there has been a problem getting your SMS settings.";

        public const string ERROR_MESSAGE_WINDOW_LOADING =
            "Sorry there has been a problem loading the template management window.";

        public const string ERROR_WINDOW_CLOSING =
            "Sorry there has been a problem closing the window.";
        public const string ERROR_MESSAGE_WINDOW_WINDOWSTATE =
            "Sorry there has been a problem setting window state.";

        public const string ERROR_MESSAGE_WINDOW_LOADING_TEMPLATES = "Sorry there has been a problem loading the " +
                                                                     "templates in the message window.";

        public const string ERROR_TEMPLATE_SAVE_PRESET = "Sorry there has been a problem saving the preset " +
                                                         "templates.";
        public const string ERROR_TEMPLATE_IMPORT_PRESET = "Sorry there has been a problem loading the preset " +
                                                           "templates.";
        public const string ERROR_TEMPLATE_SAVING_CAMPAIGN = "Sorry there has been an error while saving the " +
                                                             "template(s). Please try again.";
        public const string ERROR_TEMPLATE_IMPORT_CAMPAIGN = "Sorry an error occured during the import of campaign " +
                                                             "templates. Please check your templates and try " +
                                                             "importing those that have not been imported.";
        public const string ERROR_TEMPLATE_SAVE_IMPORT = "An error occured during the template import. Please check " +
                                                         "your templates and try importing those that have not " +
                                                         "been imported.";
        public const string ERROR_TEMPLATE_IMPORT_FILE = "Sorry it has not been possible to import the selected file. " +
                                                         "Please check the structure and try again.";

        public const string ERROR_TEMPLATE_CATEGORY_IMPORTING = "Sorry there has been a problem importing " +
                                                                "categories.";
        public const string ERROR_TEMPLATE_CATEGORY_IMPORT_LOAD = "Sorry there has been a problem loading importable " +
                                                                  "categories.";
        public const string ERROR_TEMPLATE_CATEGORY_CANCEL = "Sorry there has been a problem cancelling " +
                                                             "edit/new category.";
        public const string ERROR_TEMPLATE_CATEGORY_SAVE =
            "Sorry there has been a problem saving the template category.";
        public const string ERROR_TEMPLATE_CATEGORY_DELETE = "Sorry there has been a problem deleting the " +
                                                             "template category.";
        public const string ERROR_TEMPLATE_CATEGORY_UPDATE = "Sorry there has been a problem updating the " +
                                                             "template category.";
        public const string ERROR_TEMPLATE_CATEGORY_NEW = "Sorry there has been a problem creating the new " +
                                                          "template category.";

        public const string ERROR_TEMPLATE_SORTING = "Sorry there has been a problem sorting the templates.";

        public const string ERROR_TEMPLATES_REFRESH = "Sorry there has been a problem refreshing the templates.";

        public const string ERROR_TEMPLATES_DELETE = "Sorry there has been a problem while deleting the " +
                                                     "templates.";

        public const string ERROR_TEMPLATE_DOWNLOAD = "Sorry there has been a problem downloading the model template " +
                                                      "file.";

        public const string ERROR_TEMPLATE_ENABLE_EDIT = "Sorry there has been a problem when enabling the edit " +
                                                         "session....";

        public const string ERROR_TEMPLATE_CANCEL_EDIT = "Sorry there has been a problem when cancelling the edit " +
                                                         "session....";

        public const string ERROR_TEMPLATES_CHECKALL = "Sorry there has been a problem (de)selecting templates.";

        /// <summary>
        /// The save, delete and load template messages share the same advice about internet
        /// connectivity, so they point the user at the connection rather than at the template.
        /// </summary>
        public const string ERROR_TEMPLATE_SAVE = "Sorry there has been a problem while saving the template. " +
                                                  "Please ensure you are connected to the internet.";

        public const string ERROR_TEMPLATE_DELETE = "Sorry there has been a problem while deleting the template. " +
                                                  "Please ensure you are connected to the internet.";

        public const string ERROR_TEMPLATE_LOAD = "Sorry there has been a problem while loading the template. " +
                                                  "Please ensure you are connected to the internet.";

        public const string ERROR_TEMPLATE_EXPORT = "Sorry there has been a problem while exporting template(s).";

        public const string ERROR_TEMPLATE_NEW = "Sorry there has been a problem while creating a template.";

        public const string ERROR_TEMPLATE_IMPORT = "Sorry there has been a problem importing templates.";

        public const string ERROR_TEMPLATES_GET = "Sorry there has been a problem fetching the templates.";

        public const string ERROR_CATEGORIES_GET = "Sorry there has been a problem fetching the templates.";

        public const string ERROR_TEMPLATES_IMPORT_LOADING = "Sorry there has been a problem loading the template import " +
                                                             "window.";

        public const string ERROR_GLOBAL_TEMPLATES_GET = "Sorry there has been a problem fetching the global " +
                                                         "templates.";

        public const string ERROR_STARTUP = "Sorry it has not been possible to start buddy" +
                                            " .";
        public const string ERROR_INIT_LOGON = "Sorry there has been a problem initialising the logon window.";
        public const string ERROR_DEFAULT_LOCATION = "Sorry there has been a problem moving the window to the default " +
                                                     "location.";
        public const string ERROR_LOGON_SETUP = "Sorry there has been a problem setting button states.";

        public const string ERROR_LOGON = "Sorry there has been a problem trying to log you on.";

        public const string ERROR_STARTING_HELP = "Sorry there has been a problem starting " +
                                                  "buddy help.";

        public const string ERROR_DRAGGING_WINDOW = "Sorry there has been a problem moving the window.";

        public const string ERROR_GETTING_ASSEMBLY_INFO = "Sorry there has been a problem getting the " +
                                                          "assembly version.";

        public const string ERROR_SENDMESSAGE = "Sorry there has been a problem sending the message.";

        /// <summary>
        /// ERROR_MULTIPLE_SYSTEMS, ERROR_SYSTEM_NOT_FOUND and ERROR_TARGET_LOCKED each wrap their
        /// {0} in square brackets. For example, formatting ERROR_TARGET_LOCKED with "Practice"
        /// produces "Sorry [Practice] appears to be locked or minimised. Please rectify and try
        /// again."
        /// </summary>
        public const string ERROR_MULTIPLE_SYSTEMS = "Sorry we are unable to connect to [{0}] - It appears that " +
                                                     "you have more than one instance running.";

        public const string ERROR_SYSTEM_NOT_FOUND = "Sorry we are unable to connect to [{0}] - It appears that " +
                                                     "it is not running.";

        public const string ERROR_TARGET_LOCKED = "Sorry [{0}] appears to be locked or minimised. Please " +
                                                  "rectify and try again.";

        public const string ERROR_EMIS_AUTOLOGON_FAILED = "Sorry it has not been possible to Auto Logon to Emis.";

        public const string ERROR_EMIS_START_FAILED = "Sorry it has not been possible to connect to Emis. Please " +
                                                       "ensure Emis is started and logged in.";
        public const string ERROR_SYSTMONE_START_FAILED = "Sorry it has not been possible to connect to Systm One. " +
                                                           "Please ensure Systm One is started and logged in.";

        public const string ERROR_DEMOSYSTEM_START_FAILED = "Sorry it has not been possible to connect to Demo System. " +
                                                            "Please ensure the Demo System is started and logged in.";
        public const string ERROR_SYSTEM_ONE_LOCKED = "Sorry Systm One appears to be locked. Unlock and try again.";

        public const string ERROR_WEB_VIDEO_START = "Sorry there is a problem and it has not been possible to start " +
                                                    "the video call.";

        public const string ERROR_LAUNCHING_VIDEO = "Sorry it has not been possible to start the video service.";

        public const string ERROR_DELETE_CATEGORY = "Sorry there has been a problem and " +
                                                    "while removinging the Category.";

        public const string ERROR_CATEGORY_DELETION_NOT_POSSIBLE = "Sorry it is not currently possible to delete " +
                                                                   "this Category as there are currently " +
                                                                   "Templates within this Category. ";

        public const string ERROR_SAVING_CATEGORY = "Sorry there has been a problem " +
                                                    "and while saving the Category.";

        public const string ERROR_DUPLICATE_CATEGORY = "Sorry it appears that the Category already " +
                                                       "exists.";

        /// <summary>
        /// The four-character minimum appears only in this text; nothing in this class checks
        /// category names, so the limit stated here must match whatever check the caller applies.
        /// </summary>
        public const string ERROR_CATEGORY_NAME = "Sorry Category Name must be at least 4 characters long.";

        public const string ERROR_CATEGORY_CREATION = "Sorry there has been a problem while creating the " +
                                                      "category.";

        /// <summary>
        /// Takes one format argument placed after "using"; an unformatted call would show the
        /// literal {0}.
        /// </summary>
        public const string ERROR_WRONG_CREDENTIALS = "Sorry you are trying to use {0} with the " +
                                                      "Connect wrong credentials.";

        public const string ERROR_TARGET_CREATION = "Sorry there has been an issue trying to link " +
                                                    "with the practice system.";

        public const string ERROR_VERSION_CHECK = "Sorry it has not been possible to check the application " +
                                                  "version.";

        public const string ERROR_CANT_CONNECT = "Your Toolbar is having trouble connecting to the server...";

        public const string ERROR_CLINICAL_SYSTEM_ATTACH = "Sorry there has been a problem while getting the selected " +
            "attachment from the clinical system";
        public const string ERROR_NHS_ADVICE_ATTACH = "Sorry there has been a problem while getting the selected " +
            "NHS.UK advice";
        public const string ERROR_GETTING_PATIENT_CARE_SUMMARY =
            "Sorry, We've been unable to generate a Patient Care Summary.";

        public const string ERROR_SELFBOOK_SLOTTYPE_ATTACH = "Sorry there has been a problem while getting the selected " +
           "Selfbook slot type";
        public const string ERROR_SAVING_ATTACH_TO_CLINICAL_SYSTEM = "Sorry it has not been possible to save your " +
            "attachment to the clinical system.";
        public const string ERROR_GETTING_CLINICAL_SYSTEM_ATTACHMENTS = "Sorry there has been an issue getting " +
            "attachments from the clinical system.";

        public const string ERROR_GETTING_ATTACHMENTS_FROM_FILESYSTEM = "Sorry there has been an issue getting an " +
           "attachment from the file system.";
        /// <summary>
        /// Begins with its placeholder, so the argument starts the sentence.
        /// string.Format(ERROR_ATTACHMENT_TOO_LARGE, "scan.pdf") gives "scan.pdf cannot be uploaded
        /// due to the file size."
        /// </summary>
        public const string ERROR_ATTACHMENT_TOO_LARGE = "{0} cannot be uploaded due to the file size.";
        public const string ERROR_OPENING_ATTACHMENT = "Sorry there has been an issue opening an attachment.";
        public const string ERROR_WORK_AREA = "Sorry it has not been possible to setup the work area for attachments.";

        public const string ERROR_OPENING_ATTACHMENT_DOUBLECLICK =
            "Sorry there has been an issue opening an attachment.";

        public const string ERROR_GETTING_PQ_VIEWER_URL = "Sorry, it has not been possible to launch the " +
                                                          "Patient Questionnaire viewer.";
        public const string ERROR_IMPORTING_TEMPLATES =
            "Sorry, it has not been possible to import the templates.";

        /// <summary>
        /// This message and the next begin with "Your message has been sent", so they report a send
        /// that succeeded followed by a later step that did not, unlike the "Sorry" messages, which
        /// report an outright failure.
        /// </summary>
        public const string ERROR_SAVING_ATTACHMENTS_TO_CLINICAL_SYSTEM = "Your message has been sent but it has not " +
            "been possible to save the attachments to the clinical system.";
        public const string ERROR_SAVING_TO_CLINICAL_SYSTEM =
            "Your message has been sent but we've been unable to verify that the message has been saved to the " +
            "clinical system. Please check the patient's record.";

        public const string ERROR_UNKNOWN_NHSMAIL_LOGIN_ERROR = "We've encountered an error when attempting to login using NHS Mail";
        public const string ERROR_NHSMAIL_COULD_NOT_RETRIEVE_TOKEN = "We've been unable to retrieve your login token to login using NHS Mail";
        public const string ERROR_NHSMAIL_COULD_NOT_LOGIN = "We could not login using your NHS Mail account details, please contact support";
        public const string ERROR_VIEWING_ATTACHMENT = "Sorry there has been an issue viewing the attachment.";
        public const string ERROR_DOWNLOADING_ATTACHMENT = "Sorry there has been an issue downloading the attachment.";
        public const string ERROR_UPDATING_GREETING_OR_SIGNATURE = "Sorry there has been a problem when updating the " +
            "greeting, please try again later.";
        public const string ERROR_GETTING_GREETING_OR_SIGNATURE = "Sorry there has been a problem when retrieving your " +
            "greetings and signatures, please try again later.";
        public const string ERROR_GETTING_SLOT_TYPE_STAFF = "Sorry there has been a problem when getting staff for this " +
            "slot type.";
        /// <summary>
        /// Has no "Sorry" opening and reads as guidance that follows ERROR_GETTING_SLOT_TYPE_STAFF,
        /// telling the user they can still continue without choosing clinicians.
        /// </summary>
        public const string ERROR_GETTING_SLOT_TYPE_STAFF_HELP_TEXT = "You can continue to send this selfbook message but " +
            "you won't be able to select clinicians.";

        /// <summary>
        /// Triage messages carry the same connectivity advice as the template save, load and delete
        /// messages.
        /// </summary>
        public const string ERROR_TRIAGE_ADD_NOTE =
            "Sorry there has been a problem while adding a note. Please ensure you are connected to the internet.";

        public const string ERROR_TRIAGE_ASSIGN =
            "Sorry there has been a problem while assigning this triage. Please ensure you are connected to " +
            "the internet.";

        /// <summary>
        /// Turns a numeric code into a BuddyErrorMessage. A code found in the dictionary keeps its
        /// own number and text; any other code, registered or not by callers' expectations, is
        /// replaced with 3000 and ERROR_CATCHALL. For example, 3001 yields code 3001 with the
        /// "attachment chosen is too big" text, while 42 yields code 3000 with "Sorry there has
        /// been a problem."
        /// </summary>
        public static BuddyErrorMessage GetErrorMessage(int errorNo)
        {
            string message;
            // TryGetValue avoids the KeyNotFoundException an indexer lookup would throw. Because
            // the fallback does not echo errorNo back, the caller loses the original number for
            // unknown codes; if an entry for 3000 were ever registered, that entry's text would be
            // returned instead of the fallback only when 3000 itself is requested.
            if (!Errors.TryGetValue(errorNo, out message))
                return new BuddyErrorMessage(3000, ErrorMessages.ERROR_CATCHALL);
            return new BuddyErrorMessage(errorNo, message);
        }

        /// <summary>
        /// Holds the codes for failures while sending an SMS and registers their texts. The int
        /// constants can be passed straight to GetErrorMessage.
        /// </summary>
        public static class SmsErrors
        {
            /// <summary>
            /// Shared opening for every SMS message. It is private, so only the texts built in
            /// AddErrors use it, and each suffix supplies its own joining word.
            /// </summary>
            private const string SendingSnippet = "Sorry, there has been a problem sending the message";

            /// <summary>
            /// The attachment-related codes run 3001 to 3003 in sequence; the other SMS codes are
            /// spaced out, so new codes need a number that is not already registered in either
            /// group.
            /// </summary>
            public const int AttachmentTooBig = 3001;
            public const int CouldNotGetUploadUrl = 3002;
            public const int UploadAttachmentFailure = 3003;

            public const int InvalidOperation = 3012;

            public const int HttpRequest = 3025;

            public const int BackEnd = 3035;

            /// <summary>
            /// The highest code in either group; any code above it, or any code in the gaps, falls
            /// through to the 3000 fallback in GetErrorMessage.
            /// </summary>
            public const int Unexpected = 3999;

            /// <summary>
            /// Called once by the outer static constructor. Calling it again from elsewhere would
            /// throw ArgumentException on the first Add, because every key is already present, and
            /// a call made before initialisation would first trigger the static constructor, which
            /// registers the same keys itself.
            /// </summary>
            public static void AddErrors()
            {
                // Each text is an interpolated string built at runtime from SendingSnippet and a
                // suffix, so AttachmentTooBig maps to "Sorry, there has been a problem sending the
                // message as the attachment chosen is too big."
                Errors.Add(AttachmentTooBig,
                    $"{SendingSnippet} as the attachment chosen is too big.");
                Errors.Add(CouldNotGetUploadUrl,
                    $"{SendingSnippet} as we could not retrieve an upload url for the attachment.");
                Errors.Add(UploadAttachmentFailure,
                    $"{SendingSnippet} as we failed to upload the attachment.");
                Errors.Add(InvalidOperation,
                    $"{SendingSnippet} because we failed in an invalid operation.");
                // Reports an HTTP-level failure of the web call, as opposed to BackEnd below,
                // which reports an unsuccessful call to the web service.
                Errors.Add(HttpRequest, $"{SendingSnippet} as we failed to make a web call to tordenia");
                Errors.Add(BackEnd,
                    $"{SendingSnippet} as we failed to make a successful call to an talnoVik web service.");
                Errors.Add(Unexpected, $"{SendingSnippet} an unexpected error occured");
            }
        }

        /// <summary>
        /// Holds the codes for failures while listing, reading, and filing inbound conversations,
        /// and registers their texts into the same shared dictionary as the SMS group.
        /// </summary>
        public static class InTrayErrors
        {
            /// <summary>
            /// Codes 3501 to 3503 and 3510 to 3517 are used, leaving gaps; all of them lie inside
            /// the SMS range's span but avoid every SMS code, which Dictionary.Add requires.
            /// </summary>
            public const int GetConversationListFailed = 3501;
            public const int UpdateConversationStatusFailed = 3502;
            public const int DownloadMessageAttachmentFailed = 3503;
            public const int AddMessageToClinicSystemFailed = 3510;
            public const int UpdateMessageStatusInBackEndFailed = 3511;
            public const int UnableToOpenAddMessageTransaction = 3512;
            public const int UnableToRollBackTransaction = 3513;
            public const int ErrorGettingConversationDetail = 3514;
            public const int EmisDateTimeFormatError = 3515;
            public const int GetTriageConversationListFailed = 3516;
            public const int TriagePatientReplyFailed = 3517;

            /// <summary>
            /// Registered second by the static constructor. The rules on repeated calls are the
            /// same as for the SMS group: a second call throws on the first duplicate key.
            /// </summary>
            public static void AddErrors()
            {
                Errors.Add(GetConversationListFailed,
                    "Sorry there has been a problem getting the conversation list. Please close and try again");
                Errors.Add(UpdateConversationStatusFailed,
                    "Sorry there has been a problem updating the conversation status. Please close and try again");
                Errors.Add(DownloadMessageAttachmentFailed,
                    "Sorry there has been a problem downloading the message attachment.");
                Errors.Add(AddMessageToClinicSystemFailed,
                    "Sorry there has been a problem adding an inbound message to the clinical system.");
                Errors.Add(UpdateMessageStatusInBackEndFailed,
                    "Sorry there has been a problem when updating the backend statuses of the messages in this " +
                    "conversation from read to actioned.");
                // The transaction-start and rollback texts cover two distinct points of failure
                // while an inbound message is added to the clinical system, so a caller can tell
                // whether a write may have been left partly applied.
                Errors.Add(UnableToOpenAddMessageTransaction,
                    "Sorry there has been a problem while adding the message to the clinical system " +
                    "we were unable to start a transaction.");
                Errors.Add(UnableToRollBackTransaction,
                    "Sorry there has been a problem while adding the message to the clinical system " +
                    "we were unable to rollback the transaction.");
                // AppConstants.ApplicationName is concatenated into the text here, so the stored
                // message uses whatever value it has when this method runs during type
                // initialisation; later changes to it would not reach the stored text.
                Errors.Add(ErrorGettingConversationDetail,
                    "Sorry there has been a problem while loading the conversation detail " +
                    "we failed to get the detail from " + AppConstants.ApplicationName + ".");
                Errors.Add(EmisDateTimeFormatError,
                    "Sorry there has been a problem reading a date and time from Emis.");
                Errors.Add(GetTriageConversationListFailed,
                    "Sorry there has been a problem getting the triage conversation list. Please close and try again");
                // Like the conversation-detail entry, this text embeds the application name at
                // registration time rather than formatting it at display time, so no {0} argument
                // is needed here.
                Errors.Add(TriagePatientReplyFailed,
                    "Sorry there has been a problem sending the reply to the patient via " +
                    AppConstants.ApplicationName + ".");
            }
        }
    }
}
