// Stand-in for the platform SDK (Lantedor.Sdk): content builders, which turn a row or an entity into tile content.
// Compile-only: the desktop and WPF do not run here.
using System;
using System.Collections.Generic;
using Lantedor.Sdk.Workspace.Pages.Contents;

namespace Lantedor.Sdk.Workspace.Components.ContentBuilder
{
    /// <summary>
    /// Builds the content of a tile from the fields of what was dropped on it; null leaves it to
    /// the other builders, which are asked in order of priority.
    /// </summary>
    public abstract class ContentBuilder : Component
    {
        public abstract string Name { get; }

        public virtual int Priority => 0;

        public abstract Guid UniqueId { get; }

        public abstract ContentGroup BuildContentGroup(ContentBuilderContext context);

        public abstract Content BuildContent(ContentBuilderContext context);
    }

    public class ContentBuilderContext
    {
        public ContentBuilderContext(FieldCollection fields)
        {
            Fields = fields;
        }

        public FieldCollection Fields { get; }
    }

    /// <summary>
    /// The named values of a report row or an entity.
    /// </summary>
    public class FieldCollection : Dictionary<string, object>
    {
        /// <summary>
        /// defaultValue when the field is missing or holds a value of another type.
        /// </summary>
        public T GetValueOrDefault<T>(string name, T defaultValue)
        {
            return TryGetValue(name, out var value) && value is T typed ? typed : defaultValue;
        }
    }
}
