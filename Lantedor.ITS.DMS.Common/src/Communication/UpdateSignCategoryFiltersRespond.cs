using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Response to a request used to define the filters of sign message groups.
    /// </summary>
    public class UpdateCategoryFiltersResponse : ResponseBase<UpdateCategoryFiltersResponseData, UpdateCategoryFiltersResponse>
    {
    }

    /// <summary>
    /// Data of a response to a request used to define the filters of sign message groups.
    /// </summary>
    public class UpdateCategoryFiltersResponseData : SerializableBase<UpdateCategoryFiltersResponseData>
    {
    }
}
