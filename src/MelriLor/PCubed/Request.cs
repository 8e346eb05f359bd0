using System;
using System.Collections.Generic;

namespace MelriLor.PCubed
{
    /// <summary>
    /// Server error codes, as the server sends them in {"error": {"code", "message"}}. None,
    /// NoError and Success are one value under three names.
    /// </summary>
    public enum Error
    {
        None = 0,
        NoError = None,
        Success = None,
        Unknown = 1,
        PCubedTimeOut = 2,
        InvalidRequest = 3,
        InvalidHash = 4,
        InvalidSession = 5,
        UserNotFound = 6,
        InvalidFacebookToken = 7,
        InvalidGoogleToken = 8,
        InvalidToken = 9,
        NotFound = 10
    }

    public enum NetworkLogLevel
    {
        Off,
        Basic,
        Full
    }

    public interface IRequestManager
    {
        void SendRequest(Request r);
        void SetLanguageAcceptHeader(string content);
    }

    public interface IRequestErrorHandler
    {
        void HandleErrors(Request request);
    }

    /// <summary>
    /// The outcome of a request: the server's error code, the transport's error text and the
    /// HTTP status read from the STATUS header.
    /// </summary>
    public class RequestStatus
    {
        public Error PCubedError { get; private set; }
        public string Message { get; private set; }
        public string WWWError { get; private set; }
        public int HttpStatusCode { get; private set; }

        public RequestStatus(Error error, string message)
        {
            PCubedError = error;
            Message = message;
        }

        /// <summary>
        /// From the server's error object; a code the client does not know is Unknown.
        /// </summary>
        public RequestStatus(IDictionary<string, object> errorInfo)
        {
            long code;
            string message;
            PCubedError = errorInfo.TryGetTypedValue("code", out code) && Enum.IsDefined(typeof(Error), (int)code) ? (Error)code : Error.Unknown;
            Message = errorInfo.TryGetTypedValue("message", out message) ? message : string.Empty;
        }

        /// <summary>
        /// From the transport's error text, such as "404 Not Found" or a connection failure.
        /// </summary>
        public RequestStatus(string wwwError)
        {
            PCubedError = Error.Unknown;
            WWWError = wwwError;
            Message = wwwError;
            int code;
            if (wwwError != null && wwwError.Length >= 3 && int.TryParse(wwwError.Substring(0, 3), out code))
            {
                HttpStatusCode = code;
            }
        }

        /// <summary>
        /// Reads the code of a status line such as "HTTP/1.1 200 OK"; a status outside 2xx turns a
        /// success into Unknown.
        /// </summary>
        public void SetStatusFromHeader(string headerValue)
        {
            var parts = (headerValue ?? string.Empty).Split(' ');
            int code;
            if (parts.Length > 1 && int.TryParse(parts[1], out code))
            {
                HttpStatusCode = code;
                if ((code < 200 || code > 299) && PCubedError == Error.None)
                {
                    PCubedError = Error.Unknown;
                    Message = headerValue;
                }
            }
        }

        public bool IsSuccessful
        {
            get { return PCubedError == Error.None && WWWError == null; }
        }

        public override string ToString()
        {
            return string.Format("[RequestStatus: {0} {1} {2}]", PCubedError, HttpStatusCode, Message);
        }
    }

    /// <summary>
    /// One call to the server: its URL, its arguments and, once complete, its status and answer.
    /// </summary>
    public class Request
    {
        Action<Request> m_onComplete;
        float m_beginTime;
        Dictionary<string, object> m_requestData = new Dictionary<string, object>();

        public Request(string url) : this(url, null, null)
        {
        }

        public Request(string url, User user) : this(url, user, null)
        {
        }

        public Request(string url, User user, Action<Request> onComplete)
        {
            URL = url;
            User = user;
            m_onComplete = onComplete;
            RequiresSession = true;
            VerifyMessage = true;
        }

        public string URL { get; private set; }
        public User User { get; private set; }
        public bool RequiresSession { get; set; }
        public bool VerifyMessage { get; set; }
        public IDictionary<string, object> RequestData { get { return m_requestData; } }
        public RequestStatus Status { get; private set; }
        public IDictionary<string, object> ResponseData { get; private set; }
        public bool IsComplete { get; private set; }

        public bool IsSuccessful
        {
            get { return IsComplete && Status != null && Status.IsSuccessful; }
        }

        /// <summary>
        /// Seconds since Begin; 0 before it.
        /// </summary>
        public float RunTime
        {
            get { return m_beginTime > 0 ? UnityEngine.Time.realtimeSinceStartup - m_beginTime : 0; }
        }

        public void SetArgument(string key, object value)
        {
            m_requestData[key] = value;
        }

        public void SetCompleteCallback(Action<Request> onComplete)
        {
            m_onComplete = onComplete;
        }

        public void Begin()
        {
            m_beginTime = Math.Max(UnityEngine.Time.realtimeSinceStartup, float.Epsilon);
        }

        public void Complete(RequestStatus status, IDictionary<string, object> response, bool log)
        {
            Status = status;
            ResponseData = response ?? new Dictionary<string, object>();
            IsComplete = true;
            if (log)
            {
                Core.Log.Info(string.Format("Request {0} completed: {1}", URL, status));
            }
            if (m_onComplete != null)
            {
                m_onComplete(this);
            }
        }
    }
}
