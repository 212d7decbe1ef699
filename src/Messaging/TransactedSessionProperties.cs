using System;

namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    ///  This wraps properties associated with a transacted session.
    /// </summary>
    [Serializable]
    public class TransactedSessionProperties : BaseProperties
    {
        /// <summary>
        ///  Possible properties of a transacted session.
        /// </summary>
        public enum PROPERTY
        {
            Publisher,
            CreateMessageDispatcher,
            OperationTimeoutInMsecs
        }

        /// <summary>
        /// These names are the keys used in the property store. The public PROPERTY enum uses
        /// different names, so the two enums are not interchangeable as keys.
        /// </summary>
        internal enum CSDKPROPERTY
        {
            TRANSACTEDSESSION_HAS_PUBLISHER,
            TRANSACTEDSESSION_CREATE_MESSAGE_DISPATCHER,
            TRANSACTEDSESSION_REQUESTREPLY_TIMEOUT_MS
        }

        /// <summary>
        ///  Define or get whether this session can publish messages. 
        /// </summary>
        public bool? HasPublisher
        {
            get
            {
                // Yields null when the property was never set, which lets callers tell "unset"
                // apart from false.
                return (bool?)GetPropertyValue(CSDKPROPERTY.TRANSACTEDSESSION_HAS_PUBLISHER.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.TRANSACTEDSESSION_HAS_PUBLISHER.ToString(), value);
            }
        }

        /// <summary>
        ///  Define or get whether this session can create a message dispatcher.
        ///  If true, it allows callbacks to be registered against
        ///  Queues and topic endpoints, The message dispatcher maintains
        ///  the dispatch table for all of these registrations.
        /// </summary>
        public bool? CreateMessageDispatcher
        {
            get
            {
                return (bool?)GetPropertyValue(CSDKPROPERTY.TRANSACTEDSESSION_CREATE_MESSAGE_DISPATCHER.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.TRANSACTEDSESSION_CREATE_MESSAGE_DISPATCHER.ToString(), value);
            }
        }

        /// <summary>
        ///  Define or get the request/response operation timeout in milliseconds.
        /// </summary>
        public int? OperationTimeoutInMsecs
        {
            get
            {
                // Unset reads back as null rather than 0, so a zero timeout is kept distinct from
                // no timeout being configured.
                return (int?)GetPropertyValue(CSDKPROPERTY.TRANSACTEDSESSION_REQUESTREPLY_TIMEOUT_MS.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.TRANSACTEDSESSION_REQUESTREPLY_TIMEOUT_MS.ToString(), value);
            }
        }
    }
}
