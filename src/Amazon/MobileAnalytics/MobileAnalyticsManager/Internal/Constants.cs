using System;

namespace Amazon.MobileAnalytics.MobileAnalyticsManager.Internal
{
    /// <summary>
    /// Class that defines the Mobile Analytics Constants.
    /// </summary>
    class Constants
    {
        /// <summary>
        /// The Session Start Event Type
        /// </summary>
        public const string SESSION_START_EVENT_TYPE = "_session.start";

        /// <summary>
        /// The Session Stop Event Type
        /// </summary>
        public const string SESSION_STOP_EVENT_TYPE = "_session.stop";

        /// <summary>
        /// The Session Pause Event Type
        /// </summary>
        public const string SESSION_PAUSE_EVENT_TYPE = "_session.pause";

        /// <summary>
        /// The Session Resume Event Type
        /// </summary>
        public const string SESSION_RESUME_EVENT_TYPE = "_session.resume";
    }
}
