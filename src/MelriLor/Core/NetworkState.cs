using System;

namespace MelriLor.Core
{
    /// <summary>
    /// The one state enum of NetworkState.CurrentState; ordered, so Offline is the lowest.
    /// </summary>
    public enum ReachabilityState
    {
        Offline,
        Online
    }

    /// <summary>
    /// Follows the device's reachability. Poll (called each frame by the PCubedManager) raises
    /// NetworkStateChanged when the device goes off or on line.
    /// </summary>
    public static class NetworkState
    {
        public enum Status
        {
            Disconnected,
            Connected
        }

        public static event Action<Status> NetworkStateChanged;

        static ReachabilityState s_lastState = ReachabilityState.Online;

        public static ReachabilityState CurrentState
        {
            get
            {
                return UnityEngine.Application.internetReachability == UnityEngine.NetworkReachability.NotReachable ?
                    ReachabilityState.Offline : ReachabilityState.Online;
            }
        }

        public static void Poll()
        {
            var state = CurrentState;
            if (state != s_lastState)
            {
                s_lastState = state;
                if (NetworkStateChanged != null)
                {
                    NetworkStateChanged(state == ReachabilityState.Online ? Status.Connected : Status.Disconnected);
                }
            }
        }
    }
}
