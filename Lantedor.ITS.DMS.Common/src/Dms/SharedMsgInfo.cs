/*
 * Wraps a shared library message with its Guid, its pending-change status and a read-only Id fixed
 * at construction.
 */
using System;

namespace Lantedor.ITS.DMS.Common.Dms
{
    public class SharedMsgInfo
    {
        public Guid Guid { get; set; }
        public InfoStatus Status { get; set; }
        public int Id { get; }
        public DMSLibraryMsg Msg { get; set; }

        public SharedMsgInfo(int id)
        {
            Id = id;
        }
    }
}
