using System;
using System.Text;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// Inherited from EventArgs. This event args detail events that occurred. They contain
    /// error codes and extra information for the event. CorrelationKeys are also
    /// supplied if the events were a result of a request call.
    /// </summary>
    public sealed class SessionEventArgs : System.EventArgs
    {
        private readonly string m_info;
        private readonly int m_responseCode;
        private readonly SessionEvent m_eventEnum;
        private readonly IProperties m_eventProperties;
        /// <summary>
        /// This is held as an opaque object and handed back unchanged; it is null when the event
        /// did not come from a request.
        /// </summary>
        private readonly object m_correlationKey;

        /// <summary>
        /// Tandard event args object that is used for session events.
        /// </summary>
        /// <param name="responseCode">Representing a group event. See {@link OperationErrorException} </param>
        /// <param name="info">Information accompanying the event.</param>
        /// <param name="eventEnum">Event from SessionEvent </param>
        /// <param name="correlationKey">Correlation key supplied by the application.</param>
        /// <param name="eventProperties">Event information wrapper. Currently not used
        /// null will be passed in.</param>
        internal SessionEventArgs(int responseCode, string info, SessionEvent eventEnum, object correlationKey, IProperties eventProperties)
        {
            m_responseCode = responseCode;
            m_info = info;
            m_eventEnum = eventEnum;
            m_eventProperties = eventProperties;
            m_correlationKey = correlationKey;
        }

        /// <summary>
        /// Reponse code.
        /// The responseCode property is a subcode with more information if the EventEnum is not
        /// CAN_ACCEPT_DATA or TOPIC_SUBSCRIPTION_OK
        /// </summary>
        public int ResponseCode
        {
            get
            {
                return m_responseCode;
            }
        }

        /// <summary>
        /// Inforation about the event.
        /// </summary>
        public string Info
        {
            get
            {
                return m_info;
            }
        }

        /// <summary>
        /// Event from SessionEvent
        /// This is the event that is occurring.
        /// </summary>
        public SessionEvent Event
        {
            get
            {
                return m_eventEnum;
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
        /// The correlationKey this event references.
        /// </summary>
        public object CorrelationKey
        {
            get
            {
                return m_correlationKey;
            }
        }

        /// <summary>
        /// Print out pertinent information to a string.
        /// </summary>
        public override string ToString()
        {
            // CorrelationKey and EventProperties are left out of the string; only info, the code
            // and the event are printed.
            Utilities.SafeStringBuilder builder = new Utilities.SafeStringBuilder(new StringBuilder());
            builder.Append("SessionEventArgs=[info: ").Append(Info).Append(" , ResponseCode: ").Append(ResponseCode);
            // If the SessionEvent members carry Description attributes, plain ToString still
            // prints the member name and not the description text.
            builder.Append(" , Event: ").Append(Event.ToString());
            builder.Append("]");
            return builder.ToString();
        }
    }
}
