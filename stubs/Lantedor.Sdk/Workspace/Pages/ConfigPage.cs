// Stand-in for the platform SDK (Lantedor.Sdk): a configuration page for the entities of one type.
// Compile-only: the desktop and WPF do not run here.
using System;
using System.Windows.Media;

namespace Lantedor.Sdk.Workspace.Pages
{
    /// <summary>
    /// The configuration tool shows the page for an entity of EntityType: it sets Entity, calls
    /// Refresh to read it and Save when the user saves (a page that edits nothing keeps the empty
    /// Save).
    /// </summary>
    public abstract class ConfigPage : ConfigurationPage.Base.Page
    {
        protected abstract string Name { get; }

        protected abstract EntityType EntityType { get; }

        protected virtual ImageSource Image => null;

        protected virtual Guid Entity { get; set; }

        protected abstract void Refresh();

        protected virtual void Save()
        {
        }
    }
}
