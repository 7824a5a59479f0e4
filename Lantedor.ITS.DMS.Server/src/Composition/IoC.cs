/*
 * Holds the single LightInject ServiceContainer for the server plugin and fills it with the
 * application's services. The host is expected to call InitializeWithEngineAndPluginGuid first.
 * That call registers the engine, plugin info and plugin state helper as instances, then registers
 * the application services. The Container property also triggers that application registration
 * lazily if it has not run yet. GetInstance resolves through Container, so the first resolve can
 * trigger initialization.
 */
using System;
using DMSComms.MULTI;
using Lantedor.ITS.Common.ITSCommon.Persistence.Contracts;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.ITS.DMS.Common.CustomEvents;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.ITS.DMS.Common.Managers;
using Lantedor.ITS.DMS.Common.Multi;
using Lantedor.ITS.DMS.Persistence;
using Lantedor.ITS.DMS.Persistence.Contracts;
using Lantedor.ITS.DMS.Server.Contracts;
using Lantedor.ITS.DMS.Server.Helpers;
using Lantedor.ITS.DMS.Server.Managers;
using Lantedor.Sdk;
using Lantedor.Sdk.Plugin;
using Lantedor.ITS.Common.ITSCommon.Persistence;
using LightInject;
using Lantedor.ITS.DMS.Server.ExternalControl;

namespace Lantedor.ITS.DMS.Server.Composition
{
    public static class IoC
    {
        /// <summary>
        /// One static container shared by the whole process; every registration and resolve goes
        /// through it.
        /// </summary>
        private static ServiceContainer _container = new ServiceContainer();
        private static bool _isInitialized;

        public static ServiceContainer Container
        {
            get
            {
                // This is a lazy path: accessing the container before
                // InitializeWithEngineAndPluginGuid still registers the application services, but
                // without the engine, plugin info or state helper.
                if(!_isInitialized)
                {
                    Initialize();
                }

                return _container;
            }
        }

        public static T GetInstance<T>()
        {
            return Container.GetInstance<T>();
        }

        /// <summary>
        /// Instances are registered before Initialize so that the services registered there can
        /// receive the engine, plugin info and state helper. Initialize does not check
        /// _isInitialized, so this call always re-runs InitAppDependencies.
        /// </summary>
        public static void InitializeWithEngineAndPluginGuid(IEngine engine, PluginInfo pluginInfo, DMSPlugin dmsPlugin, Action<PluginStateEntry> modifyPluginState )
        {
            _container.RegisterInstance(engine);
            _container.RegisterInstance(pluginInfo);
            _container.RegisterInstance<IPluginStateHelper>(new PluginStateHelper(modifyPluginState, engine, pluginInfo));

            Initialize();
        }

        private static void InitAppDependencies()
        {
            Lantedor.ITS.Common.ITSCommon.Logging.LantedorLoggerManager.Initialize();

            // Scans the assembly containing DMSInfo, gives each discovered service one instance
            // per container, and registers only the types that pass the CustomTag.FilterCustomTags
            // predicate.
            _container.RegisterAssembly(typeof (DMSInfo).Assembly, () => new PerContainerLifetime(), CustomTag.FilterCustomTags);
            
            // These explicit registrations come after the assembly scan. RegisterSingleton yields
            // one shared instance per container for each interface.
            _container.RegisterSingleton<IParkingZoneManager, ParkingZoneManager>();
            _container.RegisterSingleton<ITravelTimesManager, TravelTimesManager>();
            _container.RegisterSingleton<ISimpleTextManager, SimpleTextManager>();
            _container.RegisterSingleton<IInstrumentedAreaManager, InstrumentedAreaManager>();
            // Plain Register uses LightInject's default transient lifetime, so each resolve gets a
            // new listener.
            _container.Register<MultiParseListener, CustomTagsReplacementListener>();

            _container.RegisterSingleton<IDbConnectionFactory, DbConnectionFactory>();

            _container.RegisterSingleton<IFontManager, FontManager>();
            _container.RegisterSingleton<IEntityManager, EntityManager>();
            _container.RegisterSingleton<ICustomEventsManager, CustomEventsManager>();
            _container.RegisterSingleton<IPhraseManager, PhraseManager>();
            _container.RegisterSingleton<IDbManager, DbManager>();
            // The concrete DatabaseManager type is itself the service key here, mapped to
            // DMSPluginDatabaseManager.
            _container.RegisterSingleton<DatabaseManager, DMSPluginDatabaseManager>();

            _container.RegisterSingleton<IAlarmManager, AlarmManager>();
            _container.RegisterSingleton<IExternalControlManager, ExternalControlManager>();

            _container.RegisterSingleton<IDataSourceManager, DataSourceManager>();
        }

        /// <summary>
        /// The flag is set only after all registrations finish, so an exception during registration
        /// leaves it false and the next Container access retries.
        /// </summary>
        private static void Initialize()
        {
            InitAppDependencies();

            _isInitialized = true;
        }
    }
}
