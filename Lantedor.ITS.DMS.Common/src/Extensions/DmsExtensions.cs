/*
 * Extension helpers for library messages and fonts. InheritFromMsg fills a sign's library message
 * from a shared parent, rewriting the parent's MULTI text to conform to that sign's configuration.
 * CanFitDms measures a message's MULTI text against the sign's pixel size. Copy duplicates a font
 * under a new index.
 */
using System;
using System.Linq;
using Common.Logging;
using DMSComms;
using DMSComms.Contracts;
using DMSComms.MULTI;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.ITS.DMS.Common.Multi;

namespace Lantedor.ITS.DMS.Common.Extensions
{
    public static class DmsExtensions
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DmsExtensions));

        /// <summary>
        /// Mutates msg and returns the same instance. Name, Category, Rank and Priority are
        /// overwritten from the parent, and the message body is replaced by a new DMSMessage. The
        /// tags become a new list of the parent's tag objects, so adding to or removing from one
        /// list leaves the other alone.
        /// </summary>
        public static DMSLibraryMsg InheritFromMsg(this DMSLibraryMsg msg, DMSLibraryMsg parentMsg,
            DMSConfiguration dmsConfig)
        {
            if (msg == null) throw new ArgumentNullException(nameof(msg));
            if (parentMsg == null) throw new ArgumentNullException(nameof(parentMsg));
            if (dmsConfig == null) throw new ArgumentNullException(nameof(dmsConfig));

            msg.Name = parentMsg.Name;
            msg.Category = parentMsg.Category;
            msg.Rank = parentMsg.Rank;
            msg.Priority = parentMsg.Priority;

            var multi = parentMsg.Msg.Multi;
            var configListener = new ConfigConformingParseListener(dmsConfig);
            var parser = new MultiParser
            {
                Listeners = {configListener}
            };

            parser.Parse(multi);

            // Plain string comparison; a debug entry naming the sign's address and port is written
            // only when conformance altered the text.
            if (multi != configListener.Multi)
                Logger.Debug(
                    $"{dmsConfig.IPAddress}:{dmsConfig.Port} Conformance parse changed shared lib message '{multi}' to '{configListener.Multi}'");

            // Priority is the parent's Rank cast to byte, so ranks below 0 or above 255 do not
            // carry over intact; in an unchecked context 300 becomes 44.
            msg.Msg = new DMSMessage
            {
                Multi = configListener.Multi,
                Priority = (byte) parentMsg.Rank
            };
            msg.ParentMsgGuid = parentMsg.Id;
            msg.Tags = parentMsg.Tags.ToList();
            return msg;
        }

        public static bool CanFitDms(this DMSLibraryMsg msgToFit, IFontProvider fontProvider, DMSConfiguration dmsConfig)
        {
            if (msgToFit == null) throw new ArgumentNullException(nameof(msgToFit));
            if (fontProvider == null) throw new ArgumentNullException(nameof(fontProvider));
            if (dmsConfig == null) throw new ArgumentNullException(nameof(dmsConfig));

            // We want to calculate if it will fit using the DMS Size
            int charSpacing = dmsConfig.UseFontCharSpacing ? -1 : dmsConfig.InterCharSpacing;
            int lineSpacing = dmsConfig.UseFontCharSpacing ? -1 : dmsConfig.InterLineSpacing;
            // When UseFontCharSpacing is set, -1 stands in for both spacings; otherwise the
            // configured spacings are used in the measurement.
            var stats = MultiUtils.CalculateMultiStats(msgToFit.Msg.Multi, fontProvider, lineSpacing, charSpacing);

            // Height is checked before width, so a message both too tall and too wide logs only
            // the rows warning. For example, a 26-pixel-high page on a 24-pixel sign fails here.
            if (stats.VerticalPixelsPerPage.Max() > dmsConfig.HeightPixels)
            {
                Logger.Warn($"Too many rows for sign.");
                return false;
            }
            if (stats.MaxHorizontalPixelsPerPage.Max() > dmsConfig.WidthPixels)
            {
                Logger.Warn("Line is too wide for sign.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The copy keeps the source font's metadata and character data but takes the given index
        /// and is marked Offline.
        /// </summary>
        public static Font Copy(this Font font, int index)
        {
            Font copy = new Font
            {
                Info = new FontEntry
                {
                    FontCharSpacing = font.Info.FontCharSpacing,
                    FontHeight = font.Info.FontHeight,
                    FontIndex = index,
                    FontLineSpacing = font.Info.FontLineSpacing,
                    FontName = font.Info.FontName,
                    FontStatus = FontStatus.Offline,
                    FontVersionID = font.Info.FontVersionID,
                    MultiNumber = font.Info.MultiNumber
                },
                Characters = font.Characters
            };
            return copy;
        }
    }
}
