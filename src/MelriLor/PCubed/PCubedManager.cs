/*
 * Connect builds one request manager and one instance of each service, publishes them through
 * CoreObjectManager and then starts the services. After that, Update drives the network poll, the
 * ready flag and the pending requests each frame. The manager is also the request manager's error
 * handler, and it turns engine pause events into Core.Application.ApplicationPaused.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using MelriLor.PCubed.Services;
using UnityEngine;

namespace MelriLor.PCubed
{
    /// <summary>
    /// Connects to the server: builds the request manager and every service, starts them, and
    /// polls the requests each frame. Ready once connected while the device is online;
    /// ReadyStateChanged reports each change, from the frame after Connect on.
    /// </summary>
    public class PCubedManager : MonoBehaviour, IOnlineServiceManager, IRequestErrorHandler
    {
        /// <summary>
        /// Both values are read only when Connect builds the request manager, so changing them
        /// afterwards has no effect on it.
        /// </summary>
        public float RequestTimeout = 30.0f;
        public NetworkLogLevel LogLevel = NetworkLogLevel.Off;

        WWWRequestManager m_requestManager;
        Dictionary<Type, OnlineService> m_services = new Dictionary<Type, OnlineService>();

        public event Action<PCubedManager, bool> ReadyStateChanged;

        public bool IsReady { get; private set; }

        public void Connect(ConnectionConfig config)
        {
            m_requestManager = new WWWRequestManager(config, SHA256.Create(), this) { RequestTimeout = RequestTimeout, LogLevel = LogLevel };
            Core.Links.Setup(config.ServerURL, config.AppKey);
            m_services.Clear();
            var services = new OnlineService[]
            {
                new UserService(), new TimeService(), new DeviceService(), new RemoteConfigService(),
                new PrivateUserStateService(), new PublicUserStateService(), new CloudSaveService(),
                new LeaderboardService(), new LimitedTimeEventService(), new MessagingService(),
                new Services.Deprecated.V1.MessagingService(), new RewardService(), new AWSServicesService(),
                new BlobService()
            };
            foreach (var service in services)
            {
                // Keyed by the exact class, so the two MessagingService classes sit side by side
                // and a lookup by a base type finds nothing.
                m_services[service.GetType()] = service;
            }
            // The registry and CoreObjectManager are filled before any Start runs, so a service
            // can look up another service or the connection from its own Start.
            CoreObjectManager.ServerConnection = m_requestManager;
            CoreObjectManager.ServiceManager = this;
            CoreObjectManager.Downloader = GetComponent<WWWDownloader>() ?? gameObject.AddComponent<WWWDownloader>();
            foreach (var service in services)
            {
                service.Start(m_requestManager, this);
            }
        }

        public T GetService<T>() where T : OnlineService
        {
            OnlineService service;
            return m_services.TryGetValue(typeof(T), out service) ? (T)service : null;
        }

        void Update()
        {
            Core.NetworkState.Poll();
            // Before Connect the request manager is null, so ready stays false and, since IsReady
            // also starts false, no event fires.
            bool ready = m_requestManager != null && m_requestManager.IsReady && Core.NetworkState.CurrentState == Core.ReachabilityState.Online;
            if (ready != IsReady)
            {
                IsReady = ready;
                if (ReadyStateChanged != null)
                {
                    ReadyStateChanged(this, ready);
                }
            }
            if (m_requestManager != null)
            {
                // Requests are advanced after the ready check, so a change of state is reported
                // before that frame's requests are processed.
                m_requestManager.UpdateRequests();
            }
        }

        void OnApplicationPause(bool paused)
        {
            Core.Application.SetPaused(paused);
        }

        public void HandleErrors(Request request)
        {
            if (!request.IsSuccessful)
            {
                Core.Log.Warning(string.Format("PCubed request {0} failed: {1}", request.URL, request.Status));
            }
        }
    }
}
