/*
 * Keeps a cache of limited-time event descriptions keyed by event ID, saves it to key-value
 * storage, and calls the "event" v1 endpoints to refresh events, submit scores and fetch ranked
 * rewards. Start must run first, because it gets the user service and loads the stored cache. A
 * refresh splits the requested IDs into cached and uncached ones. Cached IDs first go through a
 * hash check, and any IDs whose hash changed join a second "ids/get" request on the same
 * multi-part operation. Each fetched event replaces its cache entry, and the whole cache is
 * written back to storage after every fetch and every purge.
 */
using System;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Core.Storage;


namespace MelriLor.PCubed.Services
{
    public class LimitedTimeEventService : OnlineService
    {
        /// <summary>
        /// Holds the parsed ranked-reward response together with the request status, so callers get
        /// one object whether or not the request succeeded.
        /// </summary>
        public class RankedRewardResult
        {
            public long Score { get; private set; }

            public long Rank { get; private set; }

            public short? Partition { get; private set; }

            public string ScoreMetaData { get; private set; }

            public Reward Reward { get; private set; }

            public RequestStatus RequestResult { get; private set; }

            /// <summary>
            /// Always returns an object that carries the status, even when dataTree is null or
            /// incomplete. Callers should check RequestResult and Reward for null, not the return
            /// value.
            /// </summary>
            public static RankedRewardResult CreateFromDataTree(IDictionary<string,object> dataTree, RequestStatus status)
            {	
                var result = new RankedRewardResult
                {
                    RequestResult = status
                };

                if (dataTree != null)
                {
                    long score;
                    long rank;
                    Dictionary<string, object> rewardNode;

                    // All three required keys must parse with these types. If any one fails, Score
                    // and Rank stay 0 and Reward stays null, even if earlier lookups filled their
                    // locals.
                    if (dataTree.TryGetTypedValue<long>("score", out score) &&
                        dataTree.TryGetTypedValue<long>("rank", out rank) &&
                        dataTree.TryGetTypedValue<Dictionary<string,object>>("reward", out rewardNode))
                    {
                        result.Score = score;
                        result.Rank = rank;
                        result.Reward = Reward.CreateFromDataTree(rewardNode);

                        // Partition and meta are optional and are read only when the required keys
                        // parsed. Either stays null when its key is absent or has another type.
                        short partition;
                        if (dataTree.TryGetTypedValue<short>("partition", out partition))
                            result.Partition = partition;

                        string scoreMetaData;
                        if (dataTree.TryGetTypedValue<string>("meta", out scoreMetaData))
                            result.ScoreMetaData = scoreMetaData;
                    }
                }

                return result;
            }
        }


        /// <summary>
        /// Storage key under which the whole cache is saved as a single dictionary of ID strings to
        /// JSON.
        /// </summary>
        private const string c_lteStorageKey="pcub.lte.all";


        /// <summary>
        /// Set in Start. Until then it is null, and SubmitScoreForEvent and GetRankedRewardData
        /// return null without sending a request.
        /// </summary>
        private UserService m_userService;

        /// <summary>
        /// The cache keyed by event ID. CurrentEvents returns this same dictionary, so a caller's
        /// changes alter the cache and are saved by the next store.
        /// </summary>
        private Dictionary<int, LimitedTimeEvent> m_events = new Dictionary<int, LimitedTimeEvent>();


        public LimitedTimeEventService ()
        {
        }

        protected override string ServiceURLName
        {
            get
            {
                return "event";
            }
        }

        protected override string ServiceVersionString
        {
            get
            {
                return "v1";
            }
        }

        public IDictionary<int, LimitedTimeEvent> CurrentEvents 
        {
            get
            {
                return m_events;
            }
        }

        /// <summary>
        /// Loads the stored cache here so that later refreshes can check cached events by hash
        /// instead of fetching them again.
        /// </summary>
        public override void Start (IRequestManager requestManager, IOnlineServiceManager serviceManager)
        {
            base.Start (requestManager, serviceManager);

            m_userService = serviceManager.GetService<UserService>();

            LoadEventsFromDisc();
        }

        /// <summary>
        /// IDs that are not cached are ignored by Remove. Storage is rewritten even if nothing was
        /// removed.
        /// </summary>
        public void PurgeEvents(List<int> eventIds)
        {
            foreach(int eventId in eventIds)
            {
                m_events.Remove(eventId);
            }

            StoreEventsOnDisc();
        }

        /// <summary>
        /// Returns false and purges nothing unless server time is reliable. Example: with 7 days
        /// grace and server time at day 30, the threshold is day 23. An event ending on day 22 is
        /// purged, and one ending exactly on day 23 is kept because the comparison is strict.
        /// </summary>
        public bool PurgeAllExpiredEvents(int withDaysGrace, HashSet<int> excluded=null)
        {
            TimeService timeService = CoreObjectManager.ServiceManager.GetService<TimeService>();

            if (timeService.ServerTimeReliability != TimeService.Reliability.TimeReliable)
                return false;

            // IDs are collected first and removed afterwards, because removing from m_events while
            // enumerating its Values would break the enumeration.
            List<int> toPurge = new List<int>();
            DateTime threshold = timeService.ComputedCurrentServerTime - TimeSpan.FromDays(withDaysGrace);

            foreach(LimitedTimeEvent lte in m_events.Values)
            {
                if (excluded != null && excluded.Contains(lte.ID))
                    continue;

                if (lte.EndTime < threshold)
                    toPurge.Add(lte.ID);
            }

            PurgeEvents(toPurge);

            return true;
        }

        /// <summary>
        /// Refreshes every event referenced by an inbox message with a positive EventID. It returns
        /// null when no messaging service exists. An ID shared by several messages is passed on
        /// once per message.
        /// </summary>
        public AsyncPCubedOperation<IEnumerable<LimitedTimeEvent>> RefreshInboxEvents(bool force = false, System.Action<IEnumerable<LimitedTimeEvent>> eventDataReceived = null)
        {
            MessagingService messagingService = CoreObjectManager.ServiceManager.GetService<MessagingService>();
            if (messagingService == null)
                return null;

            List<int> eventIds = new List<int>();

            foreach(Message message in messagingService.AllMessages)
            {
                if (message.EventID > 0)
                    eventIds.Add(message.EventID);
            }

            return RefreshEvents(eventIds, force, eventDataReceived);
        }

        /// <summary>
        /// Example: for IDs [1,2,3] with 1 and 3 cached and force false, [1,3] go to the hash check
        /// and [2] to the fetch list. With force true, every ID is fetched. If nothing is cached,
        /// the fetch request is sent directly, even for an empty ID list.
        /// </summary>
        public AsyncPCubedOperation<IEnumerable<LimitedTimeEvent>> RefreshEvents(IEnumerable<int> eventIds, bool force = false, System.Action<IEnumerable<LimitedTimeEvent>> eventDataReceived = null)
        {
            List<int> cachedEventIdsToCheck = new List<int>();
            List<int> uncachedEventIds = new List<int>();

            foreach(int id in eventIds)
            {
                if (m_events.ContainsKey(id) && !force)
                    cachedEventIdsToCheck.Add(id);
                else
                    uncachedEventIds.Add(id);
            }

            if (cachedEventIdsToCheck.Count > 0)
            {
                return DoCacheValidationCheck(cachedEventIdsToCheck, uncachedEventIds, eventDataReceived);
            }
            else
            {
                return DoActualEventRefresh(uncachedEventIds, null, null, eventDataReceived);
            }
        }

        /// <summary>
        /// Returns null and sends nothing when Start has not run or no user is authenticated. Score
        /// metadata is sent only when it is non-empty.
        /// </summary>
        public AsyncPCubedOperation<LeaderboardSubmitResult> SubmitScoreForEvent(LimitedTimeEvent limitedTimeEvent, long score, string scoreMetaData = null, System.Action<LeaderboardSubmitResult> callback = null)
        {
            if (m_userService == null || !m_userService.IsCurrentUserAuthenticated)
                return null;

            Request request = new Request(GetServiceURL("submit_score"), m_userService.CurrentUser);
            var op = new AsyncPCubedOperation<LeaderboardSubmitResult>(request);

            request.SetCompleteCallback((r)=>{ OnPostScoreComplete(r, op,callback); });
            request.SetArgument("score", score);
            request.SetArgument("event_id", limitedTimeEvent.ID);

            if (!String.IsNullOrEmpty(scoreMetaData))
            {
                request.SetArgument("score_metadata", scoreMetaData);
            }

            m_requestManager.SendRequest(request);

            return op;
        }

        /// <summary>
        /// Has the same authentication guard as score submission. The response is turned into a
        /// RankedRewardResult even when the request fails.
        /// </summary>
        public AsyncPCubedOperation<RankedRewardResult> GetRankedRewardData(LimitedTimeEvent limitedTimeEvent, System.Action<RankedRewardResult> callback = null)
        {
            if (m_userService == null || !m_userService.IsCurrentUserAuthenticated)
                return null;

            Request request = new Request(GetServiceURL("get_ranked_reward"), m_userService.CurrentUser);
            var op = new AsyncPCubedOperation<RankedRewardResult>(request);

            request.SetCompleteCallback((r)=>{ OnGetRankedRewardDataComplete(r, op,callback); });
            request.SetArgument("event_id", limitedTimeEvent.ID);

            m_requestManager.SendRequest(request);

            return op;

        }

        /// <summary>
        /// Sends the cached hash for each ID. The server answers with the IDs whose hash changed.
        /// The multi-part operation lets the follow-up fetch join this operation, so the caller's
        /// handle completes only once.
        /// </summary>
        private AsyncPCubedOperation<IEnumerable<LimitedTimeEvent>> DoCacheValidationCheck(List<int> cachedEventIdsToCheck, List<int> uncachedEventIds, System.Action<IEnumerable<LimitedTimeEvent>> eventDataReceived = null)
        {
            Request request = new Request(GetServiceURL("hashes/valid"), m_userService.CurrentUser);
            var op = new MultiPartAsyncPCubedOperation<IEnumerable<LimitedTimeEvent>>(request);

            Dictionary<string,string> cachedHashes = new Dictionary<string, string>();
            foreach(int id in cachedEventIdsToCheck)
            {
                // Every ID here passed the ContainsKey check in RefreshEvents, so the lookup finds
                // an entry. Keys are sent as decimal strings.
                cachedHashes[id.ToString()] = m_events[id].Hash;
            }

            request.SetArgument("hashes", cachedHashes);

            request.SetCompleteCallback((req)=>{ OnCacheResultsReceived(req, cachedEventIdsToCheck, uncachedEventIds,op,eventDataReceived); });
            m_requestManager.SendRequest(request);

            return op;
        }

        /// <summary>
        /// When existingOp is given, the request is added to it and that operation is returned;
        /// otherwise a new operation wraps the request. additionalEventIdsToReturn are cached IDs
        /// that passed the hash check, and they are appended from the cache to the result.
        /// </summary>
        private AsyncPCubedOperation<IEnumerable<LimitedTimeEvent>> DoActualEventRefresh(List<int> eventIds, 
                                                                                         List<int> additionalEventIdsToReturn, 
                                                                                         MultiPartAsyncPCubedOperation<IEnumerable<LimitedTimeEvent>> existingOp = null,
                                                                                         System.Action<IEnumerable<LimitedTimeEvent>> eventDataReceived = null)
        {
            Request request = new Request(GetServiceURL("ids/get"), m_userService.CurrentUser);
            AsyncPCubedOperation<IEnumerable<LimitedTimeEvent>> op = null;

            if (existingOp != null)
            {
                existingOp.AddRequest(request);
                op = existingOp;
            }
            else
            {
                op = new AsyncPCubedOperation<IEnumerable<LimitedTimeEvent>>(request);
            }

            request.SetArgument("ids", eventIds);
            request.SetCompleteCallback((req)=>{ OnEventsRetrieved(req, additionalEventIdsToReturn,op, eventDataReceived); });
            m_requestManager.SendRequest(request);

            return op;
        }

        /// <summary>
        /// Moves each changed ID from the cached list to the fetch list. Example: cached [1,3],
        /// uncached [2], changed [3] gives fetch [2,3] and cached [1]. IDs that are neither int nor
        /// long are ignored. An ID already in the fetch list is not added twice.
        /// </summary>
        private void OnCacheResultsReceived(Request req, List<int> allCachedIds, List<int> idsToRequest, MultiPartAsyncPCubedOperation<IEnumerable<LimitedTimeEvent>> op, System.Action<IEnumerable<LimitedTimeEvent>> eventDataReceived)
        {
            IList<object> changedIds;
            if (req.IsSuccessful && req.ResponseData.TryGetTypedValue<IList<object>>("changed_hashes", out changedIds))
            {
                foreach(object id in changedIds)
                {
                    if (id is long || id is int)
                    {
                        int intId = (int)Convert.ChangeType(id, typeof(int));

                        if (!idsToRequest.Contains(intId))
                        {
                            idsToRequest.Add(intId);
                            allCachedIds.Remove(intId);
                        }
                    }
                }

                // Nothing needs fetching, so the operation completes straight from the cache. Any
                // ID no longer in the cache is left out.
                if (idsToRequest.Count == 0)
                {
                    List<LimitedTimeEvent> responseList = new List<LimitedTimeEvent>();
                    foreach(int id in allCachedIds)
                    {
                        LimitedTimeEvent lte;
                        if (m_events.TryGetValue(id, out lte))
                        {
                            responseList.Add(lte);
                        }
                    }

                    op.Complete(responseList);
                    if (eventDataReceived != null)
                        eventDataReceived(responseList);
                }
                else
                {
                    DoActualEventRefresh(idsToRequest, allCachedIds, op, eventDataReceived);
                }
            }
            else
            {
                // If the hash check fails or lacks "changed_hashes", the result is null and the
                // uncached IDs are never fetched.
                op.Complete(null);
                if (eventDataReceived != null)
                    eventDataReceived(null);
            }
        }

        /// <summary>
        /// Results in null when the request fails or has no "events" list. Entries that are not
        /// dictionaries, or that fail to parse, are skipped. Each parsed event overwrites its cache
        /// entry, and storage is written even after a failure.
        /// </summary>
        private void OnEventsRetrieved(Request req, List<int> additionalEventIdsToReturn, AsyncPCubedOperation<IEnumerable<LimitedTimeEvent>> op, System.Action<IEnumerable<LimitedTimeEvent>> eventDataReceived)
        {
            List<LimitedTimeEvent> retEvents = null;

            IList<object> eventNodes;
            if (req.IsSuccessful && req.ResponseData.TryGetTypedValue<IList<object>>("events", out eventNodes))
            {
                retEvents = new List<LimitedTimeEvent>();

                foreach(object lteDesc in eventNodes)
                {
                    if (lteDesc is IDictionary<string,object>)
                    {
                        LimitedTimeEvent lte = LimitedTimeEvent.CreateFromDataTree(lteDesc as IDictionary<string,object>);
                        if (lte != null)
                        {
                            retEvents.Add(lte);

                            // and add to cache
                            m_events[lte.ID] = lte;
                        }
                    }
                }
            }
            // Cached extras are appended only when the fetch produced a list, so a failed fetch
            // returns null rather than a partial cached set.
            if (additionalEventIdsToReturn!=null && retEvents != null)
            {
                foreach(int eventId in additionalEventIdsToReturn)
                {
                    // if it's not in the returned list from the server, add it if we have it in cache!
                    if (!retEvents.Exists(lte =>  { return lte.ID == eventId; } ))
                    {
                        LimitedTimeEvent lte;
                        if (m_events.TryGetValue(eventId, out lte))
                        {
                            retEvents.Add(lte);
                        }
                    }
                }
            }

            op.Complete(retEvents);

            if (eventDataReceived != null)
                eventDataReceived(retEvents);

            // flush
            StoreEventsOnDisc();
        }

        /// <summary>
        /// On success, each submission is added in order. The first one that AddSubmission rejects
        /// sets a generic error and stops the loop, leaving the earlier submissions in place. On
        /// failure, the request status is copied, but it is replaced by an Unknown error when it is
        /// null or reports NoError, so the failure path always carries a real error.
        /// </summary>
        private void OnPostScoreComplete(Request request, AsyncPCubedOperation<LeaderboardSubmitResult> op, System.Action<LeaderboardSubmitResult> callback)
        {
            var result = new LeaderboardSubmitResult();

            IList<object> submissions;
            if (request.IsSuccessful && request.ResponseData.TryGetTypedValue<IList<object>>("submissions", out submissions))
            {
                // process responses
                for (int i = 0; i < submissions.Count; ++i)
                {
                    if (!result.AddSubmission(submissions [i]))
                    {
                        result.Error = new RequestStatus(Error.Unknown, "Bad Data on Leaderboard Response!");
                        break;
                    }
                }
            } 
            else
            {	
                result.Error = request.Status;

                if (request.Status == null || request.Status.PCubedError == Error.NoError)
                    result.Error = new RequestStatus (Error.Unknown, "Bad Data on Leaderboard Response!");
            }


            op.Complete(result);

            if (callback != null)
                callback(result);
        }

        /// <summary>
        /// Response data and status go straight into the result. A failed request gives an object
        /// with its status and a null Reward.
        /// </summary>
        private void OnGetRankedRewardDataComplete(Request request, AsyncPCubedOperation<RankedRewardResult> op, System.Action<RankedRewardResult> callback)
        {
            var result = RankedRewardResult.CreateFromDataTree(request.ResponseData, request.Status);

            op.Complete(result);

            if (callback != null)
                callback(result);
        }

        /// <summary>
        /// Serialises each cached event to a JSON string keyed by its decimal ID, replaces the
        /// whole stored dictionary, then flushes so that the write is persisted at once.
        /// </summary>
        void StoreEventsOnDisc()
        {
            Dictionary<string, string> entries = new Dictionary<string, string>();
            foreach(var item in m_events)
            {
                entries.Add(item.Key.ToString(), JSON.Serialise(item.Value.GenerateDataTree()));
            }

            KeyValueStorage.SetDictionary(c_lteStorageKey, entries);
            KeyValueStorage.Flush();
        }

        /// <summary>
        /// Keys that do not parse as ints are skipped, and so are entries that fail to parse.
        /// </summary>
        void LoadEventsFromDisc()
        {
            DictionaryValue storedEvents;
            // When the storage key is absent, the cache stays empty. Each loaded event is stored
            // under its parsed storage key, not its own ID.
            if (KeyValueStorage.TryGetKeyValue(c_lteStorageKey, out storedEvents))
            {
                foreach(var item in storedEvents)
                {
                    int key = 0;
                    if (Int32.TryParse(item.Key, out key))
                    {
                        if (item.Value.ToString() == null)
                            continue;

                        LimitedTimeEvent lte = LimitedTimeEvent.CreateFromDataTree(JSON.Deserialise(item.Value.ToString()) as IDictionary<string,object>);
                        if (lte != null)
                            m_events[key] = lte;
                    }
                }
            }
        }
    }


}
