using System;
using System.Collections.Generic;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// Class EndpointProperties.
    /// Used to identify an endpoint.
    /// </summary>
    [Serializable]
    public class EndpointProperties : BaseProperties
    {
        /// <summary>
        /// permission names accepted by the broker
        /// </summary>
        internal static String[] EndpointPermissionToCSDKValues = new String[] { "n", "r", "c", "m", "d" };
        
        /// <summary>
        /// Defines the endpoint entity supported.
        /// </summary>
        internal enum ENDPOINT_ENTITY
        {
            /// <summary>
            /// These numbers are set explicitly rather than by order; they can be changed only if
            /// everything that reads them changes as well.
            /// </summary>
            QUEUE = 2,
            TE = 3,
            CLIENT_NAME = 4
        }

        internal enum CSDKPROPERTY
        {
            /// <summary>
            /// This order sets the numbers that PROPERTY below is built from; reordering it changes
            /// every public PROPERTY value.
            /// </summary>
            ENDPOINT_ID,
            ENDPOINT_NAME,
            ENDPOINT_DURABLE,
            ENDPOINT_PERMISSION,
            ENDPOINT_ACCESSTYPE,
            ENDPOINT_QUOTA_MB,
            ENDPOINT_MAXMSG_SIZE,
            ENDPOINT_RESPECTS_MSG_TTL,
            ENDPOINT_DISCARD_BEHAVIOR,
            ENDPOINT_MAXMSG_REDELIVERY,
        }

        ///<summary>
        ///EndpointPermission
        /// Specifies the permission for a durable broker endpoint.
        /// Relevant when creating a transactional resource, such as a queue or a topic endpoint.
        ///</summary>
        public enum EndpointPermission
        {
            None,
            ReadOnly,
            Consume,
            ModifyTopic,
            Delete
        }

        /// <summary>
        /// The EndpointAccessType
        /// Specifies the access-type for a durable broker endpoint.
        /// Relevant when creating a Queue or transactional Topic endpoint.
        /// </summary>
        public enum EndpointAccessType
        {
            NonExclusive,
            Exclusive,
        }

        /// <summary>
        /// The EndpointDiscardBehaviour
        /// <para>NOTIFY_SENDER_ON
        ///     When enabled, the broker sends CCSMP_SMF_NACK (message not acknowledged) to the sending client.
        /// </para>
        /// <para>NOTIFY_SENDER_OFF
        /// When disabled, the broker does not send CCSMP_SMF_NACK (message not acknowledged) to the sending client.
        /// </para>
        /// </summary>
        public enum EndpointDiscardBehavior
        {
            /// <summary>
            /// Numbering starts at 1, so 0 is not a valid discard behavior; null is used instead to
            /// mean that nothing is set.
            /// </summary>
            NotifySenderOn = 1,
            NotifySenderOff = 2,
        }

        /// <summary>
        /// EndpointProperty public Enum which maps the internal CSDKPROPERTY  one.
        /// </summary>
        public enum PROPERTY
        {
            MaxMsgSize = CSDKPROPERTY.ENDPOINT_MAXMSG_SIZE,
            Quota = CSDKPROPERTY.ENDPOINT_QUOTA_MB,
            AccessType = CSDKPROPERTY.ENDPOINT_ACCESSTYPE,
            DiscardBehavior = CSDKPROPERTY.ENDPOINT_DISCARD_BEHAVIOR,
            Permission = CSDKPROPERTY.ENDPOINT_PERMISSION,
            RespectsMsgTTL = CSDKPROPERTY.ENDPOINT_RESPECTS_MSG_TTL,
            MaxMsgRedelivery = CSDKPROPERTY.ENDPOINT_MAXMSG_REDELIVERY
        }

        /// <summary>
        ///  Initializes a new instance of the <see cref="EndpointProperties" /> class.
        /// </summary>
        public EndpointProperties()
        {
            MaxMsgSize = null;
            Quota = null;
            AccessType = null;
            Permission = null;
            // EndpointId, EndpointDurable and EndpointName are seeded because their getters unbox
            // without a null check; the public endpoint settings stay null until the caller sets
            // them.
            EndpointDurable = true;
            // TE is the default entity, which matches the summary on EndpointId; binding to a
            // queue means changing this value.
            EndpointId = ENDPOINT_ENTITY.TE;
            EndpointName = "";
            RespectsMsgTTL = null;
            DiscardBehavior = null;
            MaxMsgRedelivery = null;
        }

        #region Properties

        ///<summary>
        /// Indicates the endpoint type used when binding to it. Default is TE.
        ///</summary>
        internal ENDPOINT_ENTITY EndpointId
        {
            get
            {
                return (ENDPOINT_ENTITY) GetPropertyValue(CSDKPROPERTY.ENDPOINT_ID.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.ENDPOINT_ID.ToString(), value);
            }
        }

        ///<summary>
        /// Indicates whether the endpoint is durable. Default is true.
        ///</summary>
        internal Boolean EndpointDurable
        {
            get { return (Boolean) GetPropertyValue(CSDKPROPERTY.ENDPOINT_DURABLE.ToString()); }
            set { SetPropertyValue(CSDKPROPERTY.ENDPOINT_DURABLE.ToString(), value); }
        }

        ///<summary>
        /// Indicates the endpoint name used when binding to it. 
        /// </summary>
        internal String EndpointName
        {
            get { return (String) GetPropertyValue(CSDKPROPERTY.ENDPOINT_NAME.ToString()); }
            set { SetPropertyValue(CSDKPROPERTY.ENDPOINT_NAME.ToString() , value); }
        }

        ///<summary>
        /// The maximum message size allowed in the transactional data endpoint, in bytes. Valid values are 1 to max-message-size.  
        ///</summary>
        public Int32? MaxMsgSize
        {
            get { return (Int32?)GetPropertyValue(CSDKPROPERTY.ENDPOINT_MAXMSG_SIZE.ToString()); }
            set { SetPropertyValue(CSDKPROPERTY.ENDPOINT_MAXMSG_SIZE.ToString(), value); }
        }

        ///<summary>
        /// The maximum endpoint quota, in MB.
        /// Valid values are 0 to max-spool-usage.  
        ///</summary>
        public Int32? Quota
        {
            get { return (Int32?)GetPropertyValue(CSDKPROPERTY.ENDPOINT_QUOTA_MB.ToString()); }
            set { SetPropertyValue(CSDKPROPERTY.ENDPOINT_QUOTA_MB.ToString(), value); }
        }

        ///<summary>
        /// Indicates the access-type for the endpoint.
        ///</summary>
        public EndpointAccessType? AccessType
        {
            get { return (EndpointAccessType?)GetPropertyValue(CSDKPROPERTY.ENDPOINT_ACCESSTYPE.ToString()); }
            set { SetPropertyValue(CSDKPROPERTY.ENDPOINT_ACCESSTYPE.ToString(), value); }
        }

        ///<summary>
        /// When enabled, the broker sends CCSMP_SMF_NACK (message not acknowledged) to the sending client.
        ///</summary>
        public EndpointDiscardBehavior? DiscardBehavior
        {
            get { return (EndpointDiscardBehavior?)GetPropertyValue(CSDKPROPERTY.ENDPOINT_DISCARD_BEHAVIOR.ToString()); }
            set { SetPropertyValue(CSDKPROPERTY.ENDPOINT_DISCARD_BEHAVIOR.ToString(), value); }
        }

        /// <summary>
        /// Indicates the access permission for this endpoint.
        /// </summary>
        public EndpointPermission?  Permission
        {
            get { return (EndpointPermission?)GetPropertyValue(CSDKPROPERTY.ENDPOINT_PERMISSION.ToString()); }
            set { SetPropertyValue(CSDKPROPERTY.ENDPOINT_PERMISSION.ToString(), value); }
        }

        /// <summary>
        /// Indicates if the endpoint is respecting the message time-to-live property.
        /// </summary>
        public Boolean? RespectsMsgTTL
        {
            get { return (Boolean?)GetPropertyValue(CSDKPROPERTY.ENDPOINT_RESPECTS_MSG_TTL.ToString()); }
            set { SetPropertyValue(CSDKPROPERTY.ENDPOINT_RESPECTS_MSG_TTL.ToString() , value); }
        }

        /// <summary>
        /// The maximum number of times the redelivery of a specific message of the queue is attempted.
        /// </summary>
        public Int32? MaxMsgRedelivery
        {
            get { return (Int32?)GetPropertyValue(CSDKPROPERTY.ENDPOINT_MAXMSG_REDELIVERY.ToString()); }
            set { SetPropertyValue(CSDKPROPERTY.ENDPOINT_MAXMSG_REDELIVERY.ToString() , value); }
        }

        #endregion

        #region ToString
        /// <summary>
        ///  TO string method.
        /// </summary>
        /// <returns>String object representing the properties.</returns>
        public override String ToString()
        {
            return Utilities.ToString(this, typeof(PROPERTY));
        }
        #endregion
    }
}
