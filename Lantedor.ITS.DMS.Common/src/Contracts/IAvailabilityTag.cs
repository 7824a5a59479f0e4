/*
 * Exposes availability and capacity lookups per entity Guid in a try-pattern, where the bool
 * result reports success and the value comes back through an out int.
 */
namespace Lantedor.ITS.DMS.Common.Contracts
{
    using global::Common.Logging;
    using System;

    public interface IAvailabilityTag
    {
        bool GetAvailability(Guid entityGuid, out int availability);

        bool GetCapacity(Guid entityGuid, out int capacity);

        string TagSeparator { get; }

        ILog Logger { get; }

        bool IsJustified { get; }
    }
}
