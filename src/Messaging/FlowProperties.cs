using System;
using System.Collections;
using System.Collections.Generic;

using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// Class FlowProperties
    /// Define the properties used to create a Flow.
    /// Use this to configure the flow to create. See documentation for each individual property for more information.
    /// The <see cref="PROPERTY"/> enum identifies the configurable properties.
    /// </summary>
    [Serializable]
    public class FlowProperties : BaseProperties
    {
        #region DefaultValues
        /// <summary>
        /// An empty bind name and topic are the defaults, so a flow that never sets them still has
        /// non-null strings to pass on at bind time.
        /// </summary>
        private const string TalvovioFlowPropDefaultBindName = "";
        private const string TalvovioFlowPropDefaultTopic = "";
        private const bool TalvovioFlowPropDefaultBindBlocking = true;
        private const bool TalvovioFlowPropDefaultAutoAck = true;
        private const int TalvovioFlowPropDefaultBindTimeoutInMsecs = 10000;
        private const int TalvovioFlowPropDefaultWindowSize = 255;
        private const int TalvovioFlowPropDefaultMaxBindTries = 3;
        private const int TalvovioFlowPropDefaultAckTimer = 1000;    // 1 second.
        private const int TalvovioFlowPropAckThreshold = 60;   // 60%
        private const int TalvovioFlowPropDefaultMaxUnackedMessages = -1;
        /// <summary>
        /// -1 is kept as the default maximum for reconnect attempts; nothing in this class reads
        /// this value, so any meaning it has comes from the bind logic that consumes it.
        /// </summary>
        private const int TalvovioFlowPropDefaultMaxReconnectTries = -1;
        private const int TalvovioFlowPropDefaultReconnectRetryIntervalMs = 3000;
        private const BIND_ENTITY TalvovioFlowPropDefaultBindEntityId = BIND_ENTITY.TALVOVIO_FLOW_PROP_BIND_ENTITY_SUB;
        #endregion DefaultValues

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="FlowProperties" /> class.
        /// </summary>
        public FlowProperties()
        {
            // Every non-nullable property below is seeded here because its getter unboxes the
            // stored object directly; a property left unset would make its getter throw instead of
            // returning a default.
            BindBlocking = TalvovioFlowPropDefaultBindBlocking;
            BindName = TalvovioFlowPropDefaultBindName;
            BindRetries = TalvovioFlowPropDefaultMaxBindTries;
            TopicName = TalvovioFlowPropDefaultTopic;
            WindowSize = TalvovioFlowPropDefaultWindowSize;
            BindTimeoutInMsecs = TalvovioFlowPropDefaultBindTimeoutInMsecs;
            BindEntity = TalvovioFlowPropDefaultBindEntityId;
            AckTimerInMsecs = TalvovioFlowPropDefaultAckTimer;
            AckThreshold = TalvovioFlowPropAckThreshold;
            MaxUnackedMessages = TalvovioFlowPropDefaultMaxUnackedMessages;
            FlowStartState = true;
            Selector = "";
            ActiveFlowInd = false;
            NoLocal = false;
            // Setting ReplayStartLocationEx also clears the obsolete ReplayStartLocation, because
            // both properties are stored under the same FLOW_REPLAY_START_LOCATION key.
            ReplayStartLocationEx = null;
            MaxReconnectTries = TalvovioFlowPropDefaultMaxReconnectTries;
            ReconnectRetryIntervalMs = TalvovioFlowPropDefaultReconnectRetryIntervalMs;
            RequiredOutcomeFailed = false;
            RequiredOutcomeRejected = false;
            BindEntityDurable = true;
            // The endpoint values start as null so that a flow binding to an existing endpoint
            // sends no quota, size, access type or permission unless the caller sets one.
            MaxMsgSize = null;
            Quota = null; 
            AccessType = null;
            Permission = null; 
        }
        #endregion Constructors

        #region Endpoint Properties

        /// <summary>
        ///  The maximum message size allowed in the transactional data endpoint, in bytes. Valid values are 1 to max-message-size.  
        ///  <para>Internal use only.</para>
        /// </summary>
        internal Int32? MaxMsgSize
        {
            get
            {
                // A nullable cast is used because the constructor stores null here; a plain Int32
                // cast would throw on that default.
                return (Int32?)GetPropertyValue(CSDKPROPERTY.ENDPOINT_MAXMSG_SIZE.ToString());
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.ENDPOINT_MAXMSG_SIZE.ToString(), value);
            }
        }

        /// <summary>
        ///  The maximum endpoint quota, in MB. Valid values are 0 to max-spool-usage.  
        ///  <para>Internal use only.</para>
        /// </summary>
        internal Int32? Quota
        {
            get
            {
                return (Int32?)GetPropertyValue(CSDKPROPERTY.ENDPOINT_QUOTA_MB.ToString());
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.ENDPOINT_QUOTA_MB.ToString(), value);
            }
        }

        ///<summary>
        /// Indicates if the endpoint is respecting the message time-to-live property.
        /// </summary>
        internal Boolean? RespectsMsgTTL
        {
            get
            {
                return (Boolean?)GetPropertyValue(CSDKPROPERTY.ENDPOINT_RESPECTS_MSG_TTL.ToString());
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.ENDPOINT_RESPECTS_MSG_TTL.ToString(), value);
            }
        }

        ///<summary>
        /// Indicates the access-type for the endpoint.
        /// </summary>
        internal EndpointProperties.EndpointAccessType? AccessType
        {
            get
            {
                // The stored value must be an EndpointAccessType or null; unboxing a boxed int or
                // a different enum into this nullable type throws.
                return (EndpointProperties.EndpointAccessType?)GetPropertyValue(CSDKPROPERTY.ENDPOINT_ACCESSTYPE.ToString());
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.ENDPOINT_ACCESSTYPE.ToString(), value);
            }
        }

         ///<summary>
        /// Indicates the permission for the endpoint.
        /// </summary>
        internal EndpointProperties.EndpointPermission? Permission
        {
            get
            {
                return (EndpointProperties.EndpointPermission?)GetPropertyValue(CSDKPROPERTY.ENDPOINT_PERMISSION.ToString());
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.ENDPOINT_PERMISSION.ToString(), value);
            }
        }

        ///<summary>
        /// When enabled, the broker sends CCSMP_SMF_NACK (message not acknowledged) to the sending client.
        /// </summary>
        internal EndpointProperties.EndpointDiscardBehavior? DiscardBehavior
        {
            get
            {
                return (EndpointProperties.EndpointDiscardBehavior?)GetPropertyValue(CSDKPROPERTY.ENDPOINT_DISCARD_BEHAVIOR.ToString());
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.ENDPOINT_DISCARD_BEHAVIOR.ToString(), value);
            }
        }

        /// <summary>
        /// The maximum number of times the redelivery of a specific message of the queue is attempted.
        /// </summary>
        internal Int32? MaxMsgRedelivery
        {
            get
            {
                return (Int32?)GetPropertyValue(CSDKPROPERTY.ENDPOINT_MAXMSG_REDELIVERY.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.ENDPOINT_MAXMSG_REDELIVERY.ToString(), value);
            }
        }

        #endregion Endpoint Properties

        #region Flow Properties

        /// <summary>
        /// Gets the acknowledge mode used for the flow. This value is set on the binding of the consumer to the queue or endpoint.
        /// </summary>
        public MessageAckMode AckMode
        {
            get
            {
               // AckMode is never seeded by the constructor, so a missing value falls back to
               // AutoAck, which matches the AutoAck default constant.
               return (MessageAckMode) (GetPropertyValue(CSDKPROPERTY.FLOW_ACKMODE.ToString()) ?? MessageAckMode.AutoAck);
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.FLOW_ACKMODE.ToString(), value);
            }
        }

        /// <summary>
        /// Sets the SQL selector to use for filtering messages. By default no SQL selector is set.
        /// </summary>
        public String Selector
        {
            get
            {
                return (String) GetPropertyValue(CSDKPROPERTY.FLOW_SELECTOR.ToString());
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.FLOW_SELECTOR.ToString(), value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not to block while the flow is binding waiting on a response from the broker.
        /// </summary>
        public Boolean BindBlocking
        {
            get
            {
                return (Boolean) GetPropertyValue(CSDKPROPERTY.FLOW_BIND_BLOCKING.ToString());
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.FLOW_BIND_BLOCKING.ToString(), value);
            }
        }

        /// <summary>
        /// Gets or sets the binding timeout in milliseconds.
        /// </summary>
        public Int32 BindTimeoutInMsecs
        {
            get
            {
                return (Int32) GetPropertyValue(CSDKPROPERTY.FLOW_BIND_TIMEOUT_MS.ToString());
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.FLOW_BIND_TIMEOUT_MS.ToString(), value);
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of unacknowledged messages delivered from the client broker.
        /// </summary>
        public Int32 WindowSize
        {
            get
            {
                return (Int32) GetPropertyValue(CSDKPROPERTY.FLOW_WINDOWSIZE.ToString());
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.FLOW_WINDOWSIZE.ToString(), value);
            }
        }

        /// <summary>
        /// Gets or sets the max number of retries on a client bind to a queue or endpoint.
        /// </summary>
        public Int32 BindRetries
        {
            get
            {
                return (Int32) GetPropertyValue(CSDKPROPERTY.FLOW_MAX_BIND_TRIES.ToString());
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.FLOW_MAX_BIND_TRIES.ToString(), value);
            }
        }

        /// <summary>
        /// <obsolete>Use <see cref="AckMode"/> instead.</obsolete>
        /// Gets or sets a value indicating whether the client or the flow automatically acknowledges received messages.
        /// </summary>
        [Obsolete("Use AckMode instead")]
        public Boolean AutoAck
        {
            get
            {
                // This property only maps onto AckMode. Any mode other than AutoAck reads back as
                // false.
                if (AckMode == MessageAckMode.AutoAck)
                {
                    return true;
                }
                return false;
            }

            set
            {
                if (value)
                {
                    AckMode = MessageAckMode.AutoAck;        
                }
                else
                {
                    // Assigning false always selects ClienAck, overwriting any other ack mode that
                    // was set before.
                    AckMode = MessageAckMode.ClienAck;
                }
            }
        }

        /// <summary>
        /// Gets or sets the interval, in milliseconds, the flow times out waiting to send an acknowledge event. 
        /// </summary>
        public Int32 AckTimerInMsecs
        {
            get
            {
                return (Int32) GetPropertyValue(CSDKPROPERTY.FLOW_ACK_TIMER_MS.ToString());
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.FLOW_ACK_TIMER_MS.ToString(), value);
            }
        }

        /// <summary>
        /// Gets or sets the threshold percentage of the window size that is reached before the client acknowledges
        /// incoming messages.
        /// </summary>
        public Int32 AckThreshold
        {
            get
            {
                // AckThreshold is a percentage of WindowSize. With the defaults 60 and 255,
                // acknowledgement is due after about 153 messages (255 * 60 / 100), unless the
                // 1000 ms ack timer fires first.
                return (Int32) GetPropertyValue(CSDKPROPERTY.FLOW_ACK_THRESHOLD.ToString());
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.FLOW_ACK_THRESHOLD.ToString(), value);
            }
        }

        /// <summary>
        /// Indicates if the flow should start receiving messages after it has been bound.
        /// </summary>
        public Boolean FlowStartState {
            get
            {
                return (Boolean)GetPropertyValue(CSDKPROPERTY.FLOW_START_STATE.ToString());
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.FLOW_START_STATE.ToString(), value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include the locally published messages or not.
        /// </summary>
        public Boolean NoLocal {
            get
            {
                return (Boolean)GetPropertyValue(CSDKPROPERTY.FLOW_NO_LOCAL.ToString());
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.FLOW_NO_LOCAL.ToString(), value);
            }
        }

        /// <summary>
        ///  Indicates if the flow bind request is negotiating the active flow indication.
        /// </summary>
        public Boolean ActiveFlowInd
        {
            get
            {
                return (Boolean)GetPropertyValue(CSDKPROPERTY.FLOW_ACTIVE_FLOW_IND.ToString());
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.FLOW_ACTIVE_FLOW_IND.ToString(), value);
            }
        }

        /// <summary>
        /// Indicates the maximum number of unacknowledged messages the flow may receive.
        /// </summary>
        public Int32 MaxUnackedMessages {
            get
            {
                return (Int32)GetPropertyValue(CSDKPROPERTY.FLOW_MAX_UNACKED_MESSAGES.ToString());
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.FLOW_MAX_UNACKED_MESSAGES.ToString(), value);
            }
        }

        /// <summary>
        ///  Indicates the replay start location
        /// <obsolete>  Use <see cref="ReplayStartLocationEx"/> instead. </obsolete>
        /// </summary>
        [Obsolete("Use ReplayStartLocationEx instead")]
        public ReplayStartLocation ReplayStartLocation
        {
            get
            {
                // The shared slot may hold any IReplayStartLocation; "as" returns null rather than
                // throwing when the stored object is not a ReplayStartLocation.
                return (IReplayStartLocation) GetPropertyValue(CSDKPROPERTY.FLOW_REPLAY_START_LOCATION.ToString()) as ReplayStartLocation;
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.FLOW_REPLAY_START_LOCATION.ToString(), value);
            }
        }

        /// <summary>
        /// Indicates a replay location.
        /// </summary>
        public IReplayStartLocation ReplayStartLocationEx
        {
            get
            {
                return (IReplayStartLocation) GetPropertyValue(CSDKPROPERTY.FLOW_REPLAY_START_LOCATION.ToString());
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.FLOW_REPLAY_START_LOCATION.ToString(), value);
            }
        }

        /// <summary>
        /// Gets or sets the maximum reconnect attempts. The default is -1.
        /// </summary>
        /// <value>The maximum number of reconnect attempts.</value>
        public Int32 MaxReconnectTries
        {
            get
            {
                return (Int32) GetPropertyValue(CSDKPROPERTY.FLOW_MAX_RECONNECT_TRIES.ToString());
            }
            
            set
            {
                SetPropertyValue(CSDKPROPERTY.FLOW_MAX_RECONNECT_TRIES.ToString() , value);
            }
        }

        /// <summary>
        /// Gets or sets the interval between reconnect attempts.
        /// </summary>
        /// <value>The interval in ms between reconnect attempts.</value>
        public Int32  ReconnectRetryIntervalMs
        {
            get
            {
                return (Int32) GetPropertyValue(CSDKPROPERTY.FLOW_RECONNECT_RETRY_INTERVAL_MS.ToString());
            }
            set { SetPropertyValue(CSDKPROPERTY.FLOW_RECONNECT_RETRY_INTERVAL_MS.ToString() , value);}
        }

        /// <summary>
        /// Gets the flag which controls whether the associated outcome state is set to Failed or not. 
        /// Default to false.
        /// </summary>
        public Boolean RequiredOutcomeFailed {
            get
            {
                return (Boolean)GetPropertyValue(CSDKPROPERTY.FLOW_REQUIRED_OUTCOME_FAILED.ToString());
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.FLOW_REQUIRED_OUTCOME_FAILED.ToString(), value);
            }
        }

        /// <summary>
        /// Gets the flag which controls whether the associated outcome state is set to Rejected or not.
        ///  Default to false.
        /// </summary>
        public Boolean RequiredOutcomeRejected {
            get
            {
                return (Boolean)GetPropertyValue(CSDKPROPERTY.FLOW_REQUIRED_OUTCOME_REJECTED.ToString());
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.FLOW_REQUIRED_OUTCOME_REJECTED.ToString()  , value);
            }
        }

        /// <summary>
        /// Gets the Bind entity. Check the <see cref="BindEntityDurable"/>
        /// </summary>
        internal BIND_ENTITY BindEntity
        {
            get
            {
                return (BIND_ENTITY)GetPropertyValue(CSDKPROPERTY.FLOW_BIND_ENTITY_ID.ToString());
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.FLOW_BIND_ENTITY_ID.ToString(), value);
            }
        }

        /// <summary>
        /// Gets the Bind entity durable. Check the <see cref="BindEntity"/> 
        /// </summary>
        internal Boolean BindEntityDurable
        {
            get
            {
                // A missing value reads as false here, while the constructor seeds true. Removing
                // the key therefore changes what the getter reports.
                return (Boolean)(GetPropertyValue(CSDKPROPERTY.FLOW_BIND_ENTITY_DURABLE.ToString()) ?? false);
            }

            set
            {
                SetPropertyValue(CSDKPROPERTY.FLOW_BIND_ENTITY_DURABLE.ToString(), value);
            }
        }

        /// <summary>
        /// Gets the Bind Flow name. Internal use only !
        /// </summary>
        internal String BindName
            {
                get { return (String)GetPropertyValue(CSDKPROPERTY.FLOW_BIND_NAME.ToString()); }
                set { SetPropertyValue(CSDKPROPERTY.FLOW_BIND_NAME.ToString(), value); }
            }

        /// <summary>
        /// Gets the bind topic used when binding to a TE. Internal only !
        /// </summary>
        internal String TopicName
        {
            get
            {
                return (String)GetPropertyValue(CSDKPROPERTY.FLOW_TOPIC.ToString());
            } 
  
            set
            {
                SetPropertyValue(CSDKPROPERTY.FLOW_TOPIC.ToString(), value);
            }
        }

        #endregion Flow Properties

        /// <summary>
        /// Remove the property from the ones defined
        /// </summary>
        /// <param name="prop">Property to remove.</param>
        /// <returns>True if removed.</returns>
        internal Boolean Remove(PROPERTY prop)
        {
            // This cast relies on each PROPERTY member having the same numeric value as its
            // CSDKPROPERTY counterpart; PROPERTY values are defined from CSDKPROPERTY, so the
            // mapping holds as long as that stays true.
            return RemoveProperty(Utilities.ToEnum<CSDKPROPERTY>((int)prop).ToString());
        }

        /// <summary>
        ///  TO string method.
        /// </summary>
        /// <returns>String object representing the properties.</returns>
        public override String ToString()
        {
            return Utilities.ToString(this, typeof(PROPERTY));
        }

        /// <summary>
        /// Creates a <see cref="FlowProperties"/> from dictionnay.
        /// </summary>
        /// <param name="dictionary">Dictionary representing the new <see cref="FlowProperties"/>.</param>
        /// <returns> <see cref="FlowProperties"/> built from the dictionary object.</returns>
        public static FlowProperties FromDictionary(IDictionary<String, String> dictionary)
        {
            var properties = new FlowProperties();
            // FromDictionary starts from constructor defaults, so keys missing from the dictionary
            // keep their default values instead of becoming unset.
            Utilities.UpdateProperties(dictionary, properties, null );
            return properties;
        }

         /// <summary>
        /// Transform the current <see cref="FlowProperties"/> to a IDictionary representation.
         /// </summary>
         /// <returns>IDictionary instance.</returns>
        public IDictionary<String, String> ToDictionary() {
            return Utilities.ToDictionary(typeof(PROPERTY), this, null);
        }

        /// <summary>
        /// Creates a <see cref="FlowProperties"/> from dictionnay.
        /// </summary>
        /// <param name="dictionary">Dictionary representing the new <see cref="FlowProperties"/>.</param>
        /// <param name="prefix">Alternative prefix to use instead of  the default.</param>
        /// <returns> <see cref="FlowProperties"/> built from the dictionary object.</returns>
        public static FlowProperties FromDictionaryWithPrefix(IDictionary<String, String> dictionary, String prefix)
        {
            var properties = new FlowProperties();
            // A null prefix falls back to "FlowProperties", so the prefixed and unprefixed forms
            // use different key names for the same dictionary.
            Utilities.UpdateProperties(dictionary, properties, prefix ?? "FlowProperties");
            return properties;
        }

        /// <summary>
        /// Transform the current <see cref="FlowProperties"/> to a IDictionary representation.
        /// </summary>
        /// <param name="prefix"> Alternative prefix to use instead of  the default.</param>
        /// <returns>IDictionary instance.</returns>
        public IDictionary<String, String> ToDictionaryWithPrefix(String prefix)
        {
            // Use the same prefix fallback as FromDictionaryWithPrefix so the dictionary produced
            // here can be read back by it.
            return Utilities.ToDictionary(typeof(PROPERTY), this, prefix ?? "FlowProperties");
        }

        /// <summary>
        /// Internal property names for the flow.
        /// </summary>
        internal enum CSDKPROPERTY
        {
            /// <summary>
            /// Indicates if binding the flow should block until the bind completes or return right away.
            /// </summary>
            FLOW_BIND_BLOCKING,
            /// <summary>
            /// Timeout (in ms) to wait for a bind to complete.
            /// </summary>
            FLOW_BIND_TIMEOUT_MS,
            /// <summary>
            /// Indicates if the bind is on a shared subscriber or a queue.
            /// </summary>
            FLOW_BIND_ENTITY_ID,
            /// <summary>
            /// The name of the queue or subscriber.
            /// </summary>
            FLOW_BIND_NAME,
            /// <summary>
            /// Face-to-face window size to be used by flow.
            /// </summary>
            FLOW_WINDOWSIZE,
            /// <summary>
            /// <obsolete> Use FLOW_ACKMODE instead. </obsolete>
            /// </summary>
            FLOW_AUTOACK,
            /// <summary>
            /// Topic name to subscribe to.
            /// </summary>
            FLOW_TOPIC,
            /// <summary>
            /// Max number of retries for a flow to bind.
            /// </summary>
            FLOW_MAX_BIND_TRIES,
            /// <summary>
            /// Interval (in ms) the flow waits before sending an acknowledgement.
            /// </summary>
            FLOW_ACK_TIMER_MS,
            /// <summary>
            /// Threshold percentage of the window size reached before acknowledging.
            /// </summary>
            FLOW_ACK_THRESHOLD,
            /// <summary>
            /// The members from here to the end have no explicit values, so their numbers follow
            /// declaration order. Inserting or reordering members shifts the PROPERTY values built
            /// from them and breaks any stored numeric values.
            /// </summary>
            FLOW_BIND_ENTITY_DURABLE,
            FLOW_START_STATE,
            FLOW_SELECTOR,
            FLOW_ACKMODE,
            FLOW_NO_LOCAL,
            FLOW_ACTIVE_FLOW_IND,
            FLOW_MAX_UNACKED_MESSAGES,
            FLOW_REPLAY_START_LOCATION,
            FLOW_MAX_RECONNECT_TRIES,
            FLOW_RECONNECT_RETRY_INTERVAL_MS,
            FLOW_REQUIRED_OUTCOME_FAILED,
            FLOW_REQUIRED_OUTCOME_REJECTED,
            /// <summary>
            /// The endpoint entries share names with EndpointProperties.CSDKPROPERTY but not
            /// numbers; for example, ENDPOINT_PERMISSION is 20 here and 3 there. Keys are matched
            /// by name through ToString.
            /// </summary>
            ENDPOINT_PERMISSION,
            ENDPOINT_ACCESSTYPE,
            ENDPOINT_QUOTA_MB,
            ENDPOINT_MAXMSG_SIZE,
            ENDPOINT_RESPECTS_MSG_TTL,
            ENDPOINT_DISCARD_BEHAVIOR,
            ENDPOINT_MAXMSG_REDELIVERY
        }

        internal enum BIND_ENTITY
        {
            /// <summary>
            /// Numbering starts at 1, so a default(BIND_ENTITY) of 0 matches no member.
            /// </summary>
            TALVOVIO_FLOW_PROP_BIND_ENTITY_SUB = 1,
            TALVOVIO_FLOW_PROP_BIND_ENTITY_QUEUE,
            TALVOVIO_FLOW_PROP_BIND_ENTITY_TE
        }

        /// <summary>
        /// Flow property related to an entity Endpoint when binding to it.
        /// <see cref="EndpointProperties"/>
        /// </summary>
        public enum PROPERTY
        {
            /// <summary>
            /// Indicates if binding the flow should block until the bind completes or return right away.
            /// </summary>
            BindBlocking = CSDKPROPERTY.FLOW_BIND_BLOCKING,
            /// <summary>
            /// Timeout (in ms) to wait for a bind to complete.
            /// </summary>
            BindTimeoutInMsecs = CSDKPROPERTY.FLOW_BIND_TIMEOUT_MS,
            /// <summary>
            /// Face-to-face window size to be used by flow.
            /// </summary>
            WindowSize = CSDKPROPERTY.FLOW_WINDOWSIZE,
            /// <summary>
            /// <obsolete> Use AckMode instead. </obsolete>
            /// </summary>
            [Obsolete("Use AckMode instead ")]
            AutoAck = CSDKPROPERTY.FLOW_AUTOACK,
            /// <summary>
            /// Max number of retries for a flow to bind.
            /// </summary>
            BindRetries = CSDKPROPERTY.FLOW_MAX_BIND_TRIES,
            /// <summary>
            /// Interval (in ms) the flow waits before sending an acknowledgement.
            /// </summary>
            AckTimerInMsecs = CSDKPROPERTY.FLOW_ACK_TIMER_MS,
            /// <summary>
            /// Threshold percentage of the window size reached before acknowledging.
            /// </summary>
            AckThreshold = CSDKPROPERTY.FLOW_ACK_THRESHOLD,
            FlowStartState = CSDKPROPERTY.FLOW_START_STATE,
            Selector = CSDKPROPERTY.FLOW_SELECTOR,
            AckMode = CSDKPROPERTY.FLOW_ACKMODE,
            NoLocal = CSDKPROPERTY.FLOW_NO_LOCAL,
            ActiveFlowInd = CSDKPROPERTY.FLOW_ACTIVE_FLOW_IND,
            MaxUnackedMessages = CSDKPROPERTY.FLOW_MAX_UNACKED_MESSAGES,

            /// <summary>
            /// <obsolete> Use <see cref="ReplayStartLocationEx"/> instead.</obsolete>
            /// </summary>
            [Obsolete("Use ReplayStartLocationEx instead ")]
            ReplayStartLocation = CSDKPROPERTY.FLOW_REPLAY_START_LOCATION,
            /// <summary>
            /// Two PROPERTY names share one value. Any conversion from number to name, such as
            /// Utilities.ToEnum or ToString, may yield either name.
            /// </summary>
            ReplayStartLocationEx = CSDKPROPERTY.FLOW_REPLAY_START_LOCATION,
            MaxReconnectTries = CSDKPROPERTY.FLOW_MAX_RECONNECT_TRIES,
            ReconnectRetryIntervalMs = CSDKPROPERTY.FLOW_RECONNECT_RETRY_INTERVAL_MS,
            RequiredOutcomeFailed = CSDKPROPERTY.FLOW_REQUIRED_OUTCOME_FAILED,
            RequiredOutcomeRejected = CSDKPROPERTY.FLOW_REQUIRED_OUTCOME_REJECTED
        }
    }
}
