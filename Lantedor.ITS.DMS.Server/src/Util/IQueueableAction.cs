/*
 * A unit of work with a Guid identifier and a description, run through Execute.
 */
using System;

namespace Lantedor.ITS.DMS.Server.Util
{
    public interface IQueueableAction
    {
        Guid Identifier { get; }

        void Execute();

        string Description { get; }
    }
}
