/*
 * Gathers one sign's identity, configuration, live status, font, message library and stored
 * graphics in one place. MsgReportSetup records a reported message in Status and mirrors its
 * beacon state into Config.
 */
using System;
using System.Collections.Generic;
using DMSComms;
using DMSComms.Graphics;

namespace Lantedor.ITS.DMS.Common.Dms
{
    public class DMSInfo
    {
        /// <summary>
        /// Only Id and Name are set here. Config and Status stay null until assigned, and
        /// MsgReportSetup needs both of them.
        /// </summary>
        public DMSInfo(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; set; }
        public string Name { get; set; }

        public DMSConfiguration Config { get; set; }
        public DMSStatus Status { get; set; }
        public Font Font { get; set; }
        public Library Library { get; set; }
        public List<DMSGraphics> StoredGraphics { get; } = new List<DMSGraphics>();
        public int MaxStoredGraphics { get; set; }
        public int MaxStoredGraphicSizeBytes { get; set; }

        public List<CategoryFilter> CategoryFilters { get; } = new List<CategoryFilter>();

        /// <summary>
        /// Assigning Status.Msg also stamps Status.LastMsgUpdateTime with the local time, because
        /// the DMSStatus setter does that.
        /// </summary>
        public void MsgReportSetup(DMSMessage msg)
        {
            if (msg == null) throw new ArgumentNullException(nameof(msg));
            Status.Msg = msg;
            Config.HasBeacons = msg.BeaconsActive;
        }
    }
}
