namespace Lantedor.ITS.DMS.Client.Annotations
{
    /// <summary>
    /// Specifies the condition type.
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        /// Specifies that the asserted value is true.
        /// </summary>
        IS_TRUE = 0,

        /// <summary>
        /// Specifies that the asserted value is false.
        /// </summary>
        IS_FALSE = 1,

        /// <summary>
        /// Specifies that the asserted value is null.
        /// </summary>
        IS_NULL = 2,

        /// <summary>
        /// Specifies that the asserted value is not null.
        /// </summary>
        IS_NOT_NULL = 3,
    }
}
