using System;

namespace Lantedor.ITS.DMS.Client.Annotations
{
    /// <summary>
    /// Specifies the target of implicit usage.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default ImplicitUseTargetFlags to itself.
        /// </summary>
        Default = Itself,

        /// <summary>
        /// Specifies implicit usage of the marked entity itself.
        /// </summary>
        Itself = 1,

        /// <summary>
        /// Specifies implicit usage of the members of the marked entity.
        /// </summary>
        Members = 2,

        /// <summary>
        /// Specifies implicit usage for a class and all its members.
        /// </summary>
        WithMembers = Itself | Members
    }
}
