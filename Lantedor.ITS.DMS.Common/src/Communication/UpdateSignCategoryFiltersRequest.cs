using System;
using System.Collections.Generic;
using Lantedor.ITS.DMS.Common.Dms;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using Newtonsoft.Json.Linq;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// A request used to define the filters of sign message groups.
    /// </summary>
    public class UpdateCategoryFiltersRequest : RequestBase<UpdateCategoryFiltersRequestData, UpdateCategoryFiltersRequest>
    {
    }

    /// <summary>
    /// Data of a request used to define the filters of sign message groups.
    /// </summary>
    public class UpdateCategoryFiltersRequestData : SerializableBase<UpdateCategoryFiltersRequestData>
    {
        /// <summary>
        /// The sign id.
        /// </summary>
        public Guid SignId { get; set; }

        /// <summary>
        /// The new list of filters to apply.
        /// </summary>
        public IEnumerable<CategoryFilter> Filters { get; set; }
    }
}
