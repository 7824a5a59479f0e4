// Stand-in for the platform SDK (Lantedor.Sdk): tile views and their builders.
// Compile-only: the desktop and WPF do not run here.
using System;
using System.Windows;

namespace Lantedor.Sdk.Workspace.Components.TileView
{
    /// <summary>
    /// What a tile shows; Update hands it the tile's content.
    /// </summary>
    public abstract class TileView
    {
        public abstract UIElement View { get; }

        public abstract void Update(TilePluginContext context);
    }

    /// <summary>
    /// Creates the view for the tiles whose content it supports; of several builders the one with
    /// the highest priority wins.
    /// </summary>
    public abstract class TileViewBuilder : Component
    {
        public abstract string Name { get; }

        public virtual int Priority => 0;

        public abstract Guid UniqueId { get; }

        public abstract TileView CreateView();

        public abstract bool IsSupported(TilePluginContext context);
    }
}
