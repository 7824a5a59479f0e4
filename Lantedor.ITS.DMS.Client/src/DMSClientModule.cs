using System.Collections.Generic;
using Lantedor.ITS.DMS.Client.Components;
using Lantedor.ITS.DMS.Client.Components.TileViewBuilders;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.ConfigPages;
using Lantedor.ITS.DMS.Client.ContentBuilders;
using Lantedor.ITS.DMS.Client.Reports;
using Lantedor.ITS.DMS.Client.TileWidgets;
using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using Lantedor.Sdk.Workspace.Components;
using Lantedor.Sdk.Workspace.Modules;
using Lantedor.Sdk.Workspace.Pages;

namespace Lantedor.ITS.DMS.Client
{
    /// <summary>
    /// The class the desktop creates when it loads the DMS client plug-in. Load sets up the
    /// plug-in's services for the workspace, then adds the sign menus, the tile view, widget and
    /// content builders, the configuration pages and the message-history report to the desktop;
    /// Unload takes them back.
    /// </summary>
    public sealed class DMSClientModule : Module
    {
        private static readonly Logger m_logger = Logger.CreateClassLogger(typeof(DMSClientModule));

        private readonly List<Component> m_components = new List<Component>();

        private readonly List<PageDescriptor> m_pages = new List<PageDescriptor>();

        public override void Load()
        {
            m_logger.TraceInformation("Loading the DMS client module.");
            IoC.InitializeWithWorkspace(Workspace);
            // The routes the tag configurators offer and the travel-time tags show are polled
            // from the travel-time plug-ins once this is started.
            IoC.GetInstance<ITravelTimesManager>().Initialize();

            // Sign menus
            Register(new BlankSignMenu());
            Register(new PutOnlineMenu());
            Register(new TakeOfflineMenu());
            Register(new PutInMaintModeMenu());
            Register(new PutInPassiveModeMenu());
            Register(new ActivateTestMessagetMenu());
            Register(new ResetSignMenu());
            Register(new PollSignMenu());
            Register(new CopyDmsConfigurationMenuItem());
            Register(new CreateDmsMenu());
            Register(new EditMessageMenu());
            Register(new BroadcastMessageMenu());

            // Tiles
            Register(new DMSTileViewBuilder());
            Register(new DMSTileWidgetBuilder());
            Register(new DMSContentBuilder());

            // Configuration pages: of a sign
            Register(new DMSPropertiesConfigPage());
            Register(new DMSLocationConfigPage());
            Register(new DMSDisplayConfigPage());
            Register(new DMSLibrariesConfigPage());
            Register(new DmsSignFontConfigPage());
            Register(new DmsSignGraphicsConfigPage());
            Register(new DmsSchedulesConfigPage());
            Register(new DmsPixelTestConfigPage());
            // and of the plug-in role
            Register(new PluginPropertiesConfigPage());
            Register(new FontConfigPage());
            Register(new BlackListConfigPage());
            Register(new SharedLibraryConfigPage());
            Register(new TagLibraryConfigPage());

            // Reports
            RegisterPage(new DmsMessageHistoryReportDescriptor());
        }

        public override void Unload()
        {
            foreach (var component in m_components)
            {
                Workspace.Components.Unregister(component);
            }

            foreach (var page in m_pages)
            {
                Workspace.Pages.Unregister(page);
            }

            m_components.Clear();
            m_pages.Clear();
            // Stops the travel-time polling that Load started.
            ((System.IDisposable)IoC.GetInstance<ITravelTimesManager>()).Dispose();
            m_logger.TraceInformation("DMS client module unloaded.");
        }

        private void Register(Component component)
        {
            component.Initialize(Workspace);
            Workspace.Components.Register(component);
            m_components.Add(component);
        }

        private void RegisterPage(PageDescriptor descriptor)
        {
            Workspace.Pages.Register(descriptor);
            m_pages.Add(descriptor);
        }
    }
}
