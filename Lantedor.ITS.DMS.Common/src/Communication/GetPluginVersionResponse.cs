using System;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Gets the plugin version
    /// </summary>
    public class GetPluginVersionResponse : ResponseBase<GetPluginVersionResponseData, GetPluginVersionResponse>
    {
    }

    /// <summary>
    /// Contains version information
    /// </summary>
    public class GetPluginVersionResponseData : SerializableBase<GetPluginVersionResponseData>
    {
        /// <summary>
        /// The version string
        /// </summary>
        public string Version { get; set; }
    }
}
