namespace Lantedor.ITS.DMS.Client.ConfigPages.ViewModel
{
    /// <summary>
    /// A message category of a sign and whether its filter is active.
    /// </summary>
    public class CategoryFilterViewModel
    {
        public string Category { get; set; }

        public bool IsActive { get; set; }
    }
}
