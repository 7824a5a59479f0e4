// Stand-in for the platform SDK (Lantedor.Sdk): where a contextual action was opened.
// Compile-only: the desktop and WPF do not run here.
using System;
using System.Collections.Generic;
using Lantedor.Sdk.Workspace.Components;
using Lantedor.Sdk.Workspace.Pages;

namespace Lantedor.Sdk.Workspace.ContextualAction
{
    public abstract class ContextualActionContext
    {
    }

    /// <summary>
    /// Opened on a tile.
    /// </summary>
    public class TileContextualActionContext : ContextualActionContext
    {
        public TileState State { get; set; } = new TileState();
    }

    /// <summary>
    /// Opened on the entities selected in an entity browser.
    /// </summary>
    public class EntityBrowserContextualActionContext : ContextualActionContext
    {
        public IList<Guid> SelectedEntities { get; } = new List<Guid>();
    }

    /// <summary>
    /// The add-entity menu of a page, with the entities selected there (such as the area to add to).
    /// </summary>
    public class AddEntityContextualActionContext : ContextualActionContext
    {
        public Page Page { get; set; }

        public IList<Guid> SelectedEntities { get; } = new List<Guid>();
    }
}
