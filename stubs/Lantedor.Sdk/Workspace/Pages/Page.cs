// Stand-in for the platform SDK (Lantedor.Sdk): pages (tasks) of the desktop and their descriptors.
// Compile-only: the desktop and WPF do not run here.
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Lantedor.Sdk.Workspace.Pages
{
    /// <summary>
    /// A page of the desktop; Type is its descriptor's page type.
    /// </summary>
    public abstract class Page
    {
        public Guid Type { get; set; }
    }

    /// <summary>
    /// Tells the desktop a page type: its name, images and category.
    /// </summary>
    public abstract class PageDescriptor
    {
        public abstract string Name { get; }

        public abstract Guid Type { get; }

        public abstract Guid CategoryId { get; }

        public virtual ImageSource Icon => null;

        public virtual ImageSource Thumbnail => null;

        public virtual bool AllowOfflineExecution => true;
    }

    /// <summary>
    /// Names the descriptor of a page class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PageAttribute : Attribute
    {
        public PageAttribute(Type descriptorType)
        {
            DescriptorType = descriptorType;
        }

        public Type DescriptorType { get; }
    }

    /// <summary>
    /// The page types the desktop offers; a module registers the descriptors of its own.
    /// </summary>
    public class PageCollection
    {
        private readonly List<PageDescriptor> m_descriptors = new List<PageDescriptor>();

        public IReadOnlyList<PageDescriptor> Registered => m_descriptors;

        public void Register(PageDescriptor descriptor)
        {
            m_descriptors.Add(descriptor);
        }

        public void Unregister(PageDescriptor descriptor)
        {
            m_descriptors.Remove(descriptor);
        }
    }
}
