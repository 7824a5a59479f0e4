/*
 * Holds one settable flag telling whether direct control is allowed.
 */
namespace Lantedor.ITS.DMS.Common
{
    public class DmsControlConfig
    {
        public bool IsDirectControlAllowed { get; set; }
    }
}
