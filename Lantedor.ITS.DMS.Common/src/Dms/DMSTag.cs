/*
 * Describes a tag by Id, Name and DisplayName; a new tag has Id -1 and empty names.
 */
namespace Lantedor.ITS.DMS.Common.Dms
{
    public class DMSTag
    {
        public int Id { get; set; } = -1;
        public string Name { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
    }
}
