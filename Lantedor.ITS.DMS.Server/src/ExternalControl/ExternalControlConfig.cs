/*
 * Settable description of an externally controlled sign: its comms protocol (Ntcip by default),
 * id, name and comms configuration, which starts as null.
 */
using System;
using DMSComms;

namespace Lantedor.ITS.DMS.Server.ExternalControl
{
    public class ExternalControlConfig
    {
        public DmsCommsProtocol Protocol { get; set; } = DmsCommsProtocol.Ntcip;

        public Guid Id { get; set; } = Guid.Empty;

        public string Name { get; set; } = string.Empty;

        public DmsCommsConfig Config { get; set; }
    }
}
