/*
 * Sends requests as JSON POST bodies through Unity's WWW and polls them until they finish.
 * SendRequest wraps the request data with the app version, a random nonce, the session ID, the app
 * key and an optional hash, starts the WWW and records the pair in m_activeRequests.
 * UpdateRequests has to be called repeatedly. On each call it removes every pair whose response
 * arrived, errored or ran past RequestTimeout, after building a RequestStatus, completing the
 * Request and passing it to the error handler. WWWDownloader is a separate MonoBehaviour that runs
 * WWW downloads as coroutines and calls back with a caller-supplied context.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MelriLor.PCubed
{
    public class WWWDownloader : MonoBehaviour
    {
        /// <summary>
        /// URLs ending in ".unity3d" (in any case) go through Unity's cache, keyed by URL and
        /// version and checked against the CRC; all other URLs are downloaded directly. The WWW is
        /// returned at once, and the callback runs later.
        /// </summary>
        public WWW DownloadPayload(Services.PayloadDescription payloadDescription, object context, Action<object, WWW> onDownloadFinished)
        {
            WWW www = null;

            if (payloadDescription.URL.EndsWith(".unity3d", StringComparison.InvariantCultureIgnoreCase))
            {
                www = WWW.LoadFromCacheOrDownload(
                    payloadDescription.URL,
                    payloadDescription.Version,
                    payloadDescription.CRC);
            }
            else
            {
                www = new WWW(payloadDescription.URL);
            }

            StartCoroutine(DoWWWDownload(
                www,
                context,
                onDownloadFinished));

            return www;
        }

        public void DownloadWWW(WWW www, object context, Action<object, WWW> onDownloadFinished)
        {
            StartCoroutine(DoWWWDownload(www, context, onDownloadFinished));
        }

        public System.Collections.IEnumerator DoWWWDownload(WWW www, object context, Action<object, WWW> onDownloadFinished)
        {
            yield return www;

            if (onDownloadFinished != null)
            {
                onDownloadFinished(context, www);
            }
            
        }
    }

    public class WWWRequestManager : IRequestManager
    {
        const string c_statusHeaderKey = "STATUS";
        const string c_acceptLanguageHeaderKey = "Accept-Language";

        ConnectionConfig m_connectionConfig;
        HashAlgorithm m_hasher;
        IRequestErrorHandler m_errorHandler;
        /// <summary>
        /// A cryptographic generator supplies the bytes of each request nonce.
        /// </summary>
        RandomNumberGenerator m_random = RandomNumberGenerator.Create();

        List<KeyValuePair<Request,WWW>> m_activeRequests = new List<KeyValuePair<Request,WWW>>();

        /// <summary>
        /// The delegate is stored once so that each UpdateRequests call reuses it instead of
        /// converting the method group again.
        /// </summary>
        Predicate<KeyValuePair<Request,WWW>> m_completionCheckAndProcessPredicate;

        public WWWRequestManager(ConnectionConfig config, HashAlgorithm hashingAlgo, IRequestErrorHandler errorHandler)
        {
            LogLevel = NetworkLogLevel.Off;
            m_connectionConfig = config;
            m_hasher = hashingAlgo;
            m_errorHandler = errorHandler;
            m_completionCheckAndProcessPredicate = ProcessPossiblyCompletedResponse;
        }

        /// <summary>
        /// The dictionary is static, so SetLanguageAcceptHeader on any manager changes the headers
        /// of every later request from all managers.
        /// </summary>
        static Dictionary<string, string> s_headers = new Dictionary<string, string>()
        {
            { "content-type", "application/json" } 
        };

        public NetworkLogLevel LogLevel { get; set; }

        public bool IsReady
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// RequestTimeout is 0 unless set, so a request that has not finished is timed out at the
        /// first update where its RunTime is above 0.
        /// </summary>
        public float RequestTimeout { get; set; }
        
        public void SendRequest(Request r)
        {
            var json = Core.JSON.Serialise(BuildRequestDataDict(r), false, true);
            // The request path is appended to the server URL, so "/blob/get" becomes ServerURL
            // followed by "/blob/get".
            var url = m_connectionConfig.ServerURL + r.URL;

            var www = new WWW( url, Encoding.UTF8.GetBytes(json), s_headers);

            m_activeRequests.Add(new KeyValuePair<Request, WWW>(r, www));
            r.Begin();

            if (LogLevel > NetworkLogLevel.Off)
            {
                Core.Log.Info(string.Format("WWWRequestManager Sending Request: {0}", url));
                if (LogLevel == NetworkLogLevel.Full)
                {
                    Core.Log.Debug(string.Format("JSON Request: {0}", json));
                }
            }
        }

        // Update any pending requests
        public void UpdateRequests()
        {
            // RemoveAll calls the predicate on each pair. Pairs for which it returns true have
            // already been completed and are dropped.
            m_activeRequests.RemoveAll(m_completionCheckAndProcessPredicate);
        }

        /// <summary>
        /// A null or empty value removes the Accept-Language header; any other value adds it or
        /// overwrites it.
        /// </summary>
        public void SetLanguageAcceptHeader(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                if (s_headers.ContainsKey(c_acceptLanguageHeaderKey))
                {
                    s_headers.Remove(c_acceptLanguageHeaderKey);
                }
            }
            else
            {
                s_headers[c_acceptLanguageHeaderKey] = content;
            }
        }

        string GetAppVersion()
        {
            var appVersion = Core.Parameters.AppVersion;
            // Sends "1.0" when the app version parameter is unknown.
            return appVersion == Core.Parameters.UnknownParamString ? "1.0" : appVersion;
        }

        Dictionary<string, object> BuildRequestDataDict(Request r)
        {
            // The request data is copied so the fields added below do not change r.RequestData.
            var data = new Dictionary<string,object>(r.RequestData);
            data["app_version"] = GetAppVersion();
            // 32 random bytes become 64 lowercase hex characters.
            data["nonce"] = CreateRandomNonce(32);
            // A session-requiring request with no user is still sent; only an error is logged.
            if (r.User == null && r.RequiresSession)
            {
                Core.Log.Error("A request has been created with no user, but requires session is set to True. This request will likely fail");
            }
            if (r.User != null)
            {
                data["session_id"] = r.User.SessionID;
            }

            // The body takes the shape {"msg": request fields plus app_version, nonce and
            // session_id, "key": AppKey}, with "hash" added when verification is on.
            var dataTree = new Dictionary<string,object>(){ {"msg", data}, {"key", m_connectionConfig.AppKey}};
            if (r.VerifyMessage)
            {
                // The hash covers only the msg dictionary, so the app key and the hash itself sit
                // outside what is hashed.
                dataTree["hash"] = CreateHash(data);
            }
            return dataTree;
        }

        string CreateHash(Dictionary<string,object> message)
        {
            var str = Core.JSON.Serialise(message, false, true);
            var strBytes = Encoding.UTF8.GetBytes(str);

            // Each digest byte is formatted as two uppercase hex digits and then lowercased, so
            // 0xAB becomes "ab", and a 20-byte digest gives 40 characters.
            byte[] hash = m_hasher.ComputeHash(strBytes);
            string hashString = string.Empty;
            for (int i=0; i<hash.Length; i++ )
            {
                hashString += string.Format("{0:X2}", hash[i]);
            }

            return hashString.ToLower();
        }

        string CreateRandomNonce(int length)
        {
            byte[] data = new byte[length];
            m_random.GetBytes(data);
            string nonceString = string.Empty;
            for (int i=0; i<length; i++ )
            {
                nonceString += string.Format("{0:X2}", data[i]);
            }
            return nonceString.ToLower();
        }

        /// <summary>
        /// Returns true once the request has been completed, so the RemoveAll call in
        /// UpdateRequests drops the pair; returns false to keep polling it.
        /// </summary>
        bool ProcessPossiblyCompletedResponse(KeyValuePair<Request,WWW> kvp)
        {
            var request = kvp.Key;
            var www = kvp.Value;

            bool hasError = !string.IsNullOrEmpty(www.error);

            // An error counts as completion even when isDone is still false.
            bool isComplete = www.isDone || hasError;
            // A request that finished is treated as complete even if its run time also passed the
            // timeout, because the timeout status applies only when it has not finished.
            bool hasFailedFromTimeout = request.RunTime > RequestTimeout;

            if (isComplete || hasFailedFromTimeout)
            {
                IDictionary<string, object> parsedResponse = null;
                RequestStatus status = null;
                

                if (!isComplete && hasFailedFromTimeout)
                {
                    status = new RequestStatus(Error.PCubedTimeOut, "Timed out PCubed side");
                }
                else if (!hasError)
                {
                    // A successful body that is no JSON object, or holds an "error" object, turns
                    // the HTTP success into a request failure.
                    parsedResponse = Core.JSON.Deserialise(www.text) as IDictionary<string,object>;

                    if (parsedResponse == null)
                    {
                        status = new RequestStatus(Error.Unknown, "Response is not a JSON object");
                    }
                    else if (parsedResponse.ContainsKey("error"))
                    {
                        // If "error" is not a dictionary, errInfo is null and is passed on as
                        // null.
                        var errInfo = parsedResponse["error"] as IDictionary<string, object>;
                        status = new RequestStatus(errInfo);
                    }
                    else
                    {
                        status = new RequestStatus(Error.None, string.Empty);
                    }
                }
                else
                {
                    // On a transport error, the status comes from the error text, and
                    // parsedResponse stays null.
                    status = new RequestStatus(www.error);
                }

                // Parse status and add human readable status
                string wwwStatusText;
                // The STATUS response header is read only after a transport-level success; for
                // timeouts and errors, the response headers are not touched.
                if (isComplete && !hasError && www.responseHeaders.TryGetValue(c_statusHeaderKey, out wwwStatusText))
                {
                    status.SetStatusFromHeader(wwwStatusText);
                }

                if (LogLevel > NetworkLogLevel.Off)
                {
                    Core.Log.Info(string.Format("WWWRequestManager Response Received: {0}, Time: {1}", www.url, request.RunTime));
                    if (isComplete && hasError)
                    {
                        Core.Log.Info(string.Format("Error: {0}", www.error));
                    }
                    if (isComplete && LogLevel == NetworkLogLevel.Full && !hasError)
                    {
                        Core.Log.Info(string.Format("JSON Response: {0}", www.text));
                    }
                }

                // parsedResponse is null after a timeout, a transport error or a body that is not
                // a JSON object.
                request.Complete(status, parsedResponse, LogLevel > NetworkLogLevel.Off);

                // The error handler runs after Complete, so it sees the final status of the
                // request.
                if ( m_errorHandler != null )
                {
                    m_errorHandler.HandleErrors( request );
                }

                // Only a timed-out WWW is disposed here; WWWs that finished are left alone.
                if (!isComplete && hasFailedFromTimeout)
                {
                    // We need to dispose of the www here in the case of a timeout
                    // otherwise it will just hang around indefinitely... we know it's complete now
                    www.Dispose();
                }

                return true;
            }

            return false;
        }
    }
}
