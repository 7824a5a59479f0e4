/*
 * Pairs a request that carries a SharedLibraryMsgs payload with a response whose data class has no
 * members. The request names neither a sign nor a user.
 */
namespace Lantedor.ITS.DMS.Common.Communication
{
    using Lantedor.ITS.DMS.Common.Dms;
    using ITSCommon.Communication.Base;
    using ITSCommon.Serialization;
    using System.Xml.Serialization;

    public class UpdateSharedLibraryRequest : RequestBase<UpdateSharedLibraryRequestData, UpdateSharedLibraryRequest>
    {
    }

    public class UpdateSharedLibraryRequestData : SerializableBase<UpdateSharedLibraryRequestData>
    {
        public SharedLibraryMsgs Library { get; set; }
    }

    /// <summary>
    /// The response data type is referenced as UpdateSharedLibraryReponseData, so any rename must
    /// change both declarations.
    /// </summary>
    public class UpdateSharedLibraryResponse : ResponseBase<UpdateSharedLibraryReponseData, UpdateSharedLibraryResponse>
    {
    }

    public class UpdateSharedLibraryReponseData : SerializableBase<UpdateSharedLibraryReponseData>
    {
    }
}
