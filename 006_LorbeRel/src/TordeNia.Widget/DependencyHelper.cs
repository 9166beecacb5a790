/*
 * Wires the application's services, view models and clinical-system integrations into a Unity
 * container at startup. ConfigureContainer is the single entry point. It runs the private steps in
 * a fixed order: common types, shared singletons, the shared state object, the EMIS, SystmOne and
 * Illusion integrations, then the widget manager and background services. Most registrations are
 * either transient, giving a new object per resolve, or container-wide singletons. A few Func
 * delegates capture the container and build view models or API managers from runtime arguments
 * plus resolved services.
 */
namespace TordeNia.Widget
{
    #region System

    using System;
    using System.Security;

    #endregion

    #region Third Party

    using Unity;
    using Unity.Lifetime;

    #endregion

    #region Buddy

    using BuddyCommon;
    using BuddyCommon.Threading;
    using Common;
    using Common.Composition;
    using Common.Data;
    using Common.Logging;
    using Common.UserConfirmation;
    using Diagnostics;
    using DataAccess;
    using TordeNia.DataAccess.Contacts;
    using TordeNia.DataAccess.File;
    using DataAccess.FileSystem;
    using DataAccess.Http;
    using DataAccess.InTray;
    using TordeNia.DataAccess.InTray;
    using TordeNia.DataAccess.InTray.FailedMessages;
    using DataAccess.InTray.Triage;
    using TordeNia.DataAccess.InTray.Triage;
    using TordeNia.DataAccess.MessageTemplates;
    using DataAccess.Messaging;
    using TordeNia.DataAccess.Patient;
    using TordeNia.DataAccess.NHS;
    using TordeNia.DataAccess.ReferenceData;
    using TordeNia.DataAccess.Selfbook;
    using DataAccess.Video;
    using Email;
    using InTray;
    using InTray.Triage;
    using InTray.FailedMessages;
    using Launcher;
    using Logon;
    using Maintenance;
    using ApplicationUpdates;
    using ClinicalSystems;
    using Manager;
    using MessagingWindow;
    using MessageTemplates;
    using PatientSelection;
    using ClinicalSystemBackgroundSave;
    using TargetSystems.SystmOne;
    using TargetSystems.SystmOne.Session;
    using Toolbar;
    using TargetSystems.Emis;
    using ViewModels.ImageViewer;
    using ViewModels.InTray;
    using Views.ImageViewer;
    using Video;
    using TordeNia.DataAccess.GreetingsAndSignatures;
    using MyGPService.Repository;

    #endregion

    public static class DependencyHelper
    {
        /// <summary>
        /// The order matters. ConfigureState resolves BuddyState straight away, so anything its
        /// constructor needs must already be registered by the two earlier steps. For the unnamed
        /// IConversationViewModel mapping, the last registration wins. Call this once per
        /// container, before resolving anything from it.
        /// </summary>
        public static void ConfigureContainer(IUnityContainer container)
        {
            ConfigureCommon(container);

            RegisterSingletons(container);

            // Unlike the other steps, this one builds an object during configuration rather than
            // only recording mappings.
            ConfigureState(container);

            ConfigureEmis(container);

            ConfigureTpp(container);

            // Re-registers the unnamed IConversationViewModel after ConfigureEmis has done so.
            // Both map to ConversationViewModel, so the default is unchanged.
            ConfigureIllusionPractice(container);

            ConfigureWidgetManager(container);
        }

        private static void ConfigureCommon(IUnityContainer container)
        {
            // A singleton, so every consumer resolving IEventAggregator receives the same
            // instance.
            container.RegisterSingleton<IEventAggregator, EventAggregator>();

            container.RegisterSingleton<IClinicalSystemBackgroundWriter, ClinicalSystemBackgroundWriter>();
            
            // Transient: each consumer that resolves ITimer gets its own ThreadingTimer.
            container.RegisterType<ITimer, ThreadingTimer>();

            container.RegisterType<IUserConfirmationProvider, UserConfirmationProvider>();

            container.RegisterType<Buddy>();

            // Resolving Func<BuddyToolSetManager, IBuddyToolbarViewModel> returns this lambda.
            // Each call builds a new toolbar view model around the caller's manager and resolves
            // the other eight dependencies at call time, not now. IBuddyState and
            // ILoggedInTokenProvider are only registered later in ConfigureState, so the delegate
            // must not be invoked before ConfigureContainer returns.
            container.RegisterInstance<Func<BuddyToolSetManager, IBuddyToolbarViewModel>>((m) =>
                new BuddyToolbarViewModel(m,
                container.Resolve<IInboxObserver>(),
                container.Resolve<ITriageInboxObserver>(),
                container.Resolve<IDispatchProvider>(),
                container.Resolve<ISettingsManager>(),
                container.Resolve<IEventAggregator>(),
                container.Resolve<ITordeNiaConnectRepository>(),
                container.Resolve<ILoggedInTokenProvider>(),
                container.Resolve<IBuddyState>()));

            container.RegisterType<SplashScreen>();

            container.RegisterType<ILogInViewModel, LogInViewModel>();

            container.RegisterType<IAboutViewModel, AboutViewModel>();

            container.RegisterType<ILogInWindowViewModel, LogInWindowViewModel>();
            // Resolving IPatientDetailsSource gives a new PatientDetailsSource each time. The two
            // delegates below instead take a source argument, so their view models use whichever
            // instance the caller passes.
            container.RegisterType<IPatientDetailsSource, PatientDetailsSource>();

            // Builds a new PatientDetailsViewModel per call. The source comes from the caller; the
            // singleton state, dispatcher, time provider and repository are resolved on each call
            // and so are shared.
            container.RegisterInstance<Func<IPatientDetailsSource, IPatientDetailsViewModel>>((s) =>
                new PatientDetailsViewModel(container.Resolve<IBuddyState>(),
                s,
                container.Resolve<IDispatchProvider>(),
                container.Resolve<ITimeProvider>(),
                container.Resolve<ITordeNiaConnectRepository>()));

            // ISettingsProvider resolves to the shared SettingsManager, and ISettingsService to
            // ApplicationManager.Instance, both set up in RegisterSingletons.
            container.RegisterInstance<Func<IPatientDetailsSource, IMessageInputViewModel>>((s) =>
                new MessageInputViewModel(s,
                container.Resolve<IBuddyState>(),
                container.Resolve<ISettingsProvider>(),
                container.Resolve<ISettingsService>(),
                container.Resolve<ITimeProvider>(),
                container.Resolve<IEndPoints>()));

            container.RegisterType<ITemplateSelectionViewModel, TemplateSelectionViewModel>();

            container.RegisterType<IRecipientAddressSelectionViewModel, RecipientAddressSelectionViewModel>();

            container.RegisterType<INHSAdviceAttachmentWindowModel, NHSAdviceAttachmentWindowModel>();

            container.RegisterType<IClinicalSystemAttachmentWindowModel, ClinicalSystemAttachmentWindowModel>();

            container.RegisterType<IAttachPatientCareSummaryWindowModel, AttachPatientCareSummaryWindowModel>();

            container.RegisterType<IImproveWithAIWindowModel, ImproveWithAIWindowModel>();

            container.RegisterType<IAttachmentSelector, AttachmentSelector>();

            container.RegisterType<ISendMessageViewModel, SendMessageViewModel>();

            container.RegisterType<ISendInviteViewModel, SendInviteViewModel>();

            container.RegisterType<INoPatientViewModel, NoPatientViewModel>();

            container.RegisterType<IPatientChangedViewModel, PatientChangedViewModel>();

            container.RegisterType<IPatientSelectionViewModel, PatientSelectionViewModel>();

            container.RegisterType<IConnectSmsConsentViewModel, ConnectSmsConsentViewModel>();

            container.RegisterType<ISelfBookSlotTypeWindowModel, SelfBookSlotStypeWindowModel>();

            container.RegisterType<ClinicalSystemAttachmentWindow>();

            container.RegisterType<NHSAdviceAttachmentWindow>();

            container.RegisterType<IScheduleDateTimeSelectorViewModel, ScheduledDateTimeSelectorViewModel>();

            container.RegisterType<ISendEmailViewModel, SendEmailViewModel>();

            container.RegisterType<IPatientNotInConnectViewModel, PatientNotInConnectViewModel>();

            container.RegisterType<IDiagnosticsViewModel, DiagnosticsViewModel>();

            container.RegisterType<ISettingsViewModel, SettingsViewModel>();

            container.RegisterType<INeedHelpViewModel, NeedHelpViewModel>();

            container.RegisterType<IInTrayRepository, InTrayRepository>();

            container.RegisterType<IInTrayTriageRepository, InTrayTriageRepository>();

            container.RegisterType<IInTrayOrchestrator, InTrayOrchestrator>();

            container.RegisterType<IInboxViewModel, InboxViewModel>();

            container.RegisterType<IImageViewerViewModel, ImageViewerViewModel>();

            container.RegisterType<IImageViewerFactory, ImageViewerFactory>();

            container.RegisterType<IMessageViewModelToSourceMapperFactory, MessageViewModelToSourceMapperFactory>();

            container.RegisterType<IPatientReplyViewModel, PatientReplyViewModel>();

            container.RegisterType<IAddNoteViewModel, AddNoteViewModel>();

            // Two distinct interfaces share the name IAssignViewModel. Qualifying each with its
            // namespace keeps them as separate registrations for the inbox and triage variants.
            container.RegisterType<InTray.IAssignViewModel, InTray.AssignViewModel>();

            container.RegisterType<InTray.Triage.IAssignViewModel, InTray.Triage.AssignViewModel>();

            // These four are singletons. The toolbar delegate above and any other consumer
            // therefore receive the same observers and repositories.
            container.RegisterSingleton<IReferenceDataService, ReferenceDataService>();

            container.RegisterSingleton<ITordeNiaConnectRepository, TordeNiaConnectRepository>();

            container.RegisterSingleton<IInboxObserver, InboxObserver>();

            container.RegisterSingleton<ITriageInboxObserver, TriageInboxObserver>();

            container.RegisterType<IMessageTemplatesViewModel, MessageTemplatesViewModel>();

            container.RegisterType<ITemplateDetailsViewModel, TemplateDetailsViewModel>();

            container.RegisterType<ITemplateImportViewModel, TemplateImportViewModel>();

            container.RegisterType<IAdditionalCodeViewModel, AdditionalCodeViewModel>();

            // A concrete singleton, so the transient additional-code view models registered around
            // it all share one AdditionalCodeSelectionCache.
            container.RegisterSingleton<AdditionalCodeSelectionCache>();

            container.RegisterType<IAdditionalCodeSelectionViewModel, AdditionalCodeSelectionViewModel>();

            container.RegisterType<IAdditionalCodeSelectedViewModel, AdditionalCodeSelectedViewModel>();

            container.RegisterType<ITemplateListViewModel, TemplateListViewModel>();

            container.RegisterType<ISelectInviteViewModel, SelectInviteViewModel>();

            container.RegisterType<IJoinCallViewModel, JoinCallViewModel>();

            container.RegisterType<IStartInstantVideoRoomViewModel, StartInstantVideoRoomViewModel>();

            container.RegisterType<IInitiateVideoConversationViewModel, InitiateVideoConversationViewModel>();

            container.RegisterType<IGeneralSettingsViewModel, GeneralSettingsViewModel>();

            container.RegisterType<IMessagingSettingsViewModel, MessagingSettingsViewModel>();

            container.RegisterType<IToolbarPreferencesViewModel, ToolbarPreferencesViewModel>();
        }

        /// <summary>
        /// Every registration here keeps one instance per container, created on first resolve,
        /// unless it is handed an existing object.
        /// </summary>
        private static void RegisterSingletons(IUnityContainer container)
        {
            container.RegisterSingleton<IDispatchProvider, DispatchProvider>();

            container.RegisterSingleton<SettingsManager>();

            // The factory's result is cached by the lifetime manager. Both ISettingsProvider and
            // ISettingsManager resolve to the single SettingsManager, so they are the same object.
            container.RegisterFactory<ISettingsProvider>((_) => container.Resolve<SettingsManager>(), new ContainerControlledLifetimeManager());

            container.RegisterFactory<ISettingsManager>((_) => container.Resolve<SettingsManager>(), new ContainerControlledLifetimeManager());

            // ScaleProvider is a class, so Unity can build it on the first resolve. The
            // container-controlled lifetime then returns that same instance for later
            // IScaleProvider requests.
            container.RegisterFactory<IScaleProvider>((_) => container.Resolve<ScaleProvider>(), new ContainerControlledLifetimeManager());

            container.RegisterSingleton<IEndPoints, EndPoints>();

            // global:: starts the lookup at the root namespace, so
            // TordeNia.DataAccess.Authentication is not resolved relative to TordeNia.Widget.
            container.RegisterSingleton<global::TordeNia.DataAccess.Authentication.IAuthenticationService, global::TordeNia.DataAccess.Authentication.AuthenticationService>();

            container.RegisterSingleton<IPatientRepository, PatientRepository>();

            container.RegisterSingleton<ITemplateRepository, TemplateRepository>();
            container.RegisterSingleton<IContactRepository, ContactRepository>();

            container.RegisterSingleton<INHSConditionsRepository, NHSConditionsRepository>();

            container.RegisterSingleton<ISelfbookSlotTypeRepository, SelfbookSlotTypeRepository>();

            container.RegisterSingleton<IMessagingRepository, MessagingRepository>();

            container.RegisterSingleton<IVideoRepository, VideoRepository>();

            container.RegisterSingleton<IVideoCallProvider, VideoCallProvider>();

            container.RegisterSingleton<IFileSystemRepository, FileSystemRepository>();

            container.RegisterSingleton<IBuddyHttpClientFactory, BuddyHttpClientFactory>();

            container.RegisterSingleton<ITimeProvider, TimeProvider>();

            container.RegisterSingleton<IReportingService, ReportingService>();

            // Each closed generic interface is a separate service, so these three registrations
            // coexist. A consumer gets the factory matching the type arguments it asks for: for
            // example, TriageViewModel with TriageStatusFilter yields TriageViewModelFactory.
            container.RegisterSingleton<IConversationViewModelFactory<IConversationViewModel,
                IConversationSummary, ConversationStatusFilter>,
                ConversationViewModelFactory>();

            container.RegisterSingleton<IConversationViewModelFactory<TriageViewModel,
                IConversationSummary, TriageStatusFilter>,
                TriageViewModelFactory>();

            container.RegisterSingleton<IConversationViewModelFactory<FailedMessageViewModel,
                IConversationSummary, FailedMessageStatusFilter>,
                FailedMessagesViewModelFactory>();
            container.RegisterSingleton<IAttachmentRepository, DataAccess.Messaging.AttachmentRepository>();

            container.RegisterSingleton<IFileRepository, FileRepository>();

            // The container does not construct these. ISettingsService and IPatientService both
            // return the static ApplicationManager.Instance, so the two interfaces share one
            // object.
            container.RegisterFactory<ISettingsService>((_) => ApplicationManager.Instance, new ContainerControlledLifetimeManager());

            container.RegisterFactory<IPatientService>((_) => ApplicationManager.Instance, new ContainerControlledLifetimeManager());

            container.RegisterSingleton<IBuddyLoggerFactory, BuddyNLoggerFactory>();

            container.RegisterSingleton<IDirectoryLocationProvider, DirectoryLocationProvider>();

            container.RegisterSingleton<IImportantTaskRegistry, ImportantTaskRegistry>();

            container.RegisterSingleton<ITokenManager, TokenManager>();

            container.RegisterSingleton<IUserAccountRepository, UserAccountRepository>();

            container.RegisterSingleton<IUserAccountManager, UserAccountManager>();

            container.RegisterSingleton<IGreetingsAndSignaturesRepository, GreetingsAndSignaturesRepository>();
        }

        /// <summary>
        /// Resolve forces BuddyState to be constructed here. The same object is then registered as
        /// ILoggedInTokenProvider, so both interfaces yield one instance. The RegisterInstance call
        /// compiles only because IBuddyState converts implicitly to ILoggedInTokenProvider.
        /// </summary>
        private static void ConfigureState(IUnityContainer container)
        {
            container.RegisterSingleton<IBuddyState, BuddyState>();

            var state = container.Resolve<IBuddyState>();

            container.RegisterInstance<ILoggedInTokenProvider>(state);
        }

        private static void ConfigureEmis(IUnityContainer container)
        {
            // EmisWeb is transient both as the default IClinicalSystemAdapter and as a concrete
            // type, so every resolve gets a new adapter.
            container.RegisterType<IClinicalSystemAdapter, EmisWeb>();

            container.RegisterSingleton<IClinicalSystemResultMapper, EmisResultMapper>();

            container.RegisterType<EmisWeb>();

            container.RegisterType<IConversationViewModel, ConversationViewModel>();

            // Callers supply the API key as a SecureString together with an address. Each call
            // creates a new EmisAPIManager that shares the singleton result mapper, logger factory
            // and file-system repository.
            container.RegisterInstance<Func<SecureString, string, EmisAPIManager>>((apiKey, address) =>
            {
                return new EmisAPIManager(apiKey, address,
                container.Resolve<IClinicalSystemResultMapper>(),
                container.Resolve<IBuddyLoggerFactory>(),
                container.Resolve<IFileSystemRepository>());
            });
        }

        private static void ConfigureTpp(IUnityContainer container)
        {
            // The client, attendant and session repository are singletons. The transient SystmOne
            // instances registered below therefore all share them.
            container.RegisterSingleton<ISystmOneClient, SystmOneClient>();

            container.RegisterSingleton<ISystmOneAttendant, SystmOneAttendant>();

            container.RegisterSingleton<ISystmOneSessionRepository, SystmOneSessionRepository>();

            container.RegisterType<SystmOne>();

            // A named registration. ToString on the enum yields the member name "SystmOne", so
            // resolving IConversationViewModel with that name returns
            // SystmOneInTrayConversationViewModel. Resolving without a name still returns
            // ConversationViewModel.
            container.RegisterType<IConversationViewModel, SystmOneInTrayConversationViewModel>(ClinicalSystemType.SystmOne.ToString());
        }

        private static void ConfigureIllusionPractice(IUnityContainer container)
        {
            // Registered as a transient concrete type; global:: anchors the namespace lookup at
            // the root.
            container.RegisterType<global::TordeNia.ClinicalSystems.Illusion.IllusionClinicalSystem>();

            container.RegisterType<IConversationViewModel, ConversationViewModel>();
        }

        /// <summary>
        /// The widget manager, tray, update and monitoring services are singletons, while
        /// AppBackgroundWorker is transient and built anew on each resolve.
        /// </summary>
        private static void ConfigureWidgetManager(IUnityContainer container)
        {
            container.RegisterSingleton<IWidgetManager, WidgetManager>();

            container.RegisterType<AppBackgroundWorker>();

            container.RegisterType<SplashScreen>();

            container.RegisterSingleton<IResourceProvider, ResourceProvider>();

            container.RegisterSingleton<ISystemTrayManager, SystemTrayManager>();

            container.RegisterSingleton<IApplicationRepository, ApplicationRepository>();

            container.RegisterSingleton<IApplicationVersionProvider, ApplicationVersionProvider>();

            container.RegisterSingleton<IApplicationUpdater, ApplicationUpdater>();

            container.RegisterSingleton<IClinicalSystemMonitor, ClinicalSystemMonitor>();

            container.RegisterSingleton<IExternalCommandMonitor, ExternalCommandMonitor>();
        }
    }
}
