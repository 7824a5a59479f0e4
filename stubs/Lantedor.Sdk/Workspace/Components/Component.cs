// Stand-in for the platform SDK (Lantedor.Sdk): what a plug-in adds to the desktop.
// Compile-only: the desktop and WPF do not run here.
using System.Collections.Generic;

namespace Lantedor.Sdk.Workspace.Components
{
    /// <summary>
    /// A menu action, builder, widget or page; Initialize hands it the workspace it works in.
    /// </summary>
    public abstract class Component
    {
        public Workspace Workspace { get; private set; }

        public virtual void Initialize(Workspace workspace)
        {
            Workspace = workspace;
        }
    }

    /// <summary>
    /// The components the desktop offers; a module registers its own at load and takes them back
    /// at unload.
    /// </summary>
    public class ComponentCollection
    {
        private readonly List<Component> m_components = new List<Component>();

        public IReadOnlyList<Component> Registered => m_components;

        public void Register(Component component)
        {
            if (!m_components.Contains(component))
                m_components.Add(component);
        }

        public void Unregister(Component component)
        {
            m_components.Remove(component);
        }
    }
}
