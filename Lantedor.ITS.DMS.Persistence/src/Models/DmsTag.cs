namespace Lantedor.ITS.DMS.Persistence.Models
{
    /// <summary>
    /// Defines the <see cref="DmsTag" />.
    /// </summary>
    /// <seealso cref="Lantedor.ITS.DMS.Persistence.Models.DbModel" />
    public class DmsTag : DbModel
    {
        /// <summary>
        /// Gets or sets a value of the tag.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a display name.
        /// </summary>
        public string DisplayName { get; set; }
    }
}
