using BrireRen.Talvovio.Utils.Types;
using System;
using System.Text;

namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// Inherited from EventArgs. This event args detail events that occurred. They contain
    /// error codes and extra information for the event.
    /// </summary>
    public sealed class FlowEventArgs : System.EventArgs
    {
        private readonly string m_info;
        private readonly int m_responseCode;
        private readonly FlowEvent m_eventEnum;
        private readonly IProperties m_eventProperties;

        /// <summary>
        /// Tandard event args object that is used for flow events.
        /// </summary>
        /// <param name="responseCode">Exception responseCode</param>
        /// <param name="info">Exception information</param> 
        /// <param name="eventEnum">Flow event.</param>
        /// <param name="eventProperties">Additional event information.</param>
        internal FlowEventArgs(int responseCode, string info, FlowEvent eventEnum, IProperties eventProperties)
        {
            m_responseCode = responseCode;
            m_info = info;
            m_eventEnum = eventEnum;
            m_eventProperties = eventProperties;
        }

        /// <summary>
        /// Response code.
        /// </summary>
        public int ResponseCode
        {
            get
            {
                return m_responseCode;
            }
        }

        /// <summary>
        /// Event information.
        /// </summary>
        public string Info
        {
            get
            {
                return m_info;
            }
        }

        /// <summary>
        /// Event information wrapper. Currently not used
        /// null will be passed in.
        /// </summary>
        public IProperties EventProperties
        {
            get
            {
                return m_eventProperties;
            }
        }

        /// <summary>
        /// Returns the event associated with this flow event.
        /// </summary>
        public FlowEvent Event
        {
            get
            {
                return m_eventEnum;
            }
        }

        /// <summary>
        /// Print out the pertinent information about this FlowEventArgs object to a string.
        /// </summary>
        public override String ToString()
        {
            // A plain StringBuilder is used here, so a null Info is appended as an empty string.
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append("FlowEventArgs=[");
            strBuilder.Append("Response Code: ").Append(m_responseCode);
            strBuilder.Append(" , Info: ").Append(Info);
            strBuilder.Append(" , Event: ").Append(Event.ToString());
            strBuilder.Append("]");
            return strBuilder.ToString();
        }
    }
}
