/*
 * Keeps an estimate of server time by asking /time for a utc value in seconds and storing its
 * offset from the local UTC clock, so ComputedCurrentServerTimeRaw can be read without a request.
 * A Reliability level records how far that offset can be trusted: a successful sync raises it to
 * TimeReliable, while failures, pausing or network loss only ever lower it. Start subscribes to
 * pause and network events, whose handlers lower the level and then call Synchronise, which sends
 * only when the level is not TimeReliable or force is set.
 */
using System;

using MelriLor.Core;


namespace MelriLor.PCubed.Services
{
    public class TimeService : OnlineService
    {
        /// <summary>
        /// Order matters, because the handlers compare levels with greater-than, so the values must
        /// rise from no time to reliable.
        /// </summary>
        public enum Reliability
        {
            NoTime = 0,
            TimeUnreliableDisconnected,
            TimeUnreliableLostFocus,
            TimeReliable
        }

        #region Events
        public event Action<bool, long> Synchronised;
        #endregion

        public long LastServerTimeRaw { get; private set; }
        public DateTime LastServerTime { get { return Helpers.EpochTimeToUTCTime(LastServerTimeRaw); } }

        public Reliability ServerTimeReliability { get; private set; }

        /// <summary>
        /// Example: a server utc of 1000 received when the local epoch seconds are 990 gives an
        /// offset of 10, and 50 seconds later this returns 1060.
        /// </summary>
        public long ComputedCurrentServerTimeRaw { get { return (long)(LocalToServerOffsetRaw + (DateTime.UtcNow - Helpers.EpochTimeStamp).TotalSeconds); } }
        public DateTime ComputedCurrentServerTime { get { return Helpers.EpochTimeToUTCTime(ComputedCurrentServerTimeRaw); } }

        public long LocalToServerOffsetRaw { get; private set; }
        public TimeSpan LocalToServerOffset { get { return System.TimeSpan.FromSeconds(LocalToServerOffsetRaw); } }

        public TimeService() { }

        public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
        {
            base.Start(requestManager, serviceManager);

            // reset state
            LastServerTimeRaw = 0;
            // ServerTimeReliability is not reset here, so it keeps whatever value it already had.
            LocalToServerOffsetRaw = 0;
            MelriLor.Core.Application.ApplicationPaused += OnApplicationPaused;
            MelriLor.Core.NetworkState.NetworkStateChanged += OnNetworkStateChanged;
        }

        public void Synchronise(bool force = false)
        {
            // we have an up to date server time, and we're not forcing, early out
            if (!force && ServerTimeReliability == Reliability.TimeReliable)
            {
                return;
            }

            Request req = new Request("/time");
            req.RequiresSession = false;

            req.SetCompleteCallback(OnSyncCompleted);

            m_requestManager.SendRequest(req);            
        }



        #region Private members
        private void OnSyncCompleted(Request request)
        {
            if (!request.IsSuccessful)
            {
                // Only lowers the level: a NoTime service stays NoTime, while TimeReliable or
                // TimeUnreliableLostFocus becomes TimeUnreliableDisconnected.
                if (ServerTimeReliability > Reliability.TimeUnreliableDisconnected)
                {
                    ServerTimeReliability = Reliability.TimeUnreliableDisconnected;
                }

                if (Synchronised != null)
                {
                    Synchronised(false, 0);
                }
                return;
            }

            long serverTime = 0;
            // A successful response without utc is handled as a failure, keeping the offset from
            // the last good sync.
            if (!request.ResponseData.TryGetTypedValue<long>("utc", out serverTime))
            {
                if (ServerTimeReliability > Reliability.TimeUnreliableDisconnected)
                {
                    ServerTimeReliability = Reliability.TimeUnreliableDisconnected;
                }

                if (Synchronised != null)
                {
                    Synchronised(false, 0);
                }
                return;
            }

            LastServerTimeRaw = serverTime;
            // The cast truncates toward zero, so the offset is only accurate to whole seconds.
            LocalToServerOffsetRaw = (long)(LastServerTime - DateTime.UtcNow).TotalSeconds;
            ServerTimeReliability = Reliability.TimeReliable;

            if (Synchronised != null)
            {
                Synchronised(true, LastServerTimeRaw);
            }
        }

        private void OnApplicationPaused(bool paused)
        {
            // Runs on both pause and resume; lowering the level first is what lets the Synchronise
            // call on resume send a request instead of returning early.
            if (ServerTimeReliability > Reliability.TimeUnreliableLostFocus)
            {
                ServerTimeReliability = Reliability.TimeUnreliableLostFocus;
            }

            if (!paused)
            {
                Synchronise();
            }
        }

        private void OnNetworkStateChanged(NetworkState.Status state)
        {
            if (state == NetworkState.Status.Disconnected && ServerTimeReliability > Reliability.TimeUnreliableDisconnected)
            {
                ServerTimeReliability = Reliability.TimeUnreliableDisconnected;
            }

            // Any state other than Disconnected calls Synchronise, but it only sends if an earlier
            // disconnect, pause or failure has lowered the level below TimeReliable.
            if (state != NetworkState.Status.Disconnected)
            {
                Synchronise();
            }
        }
        #endregion
    }
}
