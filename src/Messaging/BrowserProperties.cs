using System;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    ///  This wraps the properties for a QueueBrowser.
    /// </summary>
    [Serializable]
    public class BrowserProperties
    {
        /// <summary>
        ///  Properties pertaining to a queue browser.
        /// </summary>
        public enum PROPERTY
        {
            Selector,
            WaitTimeout,
            TransportWindowSize,
            MaxReconnectTries,
            ReconnectRetryIntervalMs
        }

        private string m_selector;

        /// <summary>
        /// The default wait is 10000 ms; the setter accepts only values of 50 or more.
        /// </summary>
        private int m_waitTimeoutInMsecs = 10000;

        /// <summary>
        /// The default of 255 is also the largest value the setter allows.
        /// </summary>
        private int m_transportWindowSize = 255;

        /// <summary>
        /// -1 is the default; the setter stores any value, including negatives, without checking
        /// it.
        /// </summary>
        private int m_maxReconnectTries = -1;

        /// <summary>
        /// The default is 3000 ms, and it is stored without any range check.
        /// </summary>
        private int m_reconnectRetryIntervalMs = 3000;

        /// <summary>
        ///  Define or get the selector associated with the browser.
        /// </summary>
        public string Selector
        {
            get
            {
                return m_selector;
            }
            set
            {
                m_selector = value;
            }
        }

        /// <summary>
        ///  Define or get how long a created consumer should block while the inbox is empty.
        /// </summary>
        public int WaitTimeout
        {
            get
            {
                return m_waitTimeoutInMsecs;
            }
            set
            {
                // The allowed range is 50 to Int32.MaxValue inclusive; what happens on a value
                // outside it depends on CheckIntWithinRangeInclusive.
                Utilities.CheckIntWithinRangeInclusive(value, 50, System.Int32.MaxValue, "BrowserProperties.WaitTimeout");
                m_waitTimeoutInMsecs = value;
            }
        }

        /// <summary>
        ///  Get or set The Transport Window Size value. The Unacknowledged Message Window size
        ///  defines the rate at which the broker sends messages to client’s receive message queue.
        ///  This client’s Receive Messages Queue size can be adjusted for optimal message receipt
        ///  performance based on the particular application. This application development API
        ///  property sets the receiving TCP segment (or TCP window) or queue size on a flow basis.
        ///  Independent of the client message delivery windows, the TCP window size parameter determines the TCP
        ///  buffer size as follows:
        ///   1) Between 1-63, the TCP window will be the default TCP receiver window of the OS/TCP stack.
        ///   2) For values over 63 to 255, the receiver (client) TCP stack provides the user
        ///     payload allocation space in approximately 1-Kilobyte blocks.
        /// </summary>
        public int TransportWindowSize
        {
            get
            {
                return m_transportWindowSize;
            }
            set
            {
                // The allowed range is 1 to 255 inclusive, which matches the two bands listed in
                // the summary above.
                Utilities.CheckIntWithinRangeInclusive(value, 1, 255, "BrowserProperties.TransportWindowSize");
                m_transportWindowSize = value;
            }
        }

        /// <summary>
        ///  Get or set the maximum number of attempts to reconnect. Default: -1
        /// </summary>
        public int MaxReconnectTries
        {
            get
            {
                return m_maxReconnectTries;
            }
            set
            {
                m_maxReconnectTries = value;
            }
        }

        /// <summary>
        ///  Get or set the retry interval, in milliseconds.
        /// </summary>
        public int ReconnectRetryIntervalMs
        {
            get
            {
                return m_reconnectRetryIntervalMs;
            }
            set
            {
                m_reconnectRetryIntervalMs = value;
            }
        }

        /// <summary>
        ///  Make a deep copy of this QueueBrowserProperties object.
        /// </summary>
        /// <returns>
        ///  A full copy of this object.
        /// </returns>
        public object Clone() => Utilities.DeepCopy(this);

        /// <summary>
        ///  Print out pertinent information about this properties object to a string.
        /// </summary>
        /// <returns>
        ///  A string wiith all the pertinent information about this properties object.
        /// </returns>
        public override string ToString() => Utilities.ToString(this, typeof(PROPERTY));
    }
}
