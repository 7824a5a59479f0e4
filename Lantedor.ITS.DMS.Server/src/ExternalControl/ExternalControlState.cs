/*
 * Mutable snapshot of an externally controlled sign: its id, brightness status and current message
 * as MULTI text.
 */
using System;
using DMSComms;

namespace Lantedor.ITS.DMS.Server.ExternalControl
{
    public class ExternalControlState
    {
        public Guid Id { get; set; } = Guid.Empty;

        public BrightnessStatus Brightness { get; set; } = new BrightnessStatus();

        public string MsgMulti { get; set; } = string.Empty;
    }
}
