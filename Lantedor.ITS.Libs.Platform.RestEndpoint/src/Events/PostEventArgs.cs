/*
 * POST event data: the endpoint name, raw body text and request parameters are fixed at
 * construction, and the response code, description, data and MIME type are settable outputs for
 * handlers, defaulting to 200 OK and empty strings so an untouched handler yields an empty
 * success.
 */
using System;
using System.Collections.Specialized;
using System.Net;

namespace Lantedor.ITS.Libs.Platform.RestEndpoint.Events
{
    public class PostEventArgs : EventArgs
    {
        public string Body { get; }

        public string EndPoint { get; }

        public NameValueCollection RequestParameters { get; }
        
        public HttpStatusCode ResponseCode { get; set; } = HttpStatusCode.OK;

        public string ResponseCodeDescription { get; set; } = string.Empty;

        public string ResponseData { get; set; } = string.Empty;

        public string ResponseDataMimeType { get; set; } = string.Empty;

        public PostEventArgs(string endpoint, 
            string body, 
            NameValueCollection requestParameters)
        {
            EndPoint = endpoint;
            Body = body;
            RequestParameters = requestParameters;
        }
    
    }
}
