using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    /// <summary>
    /// Only the members this code uses, and those before them in the vtable, are declared;
    /// TypeIdentifier lets the type be matched against the firewall COM type by its GUID.
    /// </summary>
    [ComImport]
    [Guid("174A0DDA-E9F9-449D-993B-21AB667CA456")]
    [TypeIdentifier]
    public interface INetFwProfile
    {
        [DispId(1)]
        int Type { get; }
        [DispId(2)]
        bool FirewallEnabled { get; set; }
        [DispId(3)]
        bool ExceptionsNotAllowed { get; set; }
    }

    // C# version of C++'s INetFwPolicy from <netfw.h>
    [ComImport]
    [Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC")]
    [TypeIdentifier]
    public interface INetFwPolicy
    {
        /// <summary>
        /// The DispId values must match the COM type library, because late-bound calls go by DispId
        /// and not by name.
        /// </summary>
        [DispId(1)]
        INetFwProfile CurrentProfile { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport]
    [Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2")]
    [TypeIdentifier]
    public interface INetFwMgr
    {
        [DispId(1)]
        INetFwPolicy LocalPolicy { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
