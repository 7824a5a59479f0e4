using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using System.Collections.Generic;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Response to GetPageImagesRequest; each string in Pages pairs a base64 image with JSON for
    /// one page.
    /// </summary>
    public class GetPageImagesResponse : ResponseBase<GetPageImagesResponseData, GetPageImagesResponse>
    {
    }
    /// <summary>
    /// Response containing all pages in a message
    /// </summary>
    public class GetPageImagesResponseData : SerializableBase<GetPageImagesResponseData>
    {
        /// <summary>
        /// The list of pages base64 encoded image and json pairs
        /// </summary>
        public IEnumerable<string> Pages { get; set; }
    }
}
