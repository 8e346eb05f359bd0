using System.Collections.Generic;

namespace MelriLor.PCubed
{
    /// <summary>
    /// The handle a service call returns. It completes when the service hands it the result; it
    /// is successful when complete and every request it was made from succeeded.
    /// </summary>
    public class AsyncPCubedOperation<T>
    {
        protected List<Request> m_requests = new List<Request>();

        public AsyncPCubedOperation(Request request)
        {
            if (request != null)
            {
                m_requests.Add(request);
            }
        }

        public bool IsComplete { get; private set; }

        public T Result { get; private set; }

        public bool IsSuccessful
        {
            get { return IsComplete && m_requests.TrueForAll(r => r.IsSuccessful); }
        }

        public void Complete(T result)
        {
            Result = result;
            IsComplete = true;
        }
    }

    /// <summary>
    /// An operation that more requests join before it completes.
    /// </summary>
    public class MultiPartAsyncPCubedOperation<T> : AsyncPCubedOperation<T>
    {
        public MultiPartAsyncPCubedOperation(Request request) : base(request)
        {
        }

        public void AddRequest(Request request)
        {
            m_requests.Add(request);
        }
    }
}
