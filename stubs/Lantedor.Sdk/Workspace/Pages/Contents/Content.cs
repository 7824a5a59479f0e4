// Stand-in for the platform SDK (Lantedor.Sdk): what tiles show, in groups.
// Compile-only: the desktop and WPF do not run here.
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Lantedor.Sdk.Workspace.Pages.Contents
{
    /// <summary>
    /// One thing a tile can show.
    /// </summary>
    public abstract class Content
    {
        public Workspace Workspace { get; private set; }

        public string Title { get; set; }

        public ImageSource Icon { get; set; }

        public virtual void Initialize(Workspace workspace)
        {
            Workspace = workspace;
        }
    }

    /// <summary>
    /// What a tile holds: one or more contents under a title.
    /// </summary>
    public class ContentGroup
    {
        public Workspace Workspace { get; private set; }

        public string Title { get; set; }

        public ImageSource Icon { get; set; }

        public ObservableCollection<Content> Contents { get; } = new ObservableCollection<Content>();

        public virtual void Initialize(Workspace workspace)
        {
            Workspace = workspace;
        }
    }

    /// <summary>
    /// The group the desktop makes for an entity no builder took.
    /// </summary>
    public class EntityContentGroup : ContentGroup
    {
        public EntityContentGroup(Guid entityId)
        {
            EntityId = entityId;
        }

        public Guid EntityId { get; }
    }
}
