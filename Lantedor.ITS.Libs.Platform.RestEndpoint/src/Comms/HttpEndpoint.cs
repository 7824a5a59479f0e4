/*
 * Turns each request from a listener into an authorization check, then a GET or POST event whose
 * handlers fill in the response fields of the event arguments. The endpoint then writes that
 * status and body back. Unauthorized requests get 401 and raise AuthFailure, invalid POSTs get
 * 400, and other methods get 405. Handling failures and the listener's own errors both surface
 * through Error.
 */
using System;
using System.IO;
using System.Net;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Contracts;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Events;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Helpers;
using ErrorEventArgs = Lantedor.ITS.Libs.Platform.RestEndpoint.Events.ErrorEventArgs;

namespace Lantedor.ITS.Libs.Platform.RestEndpoint.Comms
{
    /// <summary>
    /// Dispatches the requests of an <see cref="IRequestListener"/> to the Get and Post events.
    /// </summary>
    public class HttpEndpoint : IEndpoint
    {
        private readonly IRequestListener _listener;
        private readonly bool _requireAuth;

        public event EventHandler<PostEventArgs> Post;
        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<NotAuthorizedEventArgs> AuthFailure;
        public event EventHandler<GetEventArgs> Get;

        public IEndpointUserAuthenticator UserAuthenticator { get; set; }

        public HttpEndpoint(IRequestListener listener, bool requireAuth)
        {
            _listener = listener;
            _requireAuth = requireAuth;

            _listener.RequestReceived += OnRequestReceived;
            _listener.Error += OnListenerError;
        }

        public void Start()
        {
            _listener.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        public void Dispose()
        {
            // Handlers are removed first, so no request or error is dispatched while the listener
            // is being torn down.
            _listener.RequestReceived -= OnRequestReceived;
            _listener.Error -= OnListenerError;

            // A disposable listener is only disposed, not stopped first; HttpRequestListenerReader
            // stops itself inside Dispose.
            if (_listener is IDisposable disposable)
            {
                disposable.Dispose();
            }
            else
            {
                _listener.Stop();
            }
        }

        private void OnListenerError(object sender, ErrorEventArgs e)
        {
            Error?.Invoke(this, e);
        }

        private void OnRequestReceived(object sender, RequestEventArgs e)
        {
            var context = e.Context;
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath;

            try
            {
                if (!AuthenticationHelper.IsAuthorized(context, _requireAuth, UserAuthenticator))
                {
                    // The user name comes from the Basic Authorization header, and is empty when
                    // that header is missing or unreadable.
                    AuthFailure?.Invoke(this, new NotAuthorizedEventArgs(path, GetUserName(request)));
                    HttpListenerResponseHelper.CompleteResponse(response, HttpStatusCode.Unauthorized);
                    return;
                }

                // Methods are matched case-insensitively, so "get" is handled as GET; PUT or
                // DELETE, for example, falls through to 405.
                switch (request.HttpMethod.ToUpperInvariant())
                {
                    case "GET":
                        var getArgs = new GetEventArgs(path, HttpListenerRequestHelper.GetRequestParameters(request));
                        // Handlers answer by setting the code, description, data and MIME type on
                        // the args; with no handler attached, the args' own values are sent.
                        Get?.Invoke(this, getArgs);
                        SendResponse(response, getArgs.ResponseCode, getArgs.ResponseCodeDescription,
                            getArgs.ResponseData, getArgs.ResponseDataMimeType);
                        break;

                    case "POST":
                        var error = HttpListenerRequestHelper.ValidatePostRequest(request);
                        if (!string.IsNullOrEmpty(error))
                        {
                            // The validation message goes out with the 400, and no Post handler
                            // runs.
                            HttpListenerResponseHelper.CompleteResponse(response, HttpStatusCode.BadRequest, error);
                            return;
                        }

                        string body;
                        // The body is decoded with the request's own content encoding and read in
                        // full before handlers run, so handlers receive a string rather than a
                        // stream.
                        using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
                        {
                            body = reader.ReadToEnd();
                        }

                        var postArgs = new PostEventArgs(path, body, HttpListenerRequestHelper.GetRequestParameters(request));
                        Post?.Invoke(this, postArgs);
                        SendResponse(response, postArgs.ResponseCode, postArgs.ResponseCodeDescription,
                            postArgs.ResponseData, postArgs.ResponseDataMimeType);
                        break;

                    default:
                        HttpListenerResponseHelper.CompleteResponse(response, HttpStatusCode.MethodNotAllowed);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from handlers or from writing the response end here and are raised as
                // Error, instead of escaping into the listener's callback.
                Error?.Invoke(this, new ErrorEventArgs($"Failed to process {request.HttpMethod} {path}.", ex));
            }
        }

        private static void SendResponse(HttpListenerResponse response, HttpStatusCode code,
            string description, string data, string mimeType)
        {
            // The body write closes the response, so the status goes first.
            response.StatusCode = (int)code;
            // A blank description leaves the framework's default text for the status code.
            if (!string.IsNullOrWhiteSpace(description))
            {
                response.StatusDescription = description;
            }

            // A null body is sent as an empty string.
            HttpListenerResponseHelper.TrySendResponseData(response, data ?? string.Empty, mimeType);
            response.Close();
        }

        private static string GetUserName(HttpListenerRequest request)
        {
            try
            {
                // A missing header is parsed as an empty string, and any parse failure returns an
                // empty name instead of throwing.
                return AuthenticationHelper.ParseBasicAuthHeader(request.Headers["Authorization"] ?? string.Empty).UserName;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
