/*
 * Acts as the application's single access point for the logged-in session, fronting a repository
 * of practice and patient calls with token checks and user-facing error text. Startup code must
 * call Initialize first; the constructor then starts a repeating timer, and both the timer and a
 * resume-from-sleep event re-check the logged-in user's token through the token manager.
 * CreateTargetSystem reads the practice information and builds the matching clinical-system object
 * from it. For SystmOne it also wires up an attendant that completes filing work in the background
 * whenever the selected patient changes. SMS and email settings are fetched once and then served
 * from fields.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Threading.Tasks;
using Microsoft.Win32;
using TordeNia.Common;
using TordeNia.Common.Patient;
using TordeNia.DataAccess;
using TordeNia.DataAccess.Authentication;
using TordeNia.DataAccess.MessageTemplates;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.talnoVikApi;
using TordeNia.Widget.MyGPService.Repository;
using TordeNia.Widget.Patient;
using TordeNia.Widget.TargetSystems.Demo;
using TordeNia.Widget.TargetSystems.Emis;
using TordeNia.Widget.TargetSystems.SystmOne;
using TordeNia.Widget.TargetSystems.SystmOne.Session;
using System.Threading;

namespace TordeNia.Widget.Manager
{
    public sealed class ApplicationManager : ISettingsService, IPatientService
    {
        /// <summary>
        /// Converts the configured minute count into the milliseconds that System.Threading.Timer
        /// expects.
        /// </summary>
        private const long MillisecondsPerMinute = 60000;

        /// <summary>
        /// Used as both the first delay and the repeat period of the token timer; for example, 5
        /// minutes gives 5 × 60000 = 300000 ms.
        /// </summary>
        private readonly long _tokenCheckPeriodInMilliseconds;
        private readonly ITordeNiaConnectRepository _myGpRepository;
        private readonly IBuddyState _buddyState;
        private readonly IEndPoints _endPoints;
        private readonly IBuddyLogger _logger;
        private readonly Timer _tokenTimer;
        private readonly ITimeProvider _timeProvider;
        private readonly ISettingsProvider _settings;
        private readonly ITokenManager _tokenManager;
        private readonly IBuddyLoggerFactory _loggerFactory;
        private readonly Func<ISystmOneAttendant> _systmOneAttendantFactory;
        private readonly Func<IImportantTaskRegistry> _importantTaskRegistryFactory;
        private readonly Func<EmisWeb> _emisWebFactory;
        private readonly Func<SystmOne> _systmOneFactory;
        private readonly IAuthenticationService _authenticationService;
        private readonly ITemplateRepository _templateRepository;
        private readonly Func<TordeNia.ClinicalSystems.Illusion.IllusionClinicalSystem> _illusionClinicalSystemFactory;

        private const string ERROR_CATCHALL_CREDENTIALS = "Sorry there has been a problem checking credentials.";
        private const string ERROR_PRACTICE_INFO = "Sorry there has been a problem retrieving the practice information.";

        /// <summary>
        /// Cached after the first fetch; it stays null, and so is fetched again next time, if the
        /// repository returned null.
        /// </summary>
        private SMSSettings _smsSettings;
        private EmailSettings _emailSettings;

        private ApplicationManager(IBuddyLoggerFactory buddyLoggerFactory, IEndPoints endPoints, IBuddyState buddyState, ITordeNiaConnectRepository tordeNiaConnectRepository, ITemplateRepository templateRepository, ITimeProvider timeProvider, ISettingsProvider settingsProvider, ITokenManager tokenManager, Func<ISystmOneAttendant> systmOneAttendantFactory, Func<IImportantTaskRegistry> importantTaskRegistryFactory, Func<EmisWeb> emisWebFactory, Func<SystmOne> systmOneFactory, IAuthenticationService authenticationService, Func<TordeNia.ClinicalSystems.Illusion.IllusionClinicalSystem> illusionClinicalSystemFactory)
        {
            _loggerFactory = buddyLoggerFactory;
            _logger = _loggerFactory.GetLoggerFor<ApplicationManager>();
            _endPoints = endPoints;
            _buddyState = buddyState;
            _myGpRepository = tordeNiaConnectRepository;
            _templateRepository = templateRepository;
            _timeProvider = timeProvider;
            _settings = settingsProvider;
            _tokenManager = tokenManager;
            _systmOneAttendantFactory = systmOneAttendantFactory;
            _importantTaskRegistryFactory = importantTaskRegistryFactory;
            _emisWebFactory = emisWebFactory;
            _systmOneFactory = systmOneFactory;
            _authenticationService = authenticationService;
            _illusionClinicalSystemFactory = illusionClinicalSystemFactory;

            // Worked example: a setting of 10 yields 600000 ms between token checks.
            _tokenCheckPeriodInMilliseconds = _settings.TokenCheckPeriodInMinutes * MillisecondsPerMinute;
            // The timer is created disabled, with Timeout.Infinite for both the delay and the
            // period, so that no callback can fire before every field above is assigned.
            // StartTokenTimer then arms it.
            _tokenTimer = new Timer(OnTokenCheckTimerExpired, null, Timeout.Infinite, Timeout.Infinite);

            StartTokenTimer();

            // SystemEvents.PowerModeChanged is a static event, so this instance stays subscribed
            // for as long as the process runs.
            SystemEvents.PowerModeChanged += OnPowerModeChanged;
        }

        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Only a resume matters here; suspend and status-change notifications are ignored.
            if (e.Mode != PowerModes.Resume)
            {
                return;
            }

            // After sleep, the timer may not have fired on schedule, so the token is checked
            // straight away instead of waiting for the next tick.
            _logger.Warn("Computer resumed from sleep mode", "Checking token as now out of date and refreshing if possible");

            CallCheckToken();
        }

        /// <summary>
        /// Stays null until Initialize runs. Each further call to Initialize replaces it with a new
        /// instance, which has its own timer and power-event subscription.
        /// </summary>
        public static ApplicationManager Instance { get; private set; }

        public static void Initialize(IBuddyLoggerFactory buddyLoggerFactory, IEndPoints endPoints, IBuddyState buddyState, ITordeNiaConnectRepository tordeNiaConnectRepository, ITemplateRepository templateRepository, ITimeProvider timeProvider, ISettingsProvider settingsProvider, ITokenManager tokenManager, Func<ISystmOneAttendant> systmOneAttendantFactory, Func<IImportantTaskRegistry> importantTaskRegistryFactory, Func<EmisWeb> emisWebFactory, Func<SystmOne> systmOneFactory, IAuthenticationService authenticationService, Func<TordeNia.ClinicalSystems.Illusion.IllusionClinicalSystem> illusionClinicalSystemFactory)
        {
            Instance = new ApplicationManager(buddyLoggerFactory, endPoints, buddyState, tordeNiaConnectRepository, templateRepository, timeProvider, settingsProvider, tokenManager, systmOneAttendantFactory, importantTaskRegistryFactory, emisWebFactory, systmOneFactory, authenticationService, illusionClinicalSystemFactory);
        }

        public async Task<DeleteResponse> DeleteGuidAsync(string guid)
        {
            // Passes the current session token with the id. Whatever the repository returns for a
            // missing or expired token comes back unchanged, because no token check is made here.
            return await _myGpRepository.DeleteGUIDAsync(_buddyState.LoggedInToken, guid);
        }

        /// <summary>
        /// Runs on a thread-pool thread at each period. The timer keeps running even when a tick
        /// does nothing because no user is set or the token is empty.
        /// </summary>
        private void OnTokenCheckTimerExpired(object state)
        {
            var user = _buddyState.CurrentUser;
            if (user == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(_buddyState.LoggedInToken))
            {
                CallCheckToken();
            }
        }

        /// <summary>
        /// The timer is stopped while the check runs, so that a slow check can't overlap the next
        /// tick. Restarting it afterwards also resets the countdown, so the next automatic check
        /// comes one full period after this one ends.
        /// </summary>
        private void CallCheckToken()
        {
            StopTokenTimer();

            var result = _tokenManager.CheckLoggedInUserToken();

            StartTokenTimer();
        }

        private void StartTokenTimer()
        {
            // Passing the same value for the delay and the period makes the timer repeat
            // indefinitely.
            var result = _tokenTimer.Change(_tokenCheckPeriodInMilliseconds, _tokenCheckPeriodInMilliseconds);
        }

        private void StopTokenTimer()
        {
            // Timeout.Infinite for both arguments disables the timer without disposing it, so
            // Change can start it again later.
            var result = _tokenTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Validates the token, reads the practice information, sets the API keys and target-system
        /// names on the endpoints, and then picks a clinical system by name. On every failure it
        /// returns a response with a message rather than throwing.
        /// </summary>
        public TargetSystemResponse CreateTargetSystem()
        {
            var targetSystemResponse = new TargetSystemResponse();

            var applicationManagerResponse = _tokenManager.CheckLoggedInUserToken();

            if (!applicationManagerResponse.callSuccessful)
            {
                targetSystemResponse.SetMessage(applicationManagerResponse.errorMessage);
                // A failed token check is reported as unsuccessful only when the status is
                // NotFound; any other failed status leaves Success true but still returns the
                // error message. For example, a 500 gives Success = true, while a 404 gives false.
                targetSystemResponse.Success = applicationManagerResponse.statusCode != HttpStatusCode.NotFound;

                return targetSystemResponse;
            }

            var getPracticeInfoResponse = _myGpRepository.GetPracticeInfo(_buddyState.LoggedInToken);

            if (getPracticeInfoResponse.StatusCode != HttpStatusCode.OK)
            {
                // This mapping is the opposite of the token-check one: a NotFound practice lookup
                // sets Success true, and every other non-OK status sets it false.
                targetSystemResponse.Success = getPracticeInfoResponse.StatusCode == HttpStatusCode.NotFound;
                targetSystemResponse.SetMessage(ERROR_PRACTICE_INFO);
                targetSystemResponse.SetLogMessage(getPracticeInfoResponse.StatusCode);

                return targetSystemResponse;
            }

            // The null-conditional operators mean that missing global settings pass null keys to
            // the endpoints instead of throwing.
            _endPoints.SetAwsApiKey(getPracticeInfoResponse.GlobalSystemSettings?.BuddyAPIKey);
            _endPoints.SetNHSContentApiKey(getPracticeInfoResponse.GlobalSystemSettings?.NHSContentApiKey);

            // The endpoints get the practice's system and messaging channel before the name is
            // matched, so they are set even when the name turns out to be unsupported below.
            if (getPracticeInfoResponse.ClinicalSystemInfo != null)
            {
                _endPoints.GpTargetSystem = getPracticeInfoResponse.ClinicalSystemInfo.ClinicalSystem;
                _endPoints.CommunicationTargetSystem = getPracticeInfoResponse.PrimaryMessagingChannel;
            }
            else
            {
                targetSystemResponse.Success = false;
                targetSystemResponse.SetMessage(ERROR_PRACTICE_INFO);

                return targetSystemResponse;
            }

            // The branches are tried in order: "emis" and "demo" are case-insensitive substring
            // matches, while "systmone" and "illusion" must match the whole name. A name such as
            // "EMIS Web" goes to the first branch, and a name containing both "emis" and "demo"
            // also goes to the Emis branch.
            if (getPracticeInfoResponse.ClinicalSystemInfo.ClinicalSystem.ToLower().Contains("emis"))
            {
                var emisWeb = _emisWebFactory();

                emisWeb.SetClinicLicense(getPracticeInfoResponse.ClinicalSystemInfo.Key);
                emisWeb.SetIpAddress(getPracticeInfoResponse.PrimaryComms.EmisSettings.IpAddress);
                // int.Parse throws a FormatException if the configured port isn't numeric. That
                // exception propagates out of CreateTargetSystem instead of becoming a response
                // message.
                emisWeb.AddPort(int.Parse(getPracticeInfoResponse.PrimaryComms.EmisSettings.ServicePort));
                emisWeb.AddOdsCode(getPracticeInfoResponse.PrimaryComms.EmisSettings.PracticeCode);
                emisWeb.SetUsername(getPracticeInfoResponse.PrimaryComms.EmisSettings.Username);
                // The password is copied into a SecureString before it is handed to the EmisWeb
                // object.
                emisWeb.SetPassword(AddString(getPracticeInfoResponse.PrimaryComms.EmisSettings.Password));
                // The token is derived from the practice's security key together with its practice
                // code.
                emisWeb.AddSecurityToken(EmisWeb.CreateToken(getPracticeInfoResponse.PrimaryComms.EmisSettings.SecurityKey, getPracticeInfoResponse.PrimaryComms.EmisSettings.PracticeCode));
                emisWeb.AddUrlEndpoints(getPracticeInfoResponse.PrimaryComms.EmisSettings.PracticeServer);
                emisWeb.UseSsl();
                emisWeb.CodingDetails = CreateCoding(getPracticeInfoResponse.Coding);

                // The flag is true only when both SMS and HTTP are activated for the practice.
                targetSystemResponse.IsHttpAndSmsActivated = getPracticeInfoResponse.IsSMSActivated && getPracticeInfoResponse.IsHTTPActivated;

                targetSystemResponse.TargetSystem = emisWeb;

                targetSystemResponse.Success = true;

                targetSystemResponse.SetMessage("");
            }
            else if (getPracticeInfoResponse.ClinicalSystemInfo.ClinicalSystem.ToLower() == "systmone")
            {
                // The SystmOne object is fully configured before SetupSystmOneAttendant runs,
                // because the attendant reads its SiteNumber and immediately starts a background
                // filing pass.
                var systmOne = _systmOneFactory();

                systmOne.SetClinicLicense(getPracticeInfoResponse.ClinicalSystemInfo.Key);
                systmOne.AddApp("TordeNia");
                systmOne.AddSupplierKey(getPracticeInfoResponse.PrimaryComms.SystmOneSettings.OrganisationKey);
                systmOne.AddConsumerKey(getPracticeInfoResponse.PrimaryComms.SystmOneSettings.ProductKey);
                systmOne.AddPracticeCode(getPracticeInfoResponse.PrimaryComms.SystmOneSettings.PracticeCode);
                systmOne.AddSiteNumber(getPracticeInfoResponse.PrimaryComms.SystmOneSettings.SiteId);
                systmOne.AddUserInPatientApp(getPracticeInfoResponse.PrimaryComms.SystmOneSettings.SmartCardId);
                systmOne.AddIpAddress(getPracticeInfoResponse.PrimaryComms.SystmOneSettings.IpAddress);
                systmOne.AddPort(getPracticeInfoResponse.PrimaryComms.SystmOneSettings.Port);
                systmOne.AddUrlEndpoints(getPracticeInfoResponse.PrimaryComms.SystmOneSettings.Endpoint);
                systmOne.CodingDetails = CreateCoding(getPracticeInfoResponse.Coding);

                SetupSystmOneAttendant(systmOne);

                targetSystemResponse.IsHttpAndSmsActivated = getPracticeInfoResponse.IsSMSActivated && getPracticeInfoResponse.IsHTTPActivated;

                targetSystemResponse.TargetSystem = systmOne;

                targetSystemResponse.Success = true;

                targetSystemResponse.SetMessage("");
            }
            else if (getPracticeInfoResponse.ClinicalSystemInfo.ClinicalSystem.ToLower() == "illusion")
            {
                // This object is filled from the same SystmOneSettings block as the SystmOne
                // branch, with practice code and site id going to the clinic and site setters.
                var illusionClinicalSystem = _illusionClinicalSystemFactory();

                illusionClinicalSystem.SetClinicLicense(getPracticeInfoResponse.ClinicalSystemInfo.Key);
                illusionClinicalSystem.AddApp("TordeNia");
                illusionClinicalSystem.AddSupplierKey(getPracticeInfoResponse.PrimaryComms.SystmOneSettings.OrganisationKey);
                illusionClinicalSystem.AddConsumerKey(getPracticeInfoResponse.PrimaryComms.SystmOneSettings.ProductKey);
                illusionClinicalSystem.AddClinicCode(getPracticeInfoResponse.PrimaryComms.SystmOneSettings.PracticeCode);
                illusionClinicalSystem.AddSiteCode(getPracticeInfoResponse.PrimaryComms.SystmOneSettings.SiteId);
                illusionClinicalSystem.AddUserInPatientApp(getPracticeInfoResponse.PrimaryComms.SystmOneSettings.SmartCardId);
                illusionClinicalSystem.AddIpAddress(getPracticeInfoResponse.PrimaryComms.SystmOneSettings.IpAddress);
                illusionClinicalSystem.AddPort(getPracticeInfoResponse.PrimaryComms.SystmOneSettings.Port);
                illusionClinicalSystem.AddUrlEndpoints(getPracticeInfoResponse.PrimaryComms.SystmOneSettings.Endpoint);
                // The process name identifies the desktop client process for this system, and it
                // is set only in this branch and the demo one.
                illusionClinicalSystem.ProcessName = ClinicalSystemMonitor.IllusionDesktopClientProcessName;

                targetSystemResponse.IsHttpAndSmsActivated = getPracticeInfoResponse.IsSMSActivated && getPracticeInfoResponse.IsHTTPActivated;

                targetSystemResponse.TargetSystem = illusionClinicalSystem;

                targetSystemResponse.Success = true;

                targetSystemResponse.SetMessage("");
            }
            else if (getPracticeInfoResponse.ClinicalSystemInfo.ClinicalSystem.ToLower().Contains("demo"))
            {
                // The demo system needs no practice connection details; it takes only the coding
                // and its process name.
                var demoClinicalSystem = new DemoClinicalSystem(_loggerFactory);

                demoClinicalSystem.ProcessName = ClinicalSystemMonitor.DemoPracticeProcessName;
                demoClinicalSystem.CodingDetails = CreateCoding(getPracticeInfoResponse.Coding);

                targetSystemResponse.IsHttpAndSmsActivated = getPracticeInfoResponse.IsSMSActivated && getPracticeInfoResponse.IsHTTPActivated;

                targetSystemResponse.TargetSystem = demoClinicalSystem;

                targetSystemResponse.Success = true;

                targetSystemResponse.SetMessage("");
            }
            else
            {
                // An unrecognised system name fails with the generic message and logs the name, so
                // the unknown value can be seen in the logs.
                targetSystemResponse.Success = false;

                targetSystemResponse.SetMessage(ERROR_CATCHALL_CREDENTIALS);

                targetSystemResponse.SetLogMessage(getPracticeInfoResponse.ClinicalSystemInfo.ClinicalSystem);

                return targetSystemResponse;
            }

            ((TargetSystems.TargetApplicationBase)targetSystemResponse.TargetSystem).PracticeName = getPracticeInfoResponse.PracticeName;

            // Each successful branch reaches this point, and each one sets a TargetSystem that the
            // cast above expects to derive from TargetApplicationBase.
            return targetSystemResponse;
        }

        /// <summary>
        /// The token is checked only on the first fetch; once the settings are cached, they are
        /// returned without any check. A failed check throws instead of returning null.
        /// </summary>
        public async Task<SMSSettings> GetSmsSettingsAsync()
        {
            if (_smsSettings != null)
            {
                return _smsSettings;
            }

            if (!_tokenManager.CheckLoggedInUserToken().callSuccessful)
            {
                throw new Exception(ERROR_CATCHALL_CREDENTIALS);
            }

            _smsSettings = await _myGpRepository.GetSMSSettingsAsync(_buddyState.LoggedInToken);

            return _smsSettings;
        }

        /// <summary>
        /// This method follows the same cache-then-fetch rule as GetSmsSettingsAsync, applied to
        /// the email settings.
        /// </summary>
        public async Task<EmailSettings> GetEmailSettingsAsync()
        {
            if (_emailSettings != null)
            {
                return _emailSettings;
            }

            if (!_tokenManager.CheckLoggedInUserToken().callSuccessful)
            {
                throw new Exception(ERROR_CATCHALL_CREDENTIALS);
            }

            _emailSettings = await _myGpRepository.GetEmailSettingsAsync(_buddyState.LoggedInToken);

            return _emailSettings;
        }

        /// <summary>
        /// Throws when the token is invalid. Otherwise it always returns the repository result,
        /// with ErrorMessage replaced by user-facing text for any non-OK status. ServiceUnavailable
        /// and GatewayTimeout both map to the same offline message, and any status not listed gets
        /// the generic credentials message.
        /// </summary>
        public GetCombinedPatientDataResult syncGetPatientDetails(string patientId)
        {
            if (!_tokenManager.CheckLoggedInUserToken().callSuccessful)
            {
                throw new Exception(ERROR_CATCHALL_CREDENTIALS);
            }

            var result = _myGpRepository.GetCombinedPatientInfo(_buddyState.LoggedInToken, patientId);

            if (result.StatusCode != HttpStatusCode.OK)
            {
                if (result.StatusCode == HttpStatusCode.NotFound)
                {
                    result.ErrorMessage = "Patient not found.";
                }
                else if (result.StatusCode == HttpStatusCode.BadGateway)
                {
                    result.ErrorMessage = "Patient not found on 2GM.";
                }
                else if (result.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    result.ErrorMessage = "Sorry, your clinical system appears to be offline at the moment.";
                }
                else if (result.StatusCode == HttpStatusCode.GatewayTimeout)
                {
                    result.ErrorMessage = "Sorry, your clinical system appears to be offline at the moment.";
                }
                else
                {
                    result.ErrorMessage = ERROR_CATCHALL_CREDENTIALS;
                }
            }

            return result;
        }

        /// <summary>
        /// Prepares the update before it is sent: a non-empty verification code is replaced by its
        /// encrypted form, and a null manual-verification number becomes an empty string. A non-OK
        /// response is logged and still returned to the caller.
        /// </summary>
        public AddPatientResult AddPatient(PatientUpdate patientUpdate)
        {
            if (!string.IsNullOrEmpty(patientUpdate.SmsNumberVerificationCode))
            {
                patientUpdate.SetSmsNumberVerificationCode(patientUpdate.SmsNumberVerificationCode.AesEncrypt(""));
            }

            if (patientUpdate.SmsNumberForManualVerification == null)
            {
                patientUpdate.SmsNumberForManualVerification = string.Empty;
            }

            var response = _myGpRepository.AddPatient(_buddyState.LoggedInToken, patientUpdate);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                _logger.Error($"Status:{response.StatusCode} - Message:{response.Output} - Error:{response.ErrorMessage}", "ApplicationManager.AddPatient");
            }

            return response;
        }

        /// <summary>
        /// Maps statuses to messages in the same way as syncGetPatientDetails. The result created
        /// here is replaced by the repository's result, and it is never returned.
        /// </summary>
        public GetPatientV2Result GetPatientInfoV2Synch(string patientId)
        {
            GetPatientV2Result response = new GetPatientV2Result();

            if (!_tokenManager.CheckLoggedInUserToken().callSuccessful)
            {
                throw new Exception(ERROR_CATCHALL_CREDENTIALS);
            }

            response = _myGpRepository.GetPatientInfoV2Synch(_buddyState.LoggedInToken, patientId);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response;
            }
            else if (response.StatusCode == HttpStatusCode.NotFound)
            {
                response.ErrorMessage = "Patient not found.";
            }
            else if (response.StatusCode == HttpStatusCode.BadGateway)
            {
                response.ErrorMessage = "Patient not found on 2GM.";
            }
            else if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                response.ErrorMessage = "Sorry, your clinical system appears to be offline at the moment.";
            }
            else if (response.StatusCode == HttpStatusCode.GatewayTimeout)
            {
                response.ErrorMessage = "Sorry, your clinical system appears to be offline at the moment.";
            }
            else
            {
                response.ErrorMessage = ERROR_CATCHALL_CREDENTIALS;
            }

            return response;
        }

        public VersionCheckResponse VersionCheck2(string buddyRequest, string version)
        {
            // Passes through directly; unlike the other calls, it sends no session token and makes
            // no token check.
            return _myGpRepository.VersionCheck2(buddyRequest, version);
        }

        /// <summary>The read codes the practice files messages with.</summary>
        private static TargetSystems.Coding CreateCoding(Coding coding)
        {
            // A null coding gives null. A missing sms, email or clinicianEmail section leaves only
            // that section's codes and terms null.
            return coding == null ? null : new TargetSystems.Coding(coding.sms?.ReadCodeIncoming, coding.sms?.ReadCodeOutgoing, coding.sms?.TermIncoming,
                coding.sms?.TermOutgoing, coding.email?.ReadCodeOutgoing, coding.email?.TermOutgoing, coding.clinicianEmail?.ReadCodeOutgoing,
                coding.clinicianEmail?.TermOutgoing, coding.ReadCodeVersion);
        }

        /// <summary>
        /// Copies the string one character at a time into a new SecureString. A null input throws
        /// at the Length check.
        /// </summary>
        private static SecureString AddString(string inbound)
        {
            SecureString s = new SecureString();

            for (int lp = 0; lp < inbound.Length; lp++)
            {
                char c = inbound[lp];
                s.AppendChar(c);
            }

            return s;
        }

        /// <summary>
        /// Binds a new attendant to this SystmOne instance and its site, then runs one filing pass
        /// in the background straight away. After that, it runs another pass each time the selected
        /// patient really changes.
        /// </summary>
        private void SetupSystmOneAttendant(SystmOne systmOne)
        {
            var systmOneAttendant = _systmOneAttendantFactory();

            systmOneAttendant.SetTargetSystem(systmOne);
            systmOneAttendant.SetClient(systmOne.SiteNumber);

            // Captured by the handler below, so the last patient seen is kept between events for
            // this SystmOne instance.
            PatientUpdate currentPatient = null;

            systmOne.PatientChanged += async (o, p) =>
                                       {
                                           // Patients are compared by their JSON form, so an event
                                           // that repeats the same patient details, or null after
                                           // null, triggers no filing pass.
                                           if (p?.ToJson() == currentPatient?.ToJson())
                                           {
                                               return;
                                           }

                                           // Filing is completed before currentPatient is updated,
                                           // so the pass runs against the attendant's state for
                                           // the patient that was selected before.
                                           await CompleteFilingOperaionsAsync(systmOneAttendant);

                                           currentPatient = p;
                                       };

            // The first pass is not awaited, so CreateTargetSystem returns without waiting for it.
            Task.Run(async () =>
                     {
                         await CompleteFilingOperaionsAsync(systmOneAttendant);
                     });
        }

        /// <summary>
        /// Each call asks the factory for a registry and adds the update task to it before
        /// awaiting, so that the registry holds the work while it is still running.
        /// </summary>
        private async Task CompleteFilingOperaionsAsync(ISystmOneAttendant systmOneAttendant)
        {
            var importantTaskRegistry = _importantTaskRegistryFactory();

            try
            {
                var updateTask = systmOneAttendant.UpdatePatient();

                importantTaskRegistry.AddTask(updateTask);

                await updateTask;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Completing Filing Operations Exception", "ApplicationManager.CompleteFilingOperaionsAsync");
            }
        }
    }
}
