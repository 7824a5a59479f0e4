using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Gets the plugin version
    /// </summary>
    public class GetPluginVersionRequest : RequestBase<GetPluginVersionRequestData, GetPluginVersionRequest>
    {
    }

    /// <summary>
    /// Data to get the plugin version
    /// </summary>
    public class GetPluginVersionRequestData : SerializableBase<GetPluginVersionRequestData>
    {
    }
}
