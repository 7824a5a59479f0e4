// Stand-in for the platform SDK (Lantedor.Sdk): tile widgets and their builders.
// Compile-only: the desktop and WPF do not run here.
using System;
using System.Windows;

namespace Lantedor.Sdk.Workspace.Components.TileWidget
{
    /// <summary>
    /// A panel shown beside a tile; Update hands it the tile's content.
    /// </summary>
    public abstract class TileWidget : Component
    {
        public abstract UIElement View { get; }

        public abstract void Update(TilePluginContext context);
    }

    /// <summary>
    /// Creates the widget, titled Title, for the tiles whose content it supports.
    /// </summary>
    public abstract class TileWidgetBuilder : Component
    {
        public abstract string Name { get; }

        public abstract Guid UniqueId { get; }

        public abstract string Title { get; }

        public abstract TileWidget CreateView();

        public abstract bool IsSupported(TilePluginContext context);
    }
}
