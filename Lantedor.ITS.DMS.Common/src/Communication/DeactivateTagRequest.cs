using System.Linq;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Request to remove specified dmses from the tag group
    /// </summary>
    public class DeactivateTagRequest : RequestBase<TagRequestData, DeactivateTagRequest>
    {
    }
}
