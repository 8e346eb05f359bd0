/*
 * Keeps a name-keyed set of remote config resources, restoring it from key-value storage on Start
 * and replacing it from the /app_config/get response. RequestLatestConfig sends the cached
 * versions, OnConfigsRetrieved rebuilds and persists the set, and then the private
 * DownloadConfigPayloads starts each resource's payload download. CheckLoadedStateAndNotify runs
 * after every download and once more at the end, and completes the operation when no resource is
 * Pending. The two public entry points clear ConfigPayloadsLoaded first, because that flag also
 * gates completion so that each cycle reports only once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Object = System.Object;

using MelriLor.Core;
using MelriLor.Core.Storage;

namespace MelriLor.PCubed.Services
{
    public class RemoteConfigService : OnlineService
    {
        /// <summary>
        /// Storage key under which OnConfigsRetrieved writes the JSON array of resource data trees
        /// and LoadOfflineResources reads it back.
        /// </summary>
        private const String c_offlineResourcesKey = "pcub:rc:r";

        // params
        public int AppVersionForConfigs { get { return m_appVersionForConfigs; } set { m_appVersionForConfigs = value; } }
        /// <summary>
        /// Sent as app_version_num with every config request; stays 0 unless set before
        /// RequestLatestConfig.
        /// </summary>
        private int m_appVersionForConfigs = 0;
        
        // state
        private Dictionary<String, RemoteConfigResource> m_resources = new Dictionary<String, RemoteConfigResource>();

        /// <summary>
        /// Set only by CheckLoadedStateAndNotify when the cycle was started with online true, and
        /// cleared by RequestLatestConfig.
        /// </summary>
        private bool m_configUpdated = false;
        /// <summary>
        /// Also acts as a latch: once true, CheckLoadedStateAndNotify does nothing, so it must be
        /// cleared before a new download cycle or that cycle never completes its operation.
        /// </summary>
        private bool m_configPayloadsLoaded = false;

        public bool ConfigPayloadsLoaded { get { return m_configPayloadsLoaded; } }
        public bool ConfigLoadedFromServer { get { return m_configUpdated; } }
        public IDictionary<String, RemoteConfigResource> Resources { get { return m_resources; } }

        public RemoteConfigService() : base()
        {
        }

        public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
        {
            base.Start(requestManager, serviceManager);
            m_configPayloadsLoaded = false;
            // Restores the last persisted set synchronously, so resources are available before any
            // network request returns.
            LoadOfflineResources();
        }

        /// <summary>
        /// Returns null for an unknown name; a null name throws ArgumentNullException from
        /// Dictionary.TryGetValue.
        /// </summary>
        public RemoteConfigResource GetResource(String resourceName)
        {
            RemoteConfigResource res = null;
            if(!m_resources.TryGetValue(resourceName, out res))
            {
                res = null;
            }
            return (res);
        }

        /// <summary>
        /// Passes online = false, so ConfigLoadedFromServer stays false even when every payload
        /// loads. ConfigPayloadsLoaded is cleared first, as in RequestLatestConfig.
        /// </summary>
        public AsyncPCubedOperation<bool> DownloadConfigPayloads(Action<bool> onPayloadsRetrieved = null)
        {
            m_configPayloadsLoaded = false;
            // The operation has no request; it is completed by CheckLoadedStateAndNotify, possibly
            // before this method returns when no resource is Pending.
            AsyncPCubedOperation<bool> op = new AsyncPCubedOperation<bool>(null);
            DownloadConfigPayloads(false, op, onPayloadsRetrieved);
            return (op);
        }

        public AsyncPCubedOperation<bool> RequestLatestConfig(bool forceGetAll, Action<bool> onConfigsRetrieved = null)
        {
            m_configUpdated = false;
            m_configPayloadsLoaded = false;

            Request req = new Request("/app_config/get");
            req.RequiresSession = false;

            req.SetArgument("app_version_num", AppVersionForConfigs);
            req.SetArgument("platform", "android");

            // set the local composite versions
            if (!forceGetAll)
            {
                // Maps each cached resource name to its version, so an empty map is still sent
                // when nothing is cached; the argument is left out entirely when forceGetAll is
                // true.
                Dictionary<String, Object> resource_version_args = new Dictionary<string,object>();
                foreach (RemoteConfigResource c in m_resources.Values)
                {
                    resource_version_args[c.Name] = c.Version;
                }
                req.SetArgument("resource_versions", resource_version_args);
            }

            var op = new AsyncPCubedOperation<bool>(req);

            // The callback captures op so the same operation object is passed on to the payload
            // stage and completed there.
            req.SetCompleteCallback((request) =>
            {
                OnConfigsRetrieved(request, op, onConfigsRetrieved);
            });

            m_requestManager.SendRequest(req);
            return(op);
        }

        private void OnConfigsRetrieved(Request req, AsyncPCubedOperation<bool> retrievedOp, Action<bool> onConfigsRetrieved)
        {
            bool anyLoaded = false;
            IList<Object> resourceList;
            // A successful response with a resources list counts as loaded even when the list is
            // empty; the set then becomes empty and the payload stage completes at once with true.
            if (req.IsSuccessful && req.ResponseData.TryGetTypedValue<IList<Object>>("resources", out resourceList))
            {
                anyLoaded = true;
                Dictionary<String, RemoteConfigResource> resources = new Dictionary<String, RemoteConfigResource>();
                List<IDictionary<String, Object>> offlineResources = new List<IDictionary<string, object>>();

                for (int i = 0; i < resourceList.Count; ++i)
                {
                    IDictionary<String, Object> resourceData = resourceList[i] as IDictionary<String, Object>;
                    String resourceName = string.Empty;
                    if (resourceData != null && resourceData.TryGetTypedValue<String>("resource_name", out resourceName))
                    {
                        RemoteConfigResource res;
                        // Reusing the existing object for a known name means an object obtained
                        // earlier from GetResource is the same one kept in the new set.
                        if (!m_resources.TryGetValue(resourceName, out res))
                        {
                            res = new RemoteConfigResource();
                        }

                        // load from data tree - forcing reading of sub resources and binary data URLs
                        if (res.LoadFromDataTree(resourceData, true))
                        {
                            // Keyed by the loaded Name rather than resourceName; resources that
                            // fail to load are neither kept nor persisted, and resources missing
                            // from the response drop out of the set.
                            resources[res.Name] = res;
                            offlineResources.Add(res.ToDataTree());
                        }
                        else
                        {
                            MelriLor.Core.Debug.Break();
                        }
                    }
                }

                // Only successfully loaded resources are persisted, and the storage is flushed
                // before the in-memory swap so the next Start restores this same set.
                KeyValueStorage.SetValue(c_offlineResourcesKey, JSON.Serialise(offlineResources, false, false));
                KeyValueStorage.Flush();

                m_resources = resources;
            }

            if (anyLoaded)
            {
                // Passing online true means a finished payload stage also sets
                // ConfigLoadedFromServer.
                DownloadConfigPayloads(true, retrievedOp, onConfigsRetrieved);
            }
            else
            {
                // On a failed request or missing resources list, the cached set is left as it was
                // and both the operation and the callback get false.
                retrievedOp.Complete(false);
                if (onConfigsRetrieved != null)
                {
                    onConfigsRetrieved(false);
                }
            }
        }

        #region Private members
        private void DownloadConfigPayloads(bool online, AsyncPCubedOperation<bool> asyncOp, Action<bool> onPayloadsRetrieved = null)
        {
            // Iterates m_resources as it stands at the time of the call; every resource's
            // completion shares the same asyncOp and callback.
            foreach (RemoteConfigResource c in m_resources.Values)
            {
                c.DownloadPayload(false, (object context, WWW www) =>
                {
                    CheckLoadedStateAndNotify(online, asyncOp, onPayloadsRetrieved);
                });
            }

            // This final check covers a set with no Pending resource, where no download callback
            // would complete the operation; the latch stops a second completion if every callback
            // already ran.
            CheckLoadedStateAndNotify(online, asyncOp, onPayloadsRetrieved);
        }

        private void LoadOfflineResources()
        {
            // Cleared first, so a missing key or JSON that is not an array leaves an empty set.
            m_resources.Clear();
            String dataTreeStr = null;
            if (KeyValueStorage.TryGetValue(c_offlineResourcesKey, out dataTreeStr))
            {
                IList<Object> arr = JSON.Deserialise(dataTreeStr) as IList<Object>;

                if (arr != null)
                {
                    for (int i = 0; i < arr.Count; ++i)
                    {
                        IDictionary<String, Object> dataTree = arr[i] as IDictionary<String, Object>;
                        if (dataTree != null)
                        {
                            RemoteConfigResource res = new RemoteConfigResource();
                            if (res.LoadFromDataTree(dataTree, false))
                            {
                                m_resources[res.Name] = res;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Example: with two resources, one in Error and one neither Pending nor Error, finished
        /// and foundError are both true, so the operation and the callback receive false; if either
        /// were Pending nothing happens until a later call.
        /// </summary>
        private void CheckLoadedStateAndNotify(bool isOnline, AsyncPCubedOperation<bool> payloadsAsyncOp, Action<bool> onPayloadsRetrieved)
        {
            if(!m_configPayloadsLoaded)
            {
                bool finished = true;
                bool foundError = false;

                foreach(RemoteConfigResource c in m_resources.Values)
                {
                    finished = finished && c.PayloadLoadedState != RemoteConfigResource.PayloadState.Pending;
                    if (c.PayloadLoadedState == RemoteConfigResource.PayloadState.Error)
                    {
                        foundError = true;
                    }
                }

                if (finished)
                {
                    if (isOnline)
                    {
                        m_configUpdated = true;
                    }

                    m_configPayloadsLoaded = true;

                    if (payloadsAsyncOp != null)
                    {
                        payloadsAsyncOp.Complete(!foundError);
                    }

                    if (onPayloadsRetrieved != null)
                    {
                        onPayloadsRetrieved.Invoke(!foundError);
                    }
                }
            }
        }
        #endregion
    }
}
