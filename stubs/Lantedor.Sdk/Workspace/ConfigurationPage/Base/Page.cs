// Stand-in for the platform SDK (Lantedor.Sdk): the base of the configuration tool's pages.
// Compile-only: the desktop and WPF do not run here.
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Lantedor.Sdk.Workspace.Components;

namespace Lantedor.Sdk.Workspace.ConfigurationPage.Base
{
    /// <summary>
    /// A page of the configuration tool: its View is shown while IsVisible, IsDirty offers the user
    /// to save. The page is the view's data context; it is made on the desktop's UI thread.
    /// </summary>
    public abstract class Page : Components.Component, INotifyPropertyChanged
    {
        public UIElement View { get; protected set; }

        public bool IsDirty { get; protected set; }

        public bool IsVisible { get; protected set; }

        public Dispatcher Dispatcher { get; } = Dispatcher.CurrentDispatcher;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Without a name, every property of the page is announced as changed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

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
