namespace Lantedor.ITS.DMS.Persistence.Models
{
    /// <summary>
    /// Link between a sign library message and one of its tags; its table holds one row per pair
    /// and has no Id of its own.
    /// </summary>
    public class DmsSignLibraryMsgTag
    {
        public int DmsSignLibraryMsgId { get; set; }

        public int DmsTagId { get; set; }
    }
}
