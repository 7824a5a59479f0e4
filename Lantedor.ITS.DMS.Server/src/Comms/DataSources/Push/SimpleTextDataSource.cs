/*
 * Serves simple-text placeholders over an injected REST endpoint as a push data source. The
 * constructor attaches GET, POST, error and auth-failure handlers to the endpoint. GET returns one
 * placeholder from the current plugin configuration as JSON. POST edits the placeholder's content,
 * stores the changed configuration and hands it to the simple text manager. Startup and Shutdown
 * share a lock and the _startupOk flag, so the endpoint is stopped only after a successful start.
 * Dispose detaches the handlers and disposes the endpoint.
 */
using System;
using System.Net;

using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.ITS.DMS.Common.DataSources;
using Lantedor.ITS.DMS.Server.Composition;
using Lantedor.ITS.DMS.Server.Contracts;
using Lantedor.ITS.Libs.Platform.RestEndpoint;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Contracts;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Events;

using Newtonsoft.Json;

using ErrorEventArgs = Lantedor.ITS.Libs.Platform.RestEndpoint.Events.ErrorEventArgs;

namespace Lantedor.ITS.DMS.Server.Comms.DataSources.Push
{
    public class SimpleTextDataSource : PushDataSource, IDisposable
    {
        private static readonly global::Common.Logging.ILog Logger = global::Common.Logging.LogManager.GetLogger(typeof(SimpleTextDataSource));

        private IEndpoint _endpoint;
        private readonly object _lock = new object();
        private IPluginStateHelper _pluginStateHelper;
        private ISimpleTextManager _simpleTextManager;
        /// <summary>
        /// Startup sets this flag and a failure clears it; StartupOk reports it, and Shutdown
        /// checks it before stopping the endpoint.
        /// </summary>
        private bool _startupOk;
        private string _startupError = string.Empty;

        public override string StartupErrorMsg => _startupError;
        public override bool StartupOk => _startupOk;

        public SimpleTextDataSource(SimpleTextDataSourceConfig config, IEndpoint endpoint)
            : base(config)
        {
            _endpoint = endpoint;
            // Both collaborators are resolved from the IoC container here, so they must be
            // registered before a data source is built.
            _pluginStateHelper = IoC.GetInstance<IPluginStateHelper>();
            _simpleTextManager = IoC.GetInstance<ISimpleTextManager>();
            _endpoint.AuthFailure += OnAuthFailure;
            _endpoint.Error += OnError;
            _endpoint.Post += OnPost;
            _endpoint.Get += OnGet;
        }

        public void Dispose()
        {
            // The handlers are detached before the endpoint is disposed. The endpoint is then cast
            // to IDisposable, so it must implement that interface or the cast throws.
            _endpoint.AuthFailure -= OnAuthFailure;
            _endpoint.Error -= OnError;
            _endpoint.Post -= OnPost;
            _endpoint.Get -= OnGet;
            ((IDisposable)_endpoint).Dispose();
        }

        private void OnAuthFailure(object sender, NotAuthorizedEventArgs e)
        {
            Logger.Warn($"Authentication failure on {e.Path} for user '{e.UserName}'");
        }

        private void OnError(object sender, ErrorEventArgs e)
        {
            string msg = $"Error from http listener: {e.Error}";
            if (e.OptionalException != null)
            {
                msg += $", {e.OptionalException}";
            }

            Logger.Error(msg);
        }

        private void OnGet(object sender, GetEventArgs e)
        {
            Logger.Debug($"Received GET to {e.EndPoint}");

            // A missing placeholderId gives null here, and Guid.Parse then throws. The catch below
            // turns that, or a malformed id, into a 400 carrying the exception message.
            string placeholderIdStr = e.RequestParameters.Get("placeholderId");

            var pluginConfig = _pluginStateHelper.GetConfig();

            try
            {
                var placeholderId = Guid.Parse(placeholderIdStr);

                var simpleText = pluginConfig.GetSimpleTextPlaceholder(placeholderId);
                // An id that parses but names no placeholder also yields 400, with no description,
                // and this return skips the mime type assignment at the end.
                if ( simpleText == null )
                {
                    e.ResponseCode = HttpStatusCode.BadRequest;
                    return;
                }

                e.ResponseData = JsonConvert.SerializeObject(simpleText);
            }
            catch (Exception err)
            {
                e.ResponseCodeDescription = err.Message ?? "";
                e.ResponseCode = HttpStatusCode.BadRequest;
            }
            
            // This line runs both on success and after a caught exception.
            e.ResponseDataMimeType = "text/plain";
        }

        private void OnPost(object sender, PostEventArgs e)
        {
            Logger.Debug($"Received POST to {e.EndPoint}");

            string placeholderIdStr = e.RequestParameters.Get("placeholderId");
            // content is passed on as received, including null when the parameter is absent.
            string content = e.RequestParameters.Get("content");

            var pluginConfig = _pluginStateHelper.GetConfig();

            try
            {
                var placeholderId = Guid.Parse(placeholderIdStr);
                
                var simpleText = pluginConfig.GetSimpleTextPlaceholder(placeholderId);
                if ( simpleText == null )
                {
                    e.ResponseCode = HttpStatusCode.BadRequest;
                    return;
                }
                
                // The configuration is edited first, then persisted through SetConfig, then pushed
                // to the simple text manager. The response re-reads the placeholder so it reflects
                // the new content.
                pluginConfig.EditSimpleText(placeholderId, content);
                _pluginStateHelper.SetConfig(pluginConfig);
                _simpleTextManager.UpdateConfiguration(pluginConfig);

                e.ResponseData = JsonConvert.SerializeObject(pluginConfig.GetSimpleTextPlaceholder(placeholderId));
                    
            }
            catch (Exception err)
            {
                e.ResponseCodeDescription = err.Message ?? "";
                e.ResponseCode = HttpStatusCode.BadRequest;
            }
            
            e.ResponseDataMimeType = "text/plain";
        }

        public override void Shutdown()
        {
            lock (_lock)
            {
                // Stop is skipped when Startup failed or never ran.
                if (_startupOk && _endpoint != null)
                {
                    _endpoint.Stop();
                }
            }
        }

        public override void Startup()
        {
            lock (_lock)
            {
                try
                {
                    _endpoint.Start();
                    _startupOk = true;
                }
                catch (Exception e)
                {
                    // The failure is logged with the full exception. StartupError then records
                    // "message: " plus the exception text, which StartupErrorMsg returns.
                    _startupOk = false;
                    string msg = $"Error starting rest endpoint for data source {Config.DataSourceName}";
                    Logger.Error(msg, e);
                    StartupError("message: " + e.Message);
                }
            }
        }

        private void StartupError(string error)
        {
            _startupError = error;
            _startupOk = false;
            Logger.Error(_startupError);
        }
    }
}
