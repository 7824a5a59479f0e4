// Stand-in for the platform SDK (Lantedor.Sdk): a query the platform answers asynchronously.
using System;
using System.Threading.Tasks;

namespace Lantedor.Sdk.Queries
{
    public abstract class ReportQuery
    {
        /// <summary>
        /// The query runs on a pool thread; callback gets the result to hand to EndQuery.
        /// </summary>
        public IAsyncResult BeginQuery(AsyncCallback callback, object state)
        {
            var task = Task.Factory.StartNew(_ => Run(), state);
            if (callback != null)
                task.ContinueWith(t => callback(t));
            return task;
        }

        public QueryCompletedEventArgs EndQuery(IAsyncResult asyncResult)
        {
            return ((Task<QueryCompletedEventArgs>)asyncResult).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Runs the query on the calling thread.
        /// </summary>
        public QueryCompletedEventArgs Query()
        {
            return Run();
        }

        protected abstract QueryCompletedEventArgs Run();
    }
}
