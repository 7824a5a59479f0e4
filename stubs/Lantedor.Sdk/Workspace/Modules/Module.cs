// Stand-in for the platform SDK (Lantedor.Sdk): the base of a client plug-in's module.
// Compile-only: the desktop and WPF do not run here.
namespace Lantedor.Sdk.Workspace.Modules
{
    /// <summary>
    /// The class the desktop creates when it loads a client plug-in: it hands the module its
    /// workspace, calls Load at start and Unload when it closes.
    /// </summary>
    public abstract class Module
    {
        public Workspace Workspace { get; private set; }

        public void Initialize(Workspace workspace)
        {
            Workspace = workspace;
        }

        public abstract void Load();

        public abstract void Unload();
    }
}
