/*
 * The composition root. BuildContainer registers the program's services, view models, message
 * handlers and initialisation tasks and builds the Autofac container that App uses for the whole
 * session. Services that carry the IService marker are registered by scanning, once per
 * application; everything else is listed below, one group per kind, so a new class joins by adding
 * one line to its group. Building the container starts every IStartable (the global message
 * handlers among them) unless the caller asks otherwise.
 */
using System;
using System.ServiceModel;
using Autofac;
using Autofac.Builder;
using IxleLia.Audio;
using IxleLia.Audio.ITunes;
using IxleLia.Audio.Tagging;
using IxleLia.CuePointDev;
using IxleLia.Data.Database;
using IxleLia.Features.TagEditing;
using IxleLia.Framework;
using IxleLia.Framework.UI;
using IxleLia.Framework.UI.UndoRedo;
using IxleLia.Infrastructure;
using IxleLia.InitialisationTasks;
using IxleLia.MIDI;
using IxleLia.Online;
using IxleLia.Properties;
using IxleLia.Services;
using IxleLia.Services.ProgressReporting;
using IxleLia.UI.GlobalEventHandlers;
using IxleLia.UI.ViewModels;
using IxleLia.UI.ViewModels.MusicLibraries;
using IxleLia.UI.ViewModels.Personalize;
using IxleLia.UI.ViewModels.UpgradeNotifications;
using LANRAVAN.Logging;
using LANRAVAN.Logging.Feedback;
using NHibernate;

namespace IxleLia
{
    internal class LanraVanContainerBuilder
    {
        public IContainer BuildContainer(ContainerBuildOptions options = ContainerBuildOptions.None)
        {
            var builder = new ContainerBuilder();

            RegisterFramework(builder);
            RegisterData(builder);
            RegisterSettings(builder);
            RegisterServices(builder);
            RegisterOnlineClients(builder);
            RegisterStartables(builder);
            RegisterViewModels(builder);
            RegisterInitialisationTasks(builder);

            return builder.Build(options);
        }

        private static void RegisterFramework(ContainerBuilder builder)
        {
            // One messenger for the application; each lifetime scope (a tab resolved as Owned<T>)
            // gets its own ScopedMessenger, registered only as itself so that Messenger stays the
            // global one.
            builder.RegisterType<Messenger>().AsSelf().SingleInstance();
            builder.RegisterType<ScopedMessenger>().AsSelf().InstancePerLifetimeScope();
            builder.RegisterType<UndoManager>().As<IUndoRedoManager>().As<IUndoQueue>().InstancePerLifetimeScope();
        }

        private static void RegisterData(ContainerBuilder builder)
        {
            // The session factory and the change listener come from one database manager.
            builder.Register(c => new DatabaseManager(ApplicationHelpers.GetApplicationVersion().ToString())).AsSelf().SingleInstance();
            builder.Register(c =>
                {
                    var databaseManager = c.Resolve<DatabaseManager>();
                    return new Lazy<ISessionFactory>(databaseManager.GetSessionFactory);
                })
                .SingleInstance();
            builder.Register(c => c.Resolve<DatabaseManager>().DatabaseChangedListener).AsSelf().SingleInstance();
        }

        private static void RegisterSettings(ContainerBuilder builder)
        {
            builder.RegisterType<SettingsProvider>().As<ISettingsProvider>().SingleInstance();
            builder.RegisterType<StartupMigrationService>().As<IStartupMigrationService>();
            builder.RegisterModule<LoggingModule<UserSettings, AppSettings, IxleLiaApplicationInfo>>();
            // One feedback service for the session, made at start so that reports kept from an
            // earlier run are sent then.
            builder.RegisterType<FeedbackService>().AsSelf().As<IFeedbackService>().SingleInstance().AutoActivate();
        }

        private static void RegisterServices(ContainerBuilder builder)
        {
            builder.RegisterTypes(LoadableTypes(typeof(LanraVanContainerBuilder).Assembly))
                .AssignableTo<IService>()
                .AsImplementedInterfaces()
                .AsSelf()
                // ThirdPartyLibraryWatcher takes every synchronizer by its base class.
                .As(t => typeof(ThirdPartyLibrarySynchronizer).IsAssignableFrom(t) ? new[] { typeof(ThirdPartyLibrarySynchronizer) } : Type.EmptyTypes)
                .SingleInstance();

            // The theme service exists before the container (App creates it).
            builder.Register(c => App.ThemeService).As<IApplicationThemeService>().ExternallyOwned();

            builder.Register(c => new AudioPeakCache(Data.ApplicationPaths.GetAudioAnalysisCachePath())).As<IAudioPeakCache>().SingleInstance();
            builder.RegisterType<CachingAudioPeakReader>().As<IAudioPeakReader>().SingleInstance();
            builder.RegisterType<AudioPlayerEngine>().AsSelf();
            // The analyser owns its threads and filter graphs; the queue drives it.
            builder.RegisterType<AudioAnalyser>().AsSelf().SingleInstance();
            builder.RegisterType<AnalysisQueueService>().As<IAnalysisQueueService>().SingleInstance();
            builder.RegisterType<IndependentDispatcherManager>().AsSelf().SingleInstance();
            builder.RegisterType<ProprietaryStringFrame>().AsSelf().SingleInstance();
            builder.RegisterType<ProprietaryBytesFrame>().AsSelf().SingleInstance();
            builder.RegisterType<TagManipulatorFactory>().AsSelf().SingleInstance();
            builder.RegisterType<TagEditor>().AsSelf();
            builder.RegisterType<ITunesLibraryService>().AsSelf().SingleInstance();
            builder.RegisterType<TraktorSynchronizeProgressReporter>().AsSelf();
            builder.RegisterType<ITunesSynchronizeProgressReporter>().AsSelf();
            builder.RegisterType<SeratoSynchronizeProgressReporter>().AsSelf();
            builder.RegisterType<UpgradeNotificationService>().AsSelf().SingleInstance();
            // The rows of one page's results list, shared by the page's parts.
            builder.RegisterType<QueuedFilesService>().AsSelf().InstancePerLifetimeScope();
        }

        /// <summary>
        /// A runtime without WPF's UI assemblies (Mono) cannot load the window and control types,
        /// nor the types with fields of them (DialogService among the services), so they are left
        /// out there; on Windows every service loads.
        /// </summary>
        private static Type[] LoadableTypes(System.Reflection.Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                types = e.Types;
            }

            return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(types, IsLoadableService));
        }

        private static bool IsLoadableService(Type type)
        {
            try
            {
                return type != null && typeof(IService).IsAssignableFrom(type);
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        private static void RegisterOnlineClients(ContainerBuilder builder)
        {
            // Server addresses come from the settings.
            builder.Register(c => new NewsfeedClient(Settings.Default.NewsServerUrl)).AsSelf();
            // Made per check, for the address the licensing service gives (Func<EndpointAddress, ILicenseServiceClient>).
            builder.RegisterType<LicenseServiceClient>().As<ILicenseServiceClient>();
            builder.Register(c => new AnalysisServiceClient(new EndpointAddress(Settings.Default.AnalysisServiceUrl))).As<IAnalysisServiceClient>();
        }

        private static void RegisterStartables(ContainerBuilder builder)
        {
            RegisterStartable<CollectionChangedMessagePublisher>(builder);
            RegisterStartable<SystemEventsListener>(builder);
            RegisterStartable<ThirdPartyLibraryWatcher>(builder);
            RegisterStartable<AnalysisQueueErrorHandler>(builder);
            RegisterStartable<MidiControllerManager>(builder);

            // Global message handlers subscribe to their messages when started.
            RegisterStartable<AnalyticsService>(builder);
            RegisterStartable<MissingFilesDetectedMessageHandler>(builder);
            RegisterStartable<ReanalyseSongsRequestHandler>(builder);
            RegisterStartable<RemoveMetadataAdditionsFromFilesRequestHandler>(builder);
            RegisterStartable<ShowEditSongDetailsRequestHandler>(builder);
            RegisterStartable<ScanForMovedOrDeletedFilesCommandHandler>(builder);
            RegisterStartable<UpgradeAvailabilityChangedHandler>(builder);
        }

        private static void RegisterStartable<T>(ContainerBuilder builder) where T : IStartable
        {
            builder.RegisterType<T>().As<IStartable>().AsSelf().SingleInstance();
        }

        private static void RegisterViewModels(ContainerBuilder builder)
        {
            builder.RegisterType<MainWindowViewModel>().AsSelf();
            builder.RegisterType<ActivationViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<NetworkErrorNotificationPanelViewModel>().AsSelf();
            builder.RegisterType<EditTagsTabViewModel>().AsSelf();
            builder.RegisterType<EditTagsViewModelParts>().AsSelf();
            builder.RegisterType<EditTagsViewModel>().AsSelf().InstancePerLifetimeScope();
            builder.RegisterType<MusicLibraryListViewModel>().AsSelf();
            builder.RegisterType<IxleLiaLibraryViewModel>().AsSelf();
            builder.RegisterType<AnalyzeTabViewModel>().AsSelf();
            builder.RegisterType<AnalyzeViewModelParts>().AsSelf();
            builder.RegisterType<AddFilesAndFoldersViewModel>().AsSelf();
            builder.RegisterType<SearchBoxViewModel>().AsSelf();
            builder.RegisterType<CamelotWheelSearchViewModel>().AsSelf();
            builder.RegisterType<SearchResultsAnalyzeViewModel>().AsSelf();
            builder.RegisterType<MissingFilesResolutionDialogViewModel>().AsSelf();
            builder.RegisterType<MissingFilesNotificationPanel>().AsSelf();
            builder.RegisterType<AnalysisErrorPanelViewModel>().AsSelf();
            builder.RegisterType<TutorialViewModel>().AsSelf();
            builder.RegisterType<NewsFeedViewModel>().AsSelf();
            builder.RegisterType<SoftwareViewModel>().AsSelf();
            builder.RegisterType<PersonalizeViewModel>().AsSelf();
            builder.RegisterType<DJSoftwareSectionViewModel>().AsSelf();
            builder.RegisterType<PendingUpdatesWarningDialogViewModel>().AsSelf();
            builder.RegisterType<EditSongDetailsDialogViewModel>().AsSelf();
            builder.RegisterType<PianoKeyViewModel>().AsSelf();
            builder.RegisterType<TagEditorTextSeachViewModel>().AsSelf();
            builder.RegisterType<CuePointDevViewModel>().AsSelf();
            builder.RegisterType<SongAudioViewModel>().AsSelf();
            builder.RegisterType<UpgradeNotificationBottomPanelViewModel>().AsSelf();
            builder.RegisterType<UpgradeNotificationBottomPanel2ViewModel>().AsSelf();
            builder.RegisterType<UpgradeNotificationSidePanelViewModel>().AsSelf();
            builder.RegisterType<UpgradeNotificationOverlayPanelViewModel>().AsSelf();
            builder.RegisterType<UpgradeNotificationOverlayPanel2ViewModel>().AsSelf();
        }

        private static void RegisterInitialisationTasks(ContainerBuilder builder)
        {
            // App runs them in ascending "Order" and stops at the first that returns false.
            RegisterInitialisationTask<PreviousVersionMigrationTask>(builder, 10);
            RegisterInitialisationTask<DatabaseInitialisationTask>(builder, 20);
            RegisterInitialisationTask<EnableOnDemandArtworkTask>(builder, 30);
            RegisterInitialisationTask<LicenseCheckTask>(builder, 40);
        }

        private static void RegisterInitialisationTask<T>(ContainerBuilder builder, int order) where T : IInitialisationTask
        {
            builder.RegisterType<T>().As<IInitialisationTask>().WithMetadata("Order", order);
        }
    }
}
