/*
 * Models a logged sign message and the per-page images rendered for it.
 */
using System;
using System.Collections.Generic;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.ITS.DMS.Common.Helpers;
using DMSComms;
using DMSComms.Contracts;

namespace Lantedor.ITS.DMS.Persistence.Models
{
    public class DmsMessageLog : DbModel
    {
        public Guid DmsGuid { get; set; }

        public DateTime Timestamp { get; set; }

        public string Initiator { get; set; }

        public string MessageMulti { get; set; }

        public bool Beacons { get; set; }
    }

    /// <summary>
    /// Adds a list of page ids. The list starts empty and has no setter, so callers add items to
    /// it.
    /// </summary>
    public class MessageLog : DmsMessageLog
    {
        public IList<int> PageIds { get; } = new List<int>();
    }

    public class DmsMessageLogPageImage : DbModel
    {
        public int MessageLogId { get; set; }

        public int PageNumber { get; set; }

        public string ImageString { get; set; }

        /// <summary>
        /// Renders the message into one image string per page through ImageHelper and tags each
        /// page with the given log id. Page numbers start at zero, so a three-page message gives
        /// pages 0, 1 and 2. Nothing is written to the database here.
        /// </summary>
        public static IEnumerable<DmsMessageLogPageImage> Create(DMSMessage currentMessage, DMSInfo dmsInfo, IFontProvider fontProvider, int messageLogId)
        {
            var list = new List<DmsMessageLogPageImage>();
            var imagestringpages = ImageHelper.CreateImageStringsFromMessage(currentMessage, dmsInfo, fontProvider);
            int i = 0;
            foreach (var page in imagestringpages)
            {
                list.Add(new DmsMessageLogPageImage {MessageLogId = messageLogId, ImageString = page, PageNumber = i});
                i++;
            }

            return list;
        }
    }
}
