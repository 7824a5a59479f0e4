/*
 * Base for REST endpoints: each subclass gives its relative path and overrides the handlers for
 * the methods it supports. DoGet and DoPost forward incoming events to those handlers.
 */
using Lantedor.ITS.Libs.Platform.RestEndpoint.Events;
using System.Net;

namespace Lantedor.ITS.DMS.Server.RestApi
{
    public abstract class RestApiEndpoint
    {
        public abstract string RelativePath { get; }

        public void DoGet(object sender, GetEventArgs e)
        {
            this.HandleGet(sender, e);
        }

        public void DoPost(object sender, PostEventArgs e)
        {
            this.HandlePost(sender, e);
        }

        /// <summary>
        /// Unless overridden, a GET gets a plain text 405 Method Not Allowed response.
        /// </summary>
        public virtual void HandleGet(object sender, GetEventArgs e)
        {
        {
                e.ResponseDataMimeType = "text/plain";
                e.ResponseCode = HttpStatusCode.MethodNotAllowed;
                e.ResponseCodeDescription = "Method is not allowed";
            };
        }

        /// <summary>
        /// The same default applies to POST, so an endpoint that overrides only HandleGet rejects
        /// posts.
        /// </summary>
        public virtual void HandlePost(object sender, PostEventArgs e) {
        {
                e.ResponseDataMimeType = "text/plain";
                e.ResponseCode = HttpStatusCode.MethodNotAllowed;
                e.ResponseCodeDescription = "Method is not allowed";
            };
        }
    }
}
