using System;

namespace ITSCommon.Communication.Base
{
    /// <summary>
    /// A response to a request. A new response has failed with no details, which the client reads
    /// as a timeout; the Create methods give a success or an error.
    /// </summary>
    public class ResponseBase<TResp>
        where TResp : ResponseBase<TResp>, new()
    {
        public bool Success { get; set; }

        public string ErrorDetails { get; set; }

        public static TResp CreateSuccess()
        {
            return new TResp { Success = true };
        }

        public static TResp CreateError(string errorDetails)
        {
            return new TResp { Success = false, ErrorDetails = errorDetails };
        }

        /// <summary>
        /// Carries the exception's own message; inner exceptions are left out.
        /// </summary>
        public static TResp CreateError(Exception exception)
        {
            return CreateError(exception.Message);
        }
    }

    /// <summary>
    /// A response that carries data. CreateSuccess() without data leaves Data null.
    /// </summary>
    public class ResponseBase<TData, TResp> : ResponseBase<TResp>
        where TResp : ResponseBase<TData, TResp>, new()
    {
        public TData Data { get; set; }

        public static TResp CreateSuccess(TData data)
        {
            var response = CreateSuccess();
            response.Data = data;
            return response;
        }
    }
}
