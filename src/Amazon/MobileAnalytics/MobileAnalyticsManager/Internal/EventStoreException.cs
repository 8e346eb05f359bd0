using System;

namespace Amazon.MobileAnalytics.MobileAnalyticsManager.Internal
{
    /// <summary>
    /// Custom exception for EventStore related operations.
    /// </summary>
    public class EventStoreException : Exception
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="message">exception message</param>
        public EventStoreException(string message)
            : base(message)
        {

        }


        /// <summary>
        ///  Overload constructor that takes in an exception and inner exception.
        /// </summary>
        /// <param name="message">exception message</param>
        /// <param name="innerException">Inner Exception</param>
        public EventStoreException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
}
