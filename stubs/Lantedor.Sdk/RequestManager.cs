// Stand-in for the platform SDK (Lantedor.Sdk): carries requests between plug-ins and clients.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Lantedor.Sdk
{
    /// <summary>
    /// Routes a request to the handler that the recipient role registered for the request's type
    /// and returns that handler's response. As the platform carries them between processes, the
    /// request and the response travel as text (JSON): each side gets its own copy, read into the
    /// type it asks for. A handler's exception reaches the sender.
    /// </summary>
    public class RequestManager
    {
        private readonly ConcurrentDictionary<string, Func<string, string>> m_handlers =
            new ConcurrentDictionary<string, Func<string, string>>();

        internal RequestManager()
        {
        }

        /// <summary>
        /// The role recipient answers requests of type TRequest with handler; a later
        /// registration for the same role and type replaces the earlier one.
        /// </summary>
        public void AddRequestHandler<TRequest, TResponse>(Guid recipient, Func<TRequest, TResponse> handler)
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));

            m_handlers[Key(recipient, typeof(TRequest))] =
                text => JsonConvert.SerializeObject(handler(JsonConvert.DeserializeObject<TRequest>(text)));
        }

        /// <summary>
        /// The role no longer answers requests of type TRequest.
        /// </summary>
        public void RemoveRequestHandler<TRequest>(Guid recipient)
        {
            m_handlers.TryRemove(Key(recipient, typeof(TRequest)), out _);
        }

        public TResponse SendRequest<TRequest, TResponse>(Guid recipient, TRequest request)
        {
            return JsonConvert.DeserializeObject<TResponse>(Carry(recipient, request));
        }

        /// <summary>
        /// The request runs on a pool thread; callback gets the result to hand to EndSendRequest.
        /// </summary>
        public IAsyncResult BeginSendRequest(Guid recipient, object request, AsyncCallback callback, object state)
        {
            var task = Task.Factory.StartNew(_ => Carry(recipient, request), state);
            if (callback != null)
                task.ContinueWith(t => callback(t));
            return task;
        }

        /// <summary>
        /// The sender's timeout travels with the request; the stand-in does not cut a request
        /// short, the sender's own wait bounds it.
        /// </summary>
        public IAsyncResult BeginSendRequest(Guid recipient, object request, TimeSpan timeout, AsyncCallback callback, object state)
        {
            return BeginSendRequest(recipient, request, callback, state);
        }

        /// <summary>
        /// Waits for the response; throws what the send or the handler threw.
        /// </summary>
        public TResponse EndSendRequest<TResponse>(IAsyncResult asyncResult)
        {
            var text = ((Task<string>)asyncResult).GetAwaiter().GetResult();
            return JsonConvert.DeserializeObject<TResponse>(text);
        }

        private string Carry(Guid recipient, object request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            if (!m_handlers.TryGetValue(Key(recipient, request.GetType()), out var handler))
                throw new InvalidOperationException($"Role {recipient} has no handler for {request.GetType().FullName}.");

            return handler(JsonConvert.SerializeObject(request));
        }

        private static string Key(Guid recipient, Type requestType)
        {
            return recipient + "/" + requestType.FullName;
        }
    }
}
