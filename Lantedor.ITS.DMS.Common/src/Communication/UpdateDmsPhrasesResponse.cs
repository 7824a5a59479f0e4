/*
 * Response type for updating DMS phrases; its payload type declares no fields, so the reply adds
 * nothing beyond its generic base classes.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class UpdateDmsPhrasesResponse : ResponseBase<UpdateDmsPhrasesResponseData, UpdateDmsPhrasesResponse>
    {       
    }

    /// <summary>
    /// Message Sign Phrases Updated response class
    /// </summary>
    public class UpdateDmsPhrasesResponseData : SerializableBase<UpdateDmsPhrasesResponseData>
    {      
    }
}
