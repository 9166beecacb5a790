using System;
using System.Net.Http;
using System.Security;
using System.Threading.Tasks;
using Microsoft.Win32;
using TordeNia.Common;
using TordeNia.Common.Authention;
using TordeNia.Common.Messages.Requests;
using TordeNia.Common.Patient;
using TordeNia.DataAccess;
using TordeNia.DataAccess.Authentication;
using TordeNia.DataAccess.MessageTemplates;
using TordeNia.Widget.BuddyCommon;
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
using Status = TordeNia.Common.Messages.Status;
using System.Threading;
using TordeNiaPatient;

namespace TordeNia.Widget.Manager
{
    public sealed class ApplicationManager : ISettingsService, IPatientService
    {
        private const long MillisecondsPerMinute = 60000;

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
        private const string DemoPracticeProcessName = "talnoVikPractice";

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

            _tokenCheckPeriodInMilliseconds = _settings.GetTokenRefreshLeadInMilliseconds() * MillisecondsPerMinute;
            _tokenTimer = new Timer(OnTokenCheckTimerExpired, null, Timeout.Infinite, Timeout.Infinite);

            StartTokenTimer();

            SystemEvents.PowerModeChanged += OnPowerModeChanged;
        }

        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode != PowerModes.Resume)
            {
                return;
            }

            _logger.Warn("Computer resumed from sleep mode", "Checking token as now out of date and refreshing if possible");

            CallCheckToken();
        }

        public static ApplicationManager Instance { get; private set; }

        public static void Initialize(IBuddyLoggerFactory buddyLoggerFactory, IEndPoints endPoints, IBuddyState buddyState, ITordeNiaConnectRepository tordeNiaConnectRepository, ITemplateRepository templateRepository, ITimeProvider timeProvider, ISettingsProvider settingsProvider, ITokenManager tokenManager, Func<ISystmOneAttendant> systmOneAttendantFactory, Func<IImportantTaskRegistry> importantTaskRegistryFactory, Func<EmisWeb> emisWebFactory, Func<SystmOne> systmOneFactory, IAuthenticationService authenticationService, Func<TordeNia.ClinicalSystems.Illusion.IllusionClinicalSystem> illusionClinicalSystemFactory)
        {
            Instance = new ApplicationManager(buddyLoggerFactory, endPoints, buddyState, tordeNiaConnectRepository, templateRepository, timeProvider, settingsProvider, tokenManager, systmOneAttendantFactory, importantTaskRegistryFactory, emisWebFactory, systmOneFactory, authenticationService, illusionClinicalSystemFactory);
        }

        public async Task<DeleteResponse> DeleteGuidAsync(string guid)
        {
            return await _myGpRepository.DeleteGUIDAsync(_buddyState.GetUser(), guid);
        }

        private void OnTokenCheckTimerExpired(object state)
        {
            var user = _buddyState.GetUser();
            if (user == null)
            {
                return;
            }

            if (_buddyState.IsLoggedIn())
            {
                CallCheckToken();
            }
        }

        private void CallCheckToken()
        {
            StopTokenTimer();

            var result = _tokenManager.CheckToken();

            StartTokenTimer();
        }

        private void StartTokenTimer()
        {
            var result = _tokenTimer.Change(_tokenCheckPeriodInMilliseconds, _tokenCheckPeriodInMilliseconds);
        }

        private void StopTokenTimer()
        {
            var result = _tokenTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public TargetSystemResponse CreateTargetSystem()
        {
            var targetSystemResponse = new TargetSystemResponse();

            var applicationManagerResponse = _tokenManager.CheckToken();

            if (!applicationManagerResponse.Success)
            {
                targetSystemResponse.SetMessage(applicationManagerResponse.Message);
                targetSystemResponse.Success = applicationManagerResponse.Code != ErrorCode.DataNotFound;

                return targetSystemResponse;
            }

            var getPracticeInfoResponse = _myGpRepository.GetPracticeInfo(_buddyState.GetUser());

            if (getPracticeInfoResponse.Status != Status.Success)
            {
                targetSystemResponse.Success = getPracticeInfoResponse.Status == Status.DataNotFound;
                targetSystemResponse.SetMessage(ERROR_PRACTICE_INFO);
                targetSystemResponse.SetLogMessage(getPracticeInfoResponse.Status);

                return targetSystemResponse;
            }

            if (getPracticeInfoResponse.Practice != null)
            {
                _endPoints.GpTargetSystem = getPracticeInfoResponse.Practice.GpTargetSystem;
                _endPoints.CommunicationTargetSystem = getPracticeInfoResponse.Practice.CommunicationTargetSystem;
            }

            if (getPracticeInfoResponse.Practice.GpTargetSystem.ToLower().Contains("emis"))
            {
                var emisWeb = _emisWebFactory();

                emisWeb.SetClinicLicense(_buddyState.GetClinicLicense());
                emisWeb.SetIpAddress(getPracticeInfoResponse.Practice.PrimaryComms.EmisSettings.IpAddress);
                emisWeb.AddPort(int.Parse(getPracticeInfoResponse.Practice.PrimaryComms.EmisSettings.ServicePort));
                emisWeb.AddOdsCode(getPracticeInfoResponse.Practice.PrimaryComms.EmisSettings.PracticeCode);
                emisWeb.SetUsername(getPracticeInfoResponse.Practice.PrimaryComms.EmisSettings.Username);
                emisWeb.SetPassword(AddString(getPracticeInfoResponse.Practice.PrimaryComms.EmisSettings.Password));
                emisWeb.AddSecurityToken(EmisWeb.CreateToken(getPracticeInfoResponse.Practice.PrimaryComms.EmisSettings.SecurityKey, getPracticeInfoResponse.Practice.PrimaryComms.EmisSettings.PracticeCode));
                emisWeb.AddUrlEndpoints(getPracticeInfoResponse.Practice.PrimaryComms.EmisSettings.PracticeServer);
                emisWeb.UseSsl();
                emisWeb.CodingDetails = CreateCoding(getPracticeInfoResponse.Coding);

                targetSystemResponse.IsHttpAndSmsActivated = getPracticeInfoResponse.Practice.IsSMSActivated && getPracticeInfoResponse.Practice.IsHTTPActivated;

                targetSystemResponse.TargetSystem = emisWeb;

                targetSystemResponse.Success = true;

                targetSystemResponse.SetMessage("");
            }
            else if (getPracticeInfoResponse.Practice.GpTargetSystem.ToLower() == "systmone")
            {
                var systmOne = _systmOneFactory();

                systmOne.SetClinicLicense(_buddyState.GetClinicLicense());
                systmOne.AddApp("TordeNia");
                systmOne.AddSupplierKey(getPracticeInfoResponse.Practice.PrimaryComms.SystmOneSettings.OrganisationKey);
                systmOne.AddConsumerKey(getPracticeInfoResponse.Practice.PrimaryComms.SystmOneSettings.ProductKey);
                systmOne.AddPracticeCode(getPracticeInfoResponse.Practice.PrimaryComms.SystmOneSettings.PracticeCode);
                systmOne.AddSiteNumber(getPracticeInfoResponse.Practice.PrimaryComms.SystmOneSettings.SiteId);
                systmOne.AddUserInPatientApp(getPracticeInfoResponse.Practice.PrimaryComms.SystmOneSettings.SmartCardId);
                systmOne.AddIpAddress(getPracticeInfoResponse.Practice.PrimaryComms.SystmOneSettings.IpAddress);
                systmOne.AddPort(getPracticeInfoResponse.Practice.PrimaryComms.SystmOneSettings.Port);
                systmOne.AddUrlEndpoints(getPracticeInfoResponse.Practice.PrimaryComms.SystmOneSettings.Endpoint);
                systmOne.CodingDetails = CreateCoding(getPracticeInfoResponse.Coding);

                SetupSystmOneAttendant(systmOne);

                targetSystemResponse.IsHttpAndSmsActivated = getPracticeInfoResponse.Practice.IsSMSActivated && getPracticeInfoResponse.Practice.IsHTTPActivated;

                targetSystemResponse.TargetSystem = systmOne;

                targetSystemResponse.Success = true;

                targetSystemResponse.SetMessage("");
            }
            else if (getPracticeInfoResponse.Practice.GpTargetSystem.ToLower() == "illusion")
            {
                var illusionClinicalSystem = _illusionClinicalSystemFactory();

                illusionClinicalSystem.SetClinicLicense(_buddyState.GetClinicLicense());
                illusionClinicalSystem.AddApp("TordeNia");
                illusionClinicalSystem.AddSupplierKey(getPracticeInfoResponse.Practice.PrimaryComms.SystmOneSettings.OrganisationKey);
                illusionClinicalSystem.AddConsumerKey(getPracticeInfoResponse.Practice.PrimaryComms.SystmOneSettings.ProductKey);
                illusionClinicalSystem.AddClinicCode(getPracticeInfoResponse.Practice.PrimaryComms.SystmOneSettings.PracticeCode);
                illusionClinicalSystem.AddSiteCode(getPracticeInfoResponse.Practice.PrimaryComms.SystmOneSettings.SiteId);
                illusionClinicalSystem.AddUserInPatientApp(getPracticeInfoResponse.Practice.PrimaryComms.SystmOneSettings.SmartCardId);
                illusionClinicalSystem.AddIpAddress(getPracticeInfoResponse.Practice.PrimaryComms.SystmOneSettings.IpAddress);
                illusionClinicalSystem.AddPort(getPracticeInfoResponse.Practice.PrimaryComms.SystmOneSettings.Port);
                illusionClinicalSystem.AddUrlEndpoints(getPracticeInfoResponse.Practice.PrimaryComms.SystmOneSettings.Endpoint);

                targetSystemResponse.IsHttpAndSmsActivated = getPracticeInfoResponse.Practice.IsSMSActivated && getPracticeInfoResponse.Practice.IsHTTPActivated;

                targetSystemResponse.TargetSystem = illusionClinicalSystem;

                targetSystemResponse.Success = true;

                targetSystemResponse.SetMessage("");
            }
            else if (getPracticeInfoResponse.Practice.GpTargetSystem.ToLower().Contains("demo"))
            {
                var demoClinicalSystem = new DemoClinicalSystem(_loggerFactory);

                demoClinicalSystem.ProcessName = DemoPracticeProcessName;
                demoClinicalSystem.CodingDetails = CreateCoding(getPracticeInfoResponse.Coding);

                targetSystemResponse.IsHttpAndSmsActivated = getPracticeInfoResponse.Practice.IsSMSActivated && getPracticeInfoResponse.Practice.IsHTTPActivated;

                targetSystemResponse.TargetSystem = demoClinicalSystem;

                targetSystemResponse.Success = true;

                targetSystemResponse.SetMessage("");
            }
            else
            {
                targetSystemResponse.Success = false;

                targetSystemResponse.SetMessage(ERROR_CATCHALL_CREDENTIALS);

                targetSystemResponse.SetLogMessage(getPracticeInfoResponse.Practice.GpTargetSystem);

                return targetSystemResponse;
            }

            return targetSystemResponse;
        }

        public async Task<SMSSettings> GetSmsSettingsAsync()
        {
            if (_smsSettings != null)
            {
                return _smsSettings;
            }

            if (!_tokenManager.CheckToken().Success)
            {
                throw new Exception(ERROR_CATCHALL_CREDENTIALS);
            }

            _smsSettings = await _myGpRepository.GetSMSSettingsAsync(_buddyState.GetUser());

            return _smsSettings;
        }

        public async Task<EmailSettings> GetEmailSettingsAsync()
        {
            if (_emailSettings != null)
            {
                return _emailSettings;
            }

            if (!_tokenManager.CheckToken().Success)
            {
                throw new Exception(ERROR_CATCHALL_CREDENTIALS);
            }

            _emailSettings = await _myGpRepository.GetEmailSettingsAsync(_buddyState.GetUser());

            return _emailSettings;
        }

        public GetCombinedPatientDataResult syncGetPatientDetails(string patientId)
        {
            if (!_tokenManager.CheckToken().Success)
            {
                throw new Exception(ERROR_CATCHALL_CREDENTIALS);
            }

            var result = _myGpRepository.GetCombinedPatientInfo(_buddyState.GetUser(), patientId);

            if (result.Status != Status.Success)
            {
                if (result.Status == Status.DataNotFound)
                {
                    result.SetMessage("Patient not found.");
                }
                else if (result.Status == Status.ErrorBadGateway)
                {
                    result.SetMessage("Patient not found on 2GM.");
                }
                else if (result.Status == Status.ErrorTargetSystemUnavailable)
                {
                    result.SetMessage("Sorry, your clinical system appears to be offline at the moment.");
                }
                else if (result.Status == Status.ErrorTargetTimeout)
                {
                    result.SetMessage("Sorry, your clinical system appears to be offline at the moment.");
                }
                else
                {
                    result.SetMessage(ERROR_CATCHALL_CREDENTIALS);
                }
            }

            return result;
        }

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

            var response = _myGpRepository.AddPatient(_buddyState.GetUser().Email, patientUpdate);

            if (response.HttpStatus != null)
            {
                if (response.HttpStatus.Value == System.Net.HttpStatusCode.BadRequest)
                {
                    response.Status = Status.ErrorBadRequest;
                }
            }

            if (response.Status != Status.Success)
            {
                _logger.Error($"Status:{response.Status} - Message:{response.Message} - Error:{response.Error}", "ApplicationManager.AddPatient");
            }

            return response;
        }

        public GetPatientV2Result GetPatientInfoV2Synch(string patientId)
        {
            GetPatientV2Result response = new GetPatientV2Result();

            if (!_tokenManager.CheckToken().Success)
            {
                throw new Exception(ERROR_CATCHALL_CREDENTIALS);
            }

            response = _myGpRepository.GetPatientInfoV2Synch(_buddyState.GetUser().Email, patientId);

            if (response.Status == Status.Success)
            {
                response.SetPatient(response.Patient);
                return response;
            }
            else if (response.Status == Status.DataNotFound)
            {
                response.SetMessage("Patient not found.");
            }
            else if (response.Status == Status.ErrorBadGateway)
            {
                response.SetMessage("Patient not found on 2GM.");
            }
            else if (response.Status == Status.ErrorTargetSystemUnavailable)
            {
                response.SetMessage("Sorry, your clinical system appears to be offline at the moment.");
            }
            else if (response.Status == Status.ErrorTargetTimeout)
            {
                response.SetMessage("Sorry, your clinical system appears to be offline at the moment.");
            }
            else
            {
                response.SetMessage(ERROR_CATCHALL_CREDENTIALS);
            }

            return response;
        }

        public VersionCheckResponse VersionCheck2(string parm, string version)
        {
            return _myGpRepository.VersionCheck2(parm, version);
        }

        /// <summary>The read codes the practice files messages with.</summary>
        private static TargetSystems.Coding CreateCoding(Coding coding)
        {
            return coding == null ? null : new TargetSystems.Coding(coding.sms?.ReadCodeIncoming, coding.sms?.ReadCodeOutgoing, coding.sms?.TermIncoming,
                coding.sms?.TermOutgoing, coding.email?.ReadCodeOutgoing, coding.email?.TermOutgoing, coding.clinicianEmail?.ReadCodeOutgoing,
                coding.clinicianEmail?.TermOutgoing, coding.ReadCodeVersion);
        }

        private static SecureString AddString(string inbound)
        {
            SecureString s = new SecureString();

            string buffer = inbound;
            for (int lp = 0; lp < buffer.Length; lp++)
            {
                char c = buffer[lp];
                s.AppendChar(c);
            }

            return s;
        }

        private void SetupSystmOneAttendant(SystmOne systmOne)
        {
            var systmOneAttendant = _systmOneAttendantFactory();

            systmOneAttendant.SetTargetSystem(systmOne);
            systmOneAttendant.SetClient(_endPoints.GetSiteNumber());

            PatientUpdate currentPatient = null;

            systmOne.PatientChanged += async (o, p) =>
                                       {
                                           if (p?.ToJson() == currentPatient?.ToJson())
                                           {
                                               return;
                                           }

                                           await CompleteFilingOperaionsAsync(systmOneAttendant);

                                           currentPatient = p;
                                       };

            Task.Run(async () =>
                     {
                         await CompleteFilingOperaionsAsync(systmOneAttendant);
                     });
        }

        private async Task CompleteFilingOperaionsAsync(ISystmOneAttendant systmOneAttendant)
        {
            var importantTaskRegistry = _importantTaskRegistryFactory();

            try
            {
                var updateTask = systmOneAttendant.UpdatePatient();

                importantTaskRegistry.RegisterAsync(updateTask);

                await updateTask;
            }
            catch (Exception e)
            {
                _logger.Exception(e, "Completing Filing Operations Exception", "ApplicationManager.CompleteFilingOperaionsAsync");
            }
        }
    }
}
