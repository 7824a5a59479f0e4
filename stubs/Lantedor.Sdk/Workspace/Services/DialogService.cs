// Stand-in for the platform SDK (Lantedor.Sdk): the desktop's services, such as its dialogs.
// Compile-only: the desktop and WPF do not run here.
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Lantedor.Sdk.Workspace.Services
{
    /// <summary>
    /// The desktop's own dialogs.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Lets the user pick entities of the given types, leaving out excludedEntities (null for
        /// none); an empty list when the user cancels.
        /// </summary>
        IList<Guid> ShowEntityBrowserDialog(EntityTypeCollection entityTypes, IEnumerable<Guid> excludedEntities,
            bool showSelectedEntities, SelectionMode selectionMode);
    }

    /// <summary>
    /// The services of the desktop, by the interface they offer.
    /// </summary>
    public class ServiceCollection
    {
        private readonly Dictionary<Type, object> m_services = new Dictionary<Type, object>();

        /// <summary>
        /// Null when the desktop offers no such service.
        /// </summary>
        public T Get<T>() where T : class
        {
            return m_services.TryGetValue(typeof(T), out var service) ? (T)service : null;
        }

        public void Register<T>(T service) where T : class
        {
            m_services[typeof(T)] = service;
        }
    }
}
