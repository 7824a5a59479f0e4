// Stand-in for the platform SDK (Lantedor.Sdk): the base of the configuration tool's pages.
// Compile-only: the desktop and WPF do not run here.
using System.Windows;
using Lantedor.Sdk.Workspace.Components;

namespace Lantedor.Sdk.Workspace.ConfigurationPage.Base
{
    /// <summary>
    /// A page of the configuration tool: its View is shown, IsDirty offers the user to save.
    /// </summary>
    public abstract class Page : Component
    {
        public UIElement View { get; protected set; }

        public bool IsDirty { get; protected set; }

        public override void Initialize(Workspace workspace)
        {
            base.Initialize(workspace);
            Initialize();
        }

        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Called each time the page is shown.
        /// </summary>
        protected virtual void Activate()
        {
        }
    }
}
