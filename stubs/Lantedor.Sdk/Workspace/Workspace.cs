// Stand-in for the platform SDK (Lantedor.Sdk): the desktop application as a client plug-in sees it.
// Compile-only: the desktop and WPF do not run here.
using System.Windows;
using Lantedor.Sdk.Workspace.Components;
using Lantedor.Sdk.Workspace.Pages;
using Lantedor.Sdk.Workspace.Services;

namespace Lantedor.Sdk.Workspace
{
    /// <summary>
    /// The desktop: the engine it is connected to, the components and pages plug-ins add to it,
    /// and its services.
    /// </summary>
    public class Workspace
    {
        public Workspace(IEngine sdk)
        {
            Sdk = sdk;
        }

        public IEngine Sdk { get; }

        public ComponentCollection Components { get; } = new ComponentCollection();

        public PageCollection Pages { get; } = new PageCollection();

        public ServiceCollection Services { get; } = new ServiceCollection();

        /// <summary>
        /// Created when first asked for, so that a workspace can be made where WPF does not run.
        /// </summary>
        public Monitor ActiveMonitor => m_activeMonitor ?? (m_activeMonitor = new Monitor());

        private Monitor m_activeMonitor;
    }

    /// <summary>
    /// A screen of the desktop; Window is its main window, the owner of the dialogs opened there.
    /// </summary>
    public class Monitor
    {
        public Window Window { get; set; }
    }
}
