using System;
using Lantedor.ITS.DMS.Common;
using Lantedor.Sdk.Plugin;

namespace Lantedor.ITS.DMS.Server
{
    /// <summary>
    /// Describes the DMS plug-in to the platform.
    /// </summary>
    public class DmsPluginDescriptor : PluginDescriptor
    {
        public override Guid PluginGuid => Constants.PluginIdentifier;

        public override string Name => "DMS";
    }
}
