// Stand-in for the platform SDK (Lantedor.Sdk): what a tile shows, handed to tile views and widgets.
// Compile-only: the desktop and WPF do not run here.
using Lantedor.Sdk.Workspace.Pages.Contents;

namespace Lantedor.Sdk.Workspace.Components
{
    public class TilePluginContext
    {
        public ContentGroup ContentGroup { get; set; }

        public Content Content { get; set; }
    }

    /// <summary>
    /// The state of a tile a contextual action was opened on.
    /// </summary>
    public class TileState
    {
        public ContentGroup Content { get; set; }
    }
}
