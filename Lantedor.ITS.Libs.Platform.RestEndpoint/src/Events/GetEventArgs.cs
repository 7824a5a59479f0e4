/*
 * GET event data: the endpoint name and parsed request parameters are fixed at construction, while
 * the response code, description, data and MIME type are settable outputs for handlers, defaulting
 * to 200 OK and empty strings.
 */
using System;
using System.Collections.Specialized;
using System.Net;

namespace Lantedor.ITS.Libs.Platform.RestEndpoint.Events
{
    public class GetEventArgs : EventArgs
    {
        public string EndPoint { get;}

        public NameValueCollection RequestParameters { get; }

        public HttpStatusCode ResponseCode { get; set; } = HttpStatusCode.OK;

        public string ResponseCodeDescription { get; set; } = string.Empty;

        public string ResponseData { get; set; } = string.Empty;

        public string ResponseDataMimeType { get; set; } = string.Empty;

        public GetEventArgs(string endpoint, NameValueCollection requestParameters)
        {
            EndPoint = endpoint;
            RequestParameters = requestParameters;
        }
    
    }
}
