/*
 * Links a schedule Guid to a library message Guid; both start as Guid.Empty.
 */
using System;

namespace Lantedor.ITS.DMS.Common.Dms
{
    public class DMSScheduledMsg
    {
        public Guid ScheduleID { get; set; } = Guid.Empty;

        public Guid LibraryMsgID { get; set; } = Guid.Empty;
    }
}
