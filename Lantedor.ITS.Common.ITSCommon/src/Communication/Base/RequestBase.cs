namespace ITSCommon.Communication.Base
{
    /// <summary>
    /// A request sent through the platform's request manager, carrying its data in Data. TReq is
    /// the request class itself, so Create hands back that class. Data is public and settable, so
    /// the request survives the request manager's serialization.
    /// </summary>
    public class RequestBase<TData, TReq>
        where TReq : RequestBase<TData, TReq>, new()
    {
        public TData Data { get; set; }

        public static TReq Create(TData data)
        {
            return new TReq { Data = data };
        }
    }
}
