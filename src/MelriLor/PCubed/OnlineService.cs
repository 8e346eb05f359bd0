using System;

namespace MelriLor.PCubed
{
    public interface IOnlineServiceManager
    {
        T GetService<T>() where T : OnlineService;
    }

    /// <summary>
    /// Base of the client services: each sends its requests through the request manager it is
    /// started with.
    /// </summary>
    public abstract class OnlineService
    {
        protected IRequestManager m_requestManager;

        public virtual void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
        {
            m_requestManager = requestManager;
        }

        protected virtual string ServiceURLName { get { return string.Empty; } }

        protected virtual string ServiceVersionString { get { return string.Empty; } }

        /// <summary>
        /// "/name/version/endpoint", the endpoint's own leading slash dropped.
        /// </summary>
        protected string GetServiceURL(string endpoint)
        {
            return string.Format("/{0}/{1}/{2}", ServiceURLName, ServiceVersionString, endpoint.TrimStart('/'));
        }
    }

    /// <summary>
    /// Where the services find the connection, each other and the payload downloader; set by
    /// PCubedManager.Connect.
    /// </summary>
    public static class CoreObjectManager
    {
        public static IRequestManager ServerConnection { get; internal set; }
        public static IOnlineServiceManager ServiceManager { get; internal set; }
        public static WWWDownloader Downloader { get; internal set; }
    }

    [Serializable]
    public class ConnectionConfig
    {
        public string ServerURL;
        public string AppKey;
    }
}
