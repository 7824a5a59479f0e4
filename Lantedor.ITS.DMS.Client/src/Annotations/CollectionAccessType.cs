using System;

namespace Lantedor.ITS.DMS.Client.Annotations
{
    /// <summary>
    /// Specifies the type of collection access.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>
        /// Specifies no access such as simply copying the collection reference.
        /// </summary>
        None = 0,

        /// <summary>
        /// Specifies that the collection content is only accessed for reading.
        /// </summary>
        Read = 1,

        /// <summary>
        /// Specifies that the existing members of the collection are accessed and modified, but not added or removed.
        /// </summary>
        ModifyExistingContent = 2,

        /// <summary>
        /// Specifies that a collection is updated including adding and removing items and the modification of existing items.
        /// </summary>
        UpdatedContent = 6,
    }
}
