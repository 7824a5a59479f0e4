namespace Lantedor.ITS.DMS.Client.Multi.Properties
{
    /// <summary>
    /// One value a user fills in to build a tag, shown by the tag configuration editor under its
    /// name.
    /// </summary>
    public abstract class TagProperty
    {
        /// <summary>
        /// Label shown to the user.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The editor accepts the configuration only when every required property has a value.
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Indicator written before the value in the generated tag (for example "?" for a
        /// description); empty for properties written by position.
        /// </summary>
        public string PrependTag { get; set; } = string.Empty;

        /// <summary>
        /// Whether the user has given a value.
        /// </summary>
        public abstract bool HasValue { get; }
    }
}
