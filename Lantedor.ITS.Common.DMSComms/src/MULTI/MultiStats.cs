/*
 * Holds the size figures that MultiStatsParseListener gathers for a MULTI message, both overall
 * and for each page.
 */
namespace DMSComms.MULTI
{
    public sealed class MultiStats
    {
        public int RowsRequired { get; set; }
        public int ColsRequired { get; set; }
        public int PagesRequired { get; set; }
        public string LongestLine { get; set; }
        public int[] RowsPerPage { get; set; }
        public int[] VerticalPixelsPerPage { get; set; }
        public int[] MaxHorizontalPixelsPerPage { get; set; }
    }
}
