/*
 * Describes a font by name, Guid and Url, together with an InfoStatus.
 */
using System;

namespace Lantedor.ITS.DMS.Common.Dms
{
    public class FontInfo
    {
        public string Name { get; set; }
        public Guid Guid { get; set; }
        public string Url { get; set; }
        public InfoStatus Status { get; set; }
    }
}
