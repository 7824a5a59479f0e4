// Stand-in for the platform SDK (Lantedor.Sdk): contextual (right-click and add-entity) menu actions.
// Compile-only: the desktop and WPF do not run here.
using System;
using System.Windows.Media;
using Lantedor.Sdk.Workspace.Components;

namespace Lantedor.Sdk.Workspace.ContextualAction
{
    /// <summary>
    /// A menu entry the desktop offers where CanExecute says so for the context it is opened in.
    /// </summary>
    public abstract class ContextualAction : Component
    {
        public abstract Guid Id { get; }

        public string Name { get; set; }

        public ImageSource Icon { get; set; }

        public abstract bool CanExecute(ContextualActionContext context);

        /// <summary>
        /// False when the action could not be carried out.
        /// </summary>
        public abstract bool Execute(ContextualActionContext context);
    }
}
