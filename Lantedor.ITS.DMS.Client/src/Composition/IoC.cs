/*
 * Keeps one process-wide LightInject container and fills it with the DMS client services, either
 * lazily or from an explicit workspace start-up. GetInstance reads through the Container property,
 * which registers the application services on the first lookup if nothing has done so yet.
 * InitializeWithWorkspace always adds the workspace and its engine. It adds the application
 * services only when no earlier lookup has registered them, so either order leaves each
 * application service registered once.
 */
using Lantedor.ITS.DMS.Client.Multi;
using System.Reflection;
using ITSCommon.Client.Contracts;
using LightInject;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Client.Helpers;
using Lantedor.ITS.DMS.Client.Services;
using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.ITS.DMS.Common.Managers;
using Lantedor.ITS.DMS.Common.Multi;
using Lantedor.Sdk;
using Lantedor.Sdk.Workspace;
using DMSComms.MULTI;

namespace Lantedor.ITS.DMS.Client.Composition
{
    public static class IoC
    {
        private static ServiceContainer _container = new ServiceContainer();

        /// <summary>
        /// Set once the application services are registered, so they are not registered a second
        /// time.
        /// </summary>
        private static bool _isInitialized;

        /// <summary>
        /// Every lookup goes through here. A GetInstance before InitializeWithWorkspace still finds
        /// the application services, but not the workspace or the engine.
        /// </summary>
        private static ServiceContainer Container
        {
            get
            {
                if (!_isInitialized)
                {
                    Initialize();
                }
                return _container;
            }
        }

        public static void InitializeWithWorkspace(Workspace workspace)
        {
            RegisterLantedorDependencies(workspace);
            if (!_isInitialized)
            {
                RegisterAppDependencies();
            }
            // If a lookup has already triggered the lazy initialization, the application services
            // are not registered again.
            _isInitialized = true;
        }

        public static T GetInstance<T>()
        {
            return Container.GetInstance<T>();
        }

        #region Initialization

        private static void Initialize()
        {
            RegisterAppDependencies();
            _isInitialized = true;
        }

        private static void RegisterAppDependencies()
        {
            // Scans the assembly holding DMSInfo and registers the types that
            // CustomTag.FilterCustomTags accepts, each with one instance per container.
            _container.RegisterAssembly(typeof(Common.Dms.DMSInfo).Assembly, () => new PerContainerLifetime(), CustomTag.FilterCustomTags);
            _container.RegisterSingleton<IRequestHelper, RequestSender>();
            _container.RegisterSingleton<IDMSControlService, DMSControlService>();

            _container.RegisterSingleton<IParkingZoneManager, ParkingZoneManager>();
            _container.RegisterSingleton<ITravelTimesManager, TravelTimesManager>();


            // Registered without a lifetime, so each resolution yields a new listener with its own
            // parse state.
            _container.Register<MultiParseListener, DisplayCustomTagReplacementListener>();
            _container.RegisterSingleton<ITagConfiguratorManager, TagConfiguratorManager>();
            _container.RegisterSingleton<ISimpleTextManager, SimpleTextManager>();

            _container.RegisterSingleton<IInstrumentedAreaManager, InstrumentedAreaManager>();
        }

        private static void RegisterLantedorDependencies(Workspace workspace)
        {
            _container.RegisterInstance(workspace);
            _container.RegisterInstance<IEngine>(workspace.Sdk);
        }

        #endregion Initialization
    }
}
