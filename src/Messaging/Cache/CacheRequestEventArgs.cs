/*
 * Event arguments that report the outcome of one cache request: a topic string, a ReturnCode with
 * its SDKErrorSubcode, the request id and a CacheRequestEvent value. The internal constructor
 * fills all five readonly fields once, and the type exposes only getters, so a handler sees fixed
 * values.
 */
using System;
using System.Text;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging.Cache
{
    public sealed class CacheRequestEventArgs : EventArgs
    {
        private readonly ReturnCode m_returnCode;
        private readonly SDKErrorSubcode m_subcode;
        private readonly long m_cacheRequestId;
        private readonly string m_topicStr;
        private readonly CacheRequestEvent m_cacheRequestEvent;

        /// <summary>
        /// The parameter order (returnCode, topicStr, cacheRequestEvent, cacheRequestId, subCode)
        /// differs from the field and property order, so positional callers must follow this list.
        /// </summary>
        internal CacheRequestEventArgs(ReturnCode returnCode, string topicStr,
                                       CacheRequestEvent cacheRequestEvent,
                                       long cacheRequestId, SDKErrorSubcode subCode)
        {
            m_returnCode = returnCode;
            m_subcode = subCode;
            m_cacheRequestId = cacheRequestId;
            m_topicStr = topicStr;
            m_cacheRequestEvent = cacheRequestEvent;
        }

        public string TopicStr
        {
            get { return m_topicStr; }
        }

        public ReturnCode ReturnCode
        {
            get { return m_returnCode; }
        }

        public SDKErrorSubcode SubCode
        {
            get { return m_subcode; }
        }

        public long RequestId
        {
            get { return m_cacheRequestId; }
        }

        public CacheRequestEvent RequestEvent
        {
            get { return m_cacheRequestEvent; }
        }

        /// <summary>
        /// Reads each value through its property and builds one line of the form
        /// "CacheRequestEventArgs=[ TopicStr: t , ReturnCode: TALVOVIO_OK , SubCode: Ok ,
        /// RequestId: 5 , RequestEvent: ... ]".
        /// </summary>
        public override string ToString()
        {
            Utilities.SafeStringBuilder buf =
                new Utilities.SafeStringBuilder(new StringBuilder());
            buf.Append("CacheRequestEventArgs=[ ");
            buf.Append("TopicStr: ").Append(TopicStr);
            buf.Append(" , ReturnCode: ");
            buf.Append(ReturnCode).Append(" , SubCode: ").Append(SubCode);
            buf.Append(" , RequestId: ").Append(RequestId).
                Append(" , RequestEvent: ").Append(RequestEvent).Append(" ]");
            return buf.ToString();
        }
    }
}
