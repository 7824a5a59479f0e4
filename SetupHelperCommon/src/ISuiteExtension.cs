/*
 * Declares a dual COM interface, identified by its GUID, for reading suite attributes and
 * properties, setting properties, formatting and resolving strings, and writing to the log.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace SetupHelperCommon
{
  [Guid("BAFAEAED-08C6-4679-B94E-487A4D89DE63")]
  [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
  public interface ISuiteExtension
  {
    [DispId(1)]
    string get_Attribute(string bstrName);

    [DispId(2)]
    void LogInfo(string bstr);

    [DispId(3)]
    string get_Property(string bstrName);

    /// <summary>
    /// Uses the same DispId 3 as get_Property, so the two act as the read and write halves of one
    /// dispatch member.
    /// </summary>
    [DispId(3)]
    void set_Property(string bstrName, string bstrValue);

    [DispId(4)]
    string FormatProperty(string bstrValue);

    [DispId(5)]
    string ResolveString(string bstrStringId);
  }
}
