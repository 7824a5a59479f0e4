/*
 * Disposable contract for a queue of IQueueableAction items that reports its size and has a
 * settable in-progress limit.
 */
using System;

using Lantedor.ITS.DMS.Server.Util;

namespace Lantedor.ITS.DMS.Server.Contracts
{
    public interface IActionQueue : IDisposable
    {
        bool Enqueue(IQueueableAction action);

        int Size { get; }

        int MaxInProgress { get; set; }
    }
}
