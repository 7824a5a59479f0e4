/*
 * Bundles the graphics and the font a message uses, starting as an empty list and a new Font.
 */
using System.Collections.Generic;
using DMSComms;
using DMSComms.Graphics;

namespace Lantedor.ITS.DMS.Common.Dms
{
    public class DmsMsgData
    {
        public IEnumerable<DMSGraphics> MsgGraphics { get; set; } = new List<DMSGraphics>();

        public Font MsgFont { get; set; } = new Font();
    }
}
