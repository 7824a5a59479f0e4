/*
 * Converts sign messages into page images and into a serialized string form and back.
 * CreatePageImagesFromMessage renders a message's MULTI text using the sign's configuration and
 * stored graphics. CreateImageStringsFromPages serializes each page as DMSGraphics, and
 * CreateImageStringsFromMessage chains those two steps. CreatePageImagesFromStrings reverses the
 * serialization, rebuilding bitmaps with page timing taken from the sign configuration.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Common.Logging;
using DMSComms;
using DMSComms.Contracts;
using DMSComms.Graphics;
using DMSComms.MULTI;
using ITSCommon.Serialization;
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Common.Helpers
{
    public static class ImageHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ImageHelper));
        /// <summary>
        /// signInfo.Config must be set, because every rendering default and the sign's size and
        /// colours are read from it.
        /// </summary>
        public static IEnumerable<PageImage> CreatePageImagesFromMessage(DMSMessage msg, DMSInfo signInfo,
            IFontProvider fontProvider)
        {
            if (msg == null) throw new ArgumentNullException(nameof(msg));
            if (signInfo == null) throw new ArgumentNullException(nameof(signInfo));

            Logger.Debug("Creating PageImage list for the provided DMSMessage: " + msg.Multi);
            // The configuration's colours, spacing, justification and page times are the starting
            // values for parsing. Unlike CanFitDms, the configured spacing is always used here.
            var multiParams = new MultiParams
            {
                BGColor = signInfo.Config.DefaultBackgroundColor,
                FGColor = signInfo.Config.DefaultFontColor,
                InterCharSpacing = signInfo.Config.InterCharSpacing,
                InterLineSpacing = signInfo.Config.InterLineSpacing,
                Justification = signInfo.Config.DefaultJustification,
                PageOnTime = signInfo.Config.PageOnTime,
                PageOffTime = signInfo.Config.PageOffTime
            };
            //This parser listener will create the PageImages from the MULTI message to display
            var imageCreator = new ImageCreatingMultiParseListener(signInfo.Config.HeightPixels, signInfo.Config.WidthPixels, fontProvider, multiParams, signInfo.Config.HasBeacons, msg.BeaconsActive, signInfo.Config.AspectRatio,
                signInfo.Config.BeaconColor, signInfo.Config.FrameColor)
            {
                StoredGraphics = signInfo.StoredGraphics,
                GridSizePixels = signInfo.Config.GridSizePixels,
                PixelType = signInfo.Config.PixelShape,
            };

            //This will execute the parse pattern
            var parser = new MultiParser();
            // The listener must be registered before Parse runs, because it builds the graphic
            // message from the parse events.
            parser.Listeners.Add(imageCreator);

            // Hidden characters are replaced in the string handed to the parser; the message's own
            // Multi is not modified.
            var msgToParse = (string) msg.Multi.Clone();
            parser.Parse(MultiUtils.ReplaceHiddenChars(msgToParse));
            return imageCreator.GetGraphicMessage().CreatePageImages();
        }

        /// <summary>
        /// Pages are numbered from 0 in input order, so three pages become DMSGraphics 0, 1 and 2.
        /// The whole input is enumerated at once, and an empty sequence yields an empty list.
        /// </summary>
        public static IEnumerable<string> CreateImageStringsFromPages(IEnumerable<PageImage> pages)
        {
            if (pages == null)
            {
                throw new ArgumentNullException("pages");
            }

            var pgImages = new List<string>();
            int pgCount = 0;
            foreach (var image in pages)
            {
                var dmsGraph = DMSGraphics.CreateFromBitmap(pgCount, image.Image);
                var serialized = SerializationHelper.Serialize(dmsGraph);
                pgImages.Add(serialized);
                pgCount++;
            }
            return pgImages;
        }

        /// <summary>
        /// Null checks on msg and signInfo happen in the first step, before any page is serialized.
        /// </summary>
        public static IEnumerable<string> CreateImageStringsFromMessage(DMSMessage msg, DMSInfo signInfo,
            IFontProvider fontProvider)
        {
            var pages = CreatePageImagesFromMessage(msg, signInfo, fontProvider);
            return CreateImageStringsFromPages(pages);
        }

        /// <summary>
        /// Timing comes from dmsInfo's configuration. When dmsInfo or its Config is null, each page
        /// gets off time 15 and on time 25. A null dmsInfo is therefore accepted, whereas a null
        /// pageStrings throws.
        /// </summary>
        public static IList<PageImage> CreatePageImagesFromStrings(IEnumerable<string> pageStrings, DMSInfo dmsInfo)
        {
            if (pageStrings == null)
            {
                throw new ArgumentNullException("pageStrings");
            }

            IList<PageImage> pageImages = new List<PageImage>();
            foreach (var pageString in pageStrings)
            {
                var dmsGraph = SerializationHelper.Deserialize<DMSGraphics>(pageString);
                pageImages.Add(new PageImage
                {
                    Image = dmsGraph.CreateBitmap(),
                    PageOffTime = dmsInfo?.Config?.PageOffTime ?? 15,
                    PageOnTime = dmsInfo?.Config?.PageOnTime ?? 25
                });
            }

            return pageImages;
        }
    }
}
