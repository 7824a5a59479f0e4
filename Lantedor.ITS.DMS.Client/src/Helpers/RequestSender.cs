/*
 * Turns the engine's asynchronous request manager into blocking calls: BeginSendRequest starts a
 * request, its callback fills the response and signals an event, and the caller waits on that
 * event for up to the timeout. The plugin to address is either passed with each call or stored
 * earlier through SetPluginGuid, which the two-argument overload needs first. Errors from sending
 * or from the callback come back as error text on the response rather than as exceptions.
 */
using ITSCommon.Client.Contracts;
using ITSCommon.Communication.Base;
using System;
using System.Diagnostics;
using System.Threading;
using Lantedor.Sdk;
using Lantedor.Sdk.Diagnostics.Logging.Core;

namespace Lantedor.ITS.DMS.Client.Helpers
{
	public class RequestSender: IRequestHelper
	{
        #region Attributes

        private readonly IEngine m_engine;

		private readonly Logger m_logger;

        /// <summary>
        /// Starts as Guid.Empty, so the two-argument SendRequestSync returns an error response
        /// until SetPluginGuid is called.
        /// </summary>
        private Guid m_pluginGuid;
        #endregion Attributes

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="engine"></param>
        public RequestSender(IEngine engine)
        {
            m_logger = Logger.CreateClassLogger(typeof(RequestSender));
			m_engine = engine;
            m_pluginGuid = Guid.Empty;
        }

        /// <summary>
        /// Send Synchronous request 
        /// </summary>
        /// <typeparam name="TRequest">Type of the request.</typeparam>
        /// <typeparam name="TResponse">Expected response type .</typeparam>
        /// <param name="request">Request</param>
        /// <param name="timeout">After this time it will timeout</param>
        /// <returns></returns>
        public TResponse SendRequestSync<TRequest, TResponse>(Guid pluginGuid, TRequest request, int timeout)
            where TResponse : ResponseBase<TResponse>, new()
        {
            m_logger.TraceInformation($"Plugin Guid {pluginGuid}");
            if(pluginGuid == Guid.Empty)
            {
                // An empty plugin id returns an error response at once and nothing is sent.
                return ResponseBase<TResponse>.CreateError("Plugin Id was not set");
            }
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            var response = new TResponse();
            // The callback signals this in its finally block, so the wait ends on success and on
            // failure alike.
            AutoResetEvent waitToPreventTimeout = new AutoResetEvent(false);
            try
            {
                m_logger.TraceDebug($"Sending request ({typeof(TRequest)}).");

                // The same timeout bounds both the request manager, as a TimeSpan, and the local
                // wait below.
                m_engine.RequestManager.BeginSendRequest(pluginGuid, request, TimeSpan.FromMilliseconds(timeout),
                    ar =>
                    {
                        try
                        {
                            // The callback replaces the captured response variable, so the caller
                            // sees the server's response once the wait has ended.
                            response = m_engine.RequestManager.EndSendRequest<TResponse>(ar);
                            stopwatch.Stop();

                            m_logger.TraceDebug($"Received response ({typeof(TResponse)}) for request ({typeof(TRequest)}) in {stopwatch.ElapsedMilliseconds}ms.");
                        }
                        catch (Exception e)
                        {
                            m_logger.TraceError(e, $"Failed request ({typeof(TRequest)}).");
                            ConcatErrors(response, e);
                        }
                        finally
                        {
                            stopwatch.Stop();
                            waitToPreventTimeout.Set();
                        }
                    }, null);
                    // If the wait times out first, the method returns whatever response holds at
                    // that moment, which is the new TResponse unless the callback has already run.
                    waitToPreventTimeout.WaitOne(timeout);
            }
            catch (Exception e)
            {
                m_logger.TraceError(e, $"Error caught sending request ({typeof(TRequest)})");
                ConcatErrors(response, e);
            }

            return response;
        }

        /// <summary>
        /// Send Synchronous request 
        /// </summary>
        /// <typeparam name="TRequest">Type of the request.</typeparam>
        /// <typeparam name="TResponse">Expected response type .</typeparam>
        /// <param name="request">Request</param>
        /// <param name="timeout">After this time it will timeout</param>
        /// <returns></returns>
        public TResponse SendRequestSync<TRequest, TResponse>(TRequest request, int timeout)
            where TResponse : ResponseBase<TResponse>, new()
        {
            m_logger.TraceInformation($"Plugin Guid {m_pluginGuid}");
            if (m_pluginGuid == Guid.Empty)
            {
                return ResponseBase<TResponse>.CreateError("Plugin Id was not set");
            }
            return SendRequestSync<TRequest, TResponse>(m_pluginGuid, request, timeout);
        }

        /// <summary>
        /// Writes the exception message into ErrorDetails and appends the messages of up to ten
        /// inner exceptions, each after a space; e.g. outer "Timeout" with inner "Socket closed"
        /// gives "Timeout Socket closed".
        /// </summary>
        private static void ConcatErrors<TResponse>(TResponse response, Exception exception)
            where TResponse : ResponseBase<TResponse>, new()
        {
            response.ErrorDetails = exception.Message;

            var innerException = exception.InnerException;
            const int ExceptionDepth = 10;
            for (var i = 0; innerException != null && i < ExceptionDepth; innerException = innerException.InnerException, i++)
            {
                response.ErrorDetails += " " + innerException.Message;
            }
        }

        public void SetPluginGuid(Guid pluginGuid)
        {
            m_pluginGuid = pluginGuid;
            m_logger.TraceInformation($"Set plugin guid: {m_pluginGuid}");
        }
    }
}
