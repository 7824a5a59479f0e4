using System;

namespace Lantedor.ITS.DMS.Client.Annotations
{
    /// <summary>
    /// Specifies the kind of implicit usage.
    /// </summary>
    [System.Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default ImplicitUseKindFlags shortcut for <see cref="Access"/>, <see cref="Assign"/> and <see cref="InstantiatedWithFixedConstructorSignature"/> flags.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>
        /// Specifies an implicit usage with access.
        /// </summary>
        Access = 1,

        /// <summary>
        /// Specifies an implicit usage with assignment.
        /// </summary>
        Assign = 2,

        /// <summary>
        /// Specifies the instantiated usage with a fixed constructor signature.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <summary>
        /// Specifies the instantiated usage without a fixed constructor signature.
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }
}
