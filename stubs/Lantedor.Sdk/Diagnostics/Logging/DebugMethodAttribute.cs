// Stand-in for the platform SDK (Lantedor.Sdk): marks the plug-in methods an operator may run from
// the platform's diagnostics.
using System;

namespace Lantedor.Sdk.Diagnostics.Logging
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DebugMethodAttribute : Attribute
    {
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// Lists the method under a group of user commands.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class UserCommandAttribute : Attribute
    {
        public UserCommandAttribute(string group)
        {
            Group = group;
        }

        public string Group { get; }
    }
}
