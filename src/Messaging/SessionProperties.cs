using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// Properties of an event broker session.
    /// </summary>
    /// <seealso cref="ISession"/>
    /// <seealso cref="Context.CreateSession(SessionProperties, EventHandler{MessageEventArgs}, EventHandler{SessionEventArgs})"/>
    [Serializable()]
    public class SessionProperties : BaseProperties
    {
        /// <summary>
        /// The default event broker port number for compressed connections.
        /// </summary>
        private const int DEFAULT_PORT_COMPRESSED = 55003;

        /// <summary>
        /// The default event broker port number for encrypted connections.
        /// </summary>
        private const int DEFAULT_PORT_ENCRYPTED = 55443;

        /// <summary>
        /// The default event broker port number for uncompressed connections.
        /// </summary>
        private const int DEFAULT_PORT_UNCOMPRESSED = 55555;

        /// <summary>
        /// The length limits here repeat the byte limits listed on the matching CSDKPROPERTY
        /// members below.
        /// </summary>
        internal const int SESSION_PROP_MAX_USERNAME_LEN = 189;
        internal const int SESSION_PROP_MAX_PASSWORD_LEN = 128;
        internal const int SESSION_PROP_MAX_HOST_LEN = 128;   // This is really MAX_HOST_LEN
        internal const int SESSION_PROP_MAX_HOSTS = 4;
        internal const int SESSION_PROP_MAX_APP_DESC = 254;   // Max length of application desc
        internal const int SESSION_PROP_MAX_CLIENT_NAME_LEN = 160;
        internal const int SESSION_PROP_MAX_VPN_NAME_LEN = 32;
        
        /// <summary>
        /// The empty-string defaults below mean the value is left unset.
        /// </summary>
        private const string TalvovioSessionPropDefaultUserName = "";  /* Do not default username. */
        private const string TalvovioSessionPropDefaultPassword = "";
        private const string TalvovioSessionPropDefaultVpnName = "";  /* Do not default vpn name */
        private const string TalvovioSessionPropDefaultClientName = "";
        private const string TalvovioSessionPropDefaultHost = "127.0.0.1";  /* Default format: "host[:port]" */
        private const string TalvovioSessionPropDefaultApplicationDescription = "";  /* by default no description */
        private const string TalvovioSessionPropDefaultReplyToDestination = "";       /* by default auto configure */
        private const string TalvovioSessionPropDefaultBindIP = "";  /* by default, use "0.0.0.0" to get address auto assigned by OS */
        private const string TalvovioSessionPropDefaultSSLProtocol = "";
        private const string TalvovioSessionPropDefaultSSLExcludedProtocols = "";
        private const string TalvovioSessionPropDefaultMinimumTlsProtocolVersion = "";
        private const string TalvovioSessionPropDefaultMaximumTlsProtocolVersion = "";
        /// <summary>
        /// Default cipher list, separated by commas and in order of preference.
        /// </summary>
        private const string TalvovioSessionPropDefaultSSLCipherSuite = "ECDHE-RSA-AES256-GCM-SHA384,"
                                                             + "ECDHE-RSA-AES256-SHA384,"
                                                             + "ECDHE-RSA-AES256-SHA,"
                                                             + "AES256-GCM-SHA384,"
                                                             + "AES256-SHA256,"
                                                             + "AES256-SHA,"
                                                             + "ECDHE-RSA-AES128-GCM-SHA256,"
                                                             + "ECDHE-RSA-AES128-SHA256,"
                                                             + "ECDHE-RSA-AES128-SHA,"
                                                             + "AES128-GCM-SHA256,"
                                                             + "AES128-SHA256,"
                                                             + "AES128-SHA";

        private const bool TalvovioSessionPropDefaultConnectBlocking = true;
        private const bool TalvovioSessionPropDefaultSendBlocking = true;
        private const bool TalvovioSessionPropDefaultSubscribeBlocking = true;
        private const bool TalvovioSessionPropDefaultIgnoreDupSubscriptionError = true;
        private const bool TalvovioSessionPropDefaultTcpNoDelay = true;
        private const bool TalvovioSessionPropDefaultClientMode = false;  /* Off for the API initially */
        private const bool TalvovioSessionPropDefaultGenerateReceiveTimestamp = false;
        private const bool TalvovioSessionPropDefaultGenerateSendTimestamp = false;
        private const bool TalvovioSessionPropDefaultIncludeSenderId = false;
        private const bool TalvovioSessionPropDefaultGenerateSequenceNumber = false;
        private const bool TalvovioSessionPropDefaultBlockWhileConnecting = true;
        private const bool TalvovioSessionPropDefaultReApplySubscriptions = false;
        private const bool TalvovioSessionPropDefaultTopicDispatch = false;
        private const bool TalvovioSessionPropDefaultSSLValidateCertificate = true;
        private const bool TalvovioSessionPropDefaultSSLValidateCertificateDate = true;
        private const bool TalvovioSessionPropDefaultSSLValidateCertificateHost = true;
        private const bool TalvoVioSessionPropDefaultGdWithWebTransport = false;

        /// <summary>
        /// A port of 0 means no explicit port, so the Port getter derives one from the host and the
        /// compression level.
        /// </summary>
        private const int TalvovioSessionPropDefaultPort = 0;  /* Port is determined by transport scheme (SMF or SMFS) */

        private const int TalvovioSessionPropDefaultBufferSize = 90000;  /* by default SDK buffer is 90K */
        /// <summary>
        /// 100 * 1000 = 100000 ms, that is 100 seconds.
        /// </summary>
        private const int TalvovioSessionPropDefaultBlockingWriteTimeoutInMsecs = (100 * 1000); /* Send timeout in ms */
        /// <summary>
        /// 30 * 1000 = 30000 ms, that is 30 seconds.
        /// </summary>
        private const int TalvovioSessionPropDefaultConnectTimeoutInMsecs = (30 * 1000);  /* Connect timeout in ms */
        private const int TalvovioSessionPropDefaultSocketSendBufSize = 90000;  /* by default socket send buffer is 90K */
        private const int TalvovioSessionPropDefaultSocketRcvBufSize = 150000;  /* by default socket rcv buffer is 150K */
        /// <summary>
        /// 3 * 1000 = 3000 ms. With the default limit of 3 intervals, about 9 seconds pass without
        /// a keepalive reply before the connection is judged lost.
        /// </summary>
        private const int TalvovioSessionPropDefaultKeepAliveIntervalInMsecs = 3 * 1000; /* Keepalive interval in ms. '0' for disable */
        private const int TalvovioSessionPropDefaultKeepAliveLimit = 3;  /* Keepalive intervals limit  */
        private const int TalvovioSessionPropDefaultMaxFlows = 100;  /* By default we want to have 100 flows/session as we are client */
        private const int TalvovioSessionPropDefaultPubWindowSize = 50;  /* by default guaranteed publisher window size */
        /// <summary>
        /// 2 * 1000 = 2000 ms.
        /// </summary>
        private const int TalvovioSessionPropDefaultPubAckTimer = 2 * 1000;  /* by default guaranteed publisher ack timer */
        /// <summary>
        /// 10 * 1000 = 10000 ms; this default is also used for ModifyPropertyTimeoutInMsecs.
        /// </summary>
        private const int TalvovioSessionPropDefaultSubscribeConfirmTimeout = (10 * 1000);  /* subscribe confirm timeout, given in ms */
        private const int TalvovioSessionPropDefaultSubscriberLocalPriority = 1; // Deprecated - not supported anymore
        private const int TalvovioSessionPropDefaultSubscriberNetworkPriority = 1; // Deprecated - not supported anymore
        private const int TalvovioSessionPropDefaultCompressionLevel = 0;  /* No compression by default */
        private const int TalvovioSessionPropDefaultPayloadCompressionLevel = 0;  /* No payload compression by default */
        private const int TalvovioSessionPropDefaultConnectRetries = 0;  /* 0 retries by default */
        private const int TalvovioSessionPropDefaultReconnectRetries = 0;  /* 0 retries by default */
        /// <summary>
        /// Also used as the default for ProvisionTimeoutInMsecs.
        /// </summary>
        private const int TalvovioSessionPropDefaultReconnectRetriesWait = 3000; /* 3 sec by default */

        /// <summary>
        /// Default maximum web payload size in bytes (1Mb).
        /// </summary>
        private const int TalvovioSessionPropDefaultWebMaxPayload = 1048576;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SessionProperties()
        {
            // Every property that a getter unboxes directly to a value type must get a value here,
            // because reading it before it is set would fail the cast.
            UserName                         = TalvovioSessionPropDefaultUserName;
            Password                         = TalvovioSessionPropDefaultPassword;
            VPNName                          = TalvovioSessionPropDefaultVpnName;
            // This value is set to null again further down, so null is what a new instance stores.
            VPNNameInUse                     = "";
            ClientName                       = TalvovioSessionPropDefaultClientName;
            Host                             = TalvovioSessionPropDefaultHost;
            Port                             = TalvovioSessionPropDefaultPort;
            ConnectBlocking                  = TalvovioSessionPropDefaultConnectBlocking;
            SendBlocking                     = TalvovioSessionPropDefaultSendBlocking;
            SubscribeBlocking                = TalvovioSessionPropDefaultSubscribeBlocking;
    
            SdkBufferSize                    = TalvovioSessionPropDefaultBufferSize; 
            BlockingWriteTimeoutInMsecs      = TalvovioSessionPropDefaultBlockingWriteTimeoutInMsecs;
            ConnectTimeoutInMsecs            = TalvovioSessionPropDefaultConnectTimeoutInMsecs;
            IgnoreDuplicateSubscriptionError = TalvovioSessionPropDefaultIgnoreDupSubscriptionError;
            TcpNoDelay                       = TalvovioSessionPropDefaultTcpNoDelay;
    
            SocketSendBufferSizeInBytes      = TalvovioSessionPropDefaultSocketSendBufSize; 
            SocketReceiveBufferSizeInBytes   = TalvovioSessionPropDefaultSocketRcvBufSize; 
            KeepAliveIntervalInMsecs         = TalvovioSessionPropDefaultKeepAliveIntervalInMsecs; 
            KeepAliveIntervalsLimit          = TalvovioSessionPropDefaultKeepAliveLimit;
    
            ClientDescription                = TalvovioSessionPropDefaultApplicationDescription;
            ClientMode                       = TalvovioSessionPropDefaultClientMode;
            BindIP                           = TalvovioSessionPropDefaultBindIP;
            ADPublishAckTimerInMsecs         = TalvovioSessionPropDefaultPubAckTimer;
            ADPublishWindowSize              = TalvovioSessionPropDefaultPubWindowSize;
            MaxFlowsPerSession               = TalvovioSessionPropDefaultMaxFlows;
            BlockWhileConnecting             = TalvovioSessionPropDefaultBlockWhileConnecting;
            SubscribeConfirmTimeoutInMsecs   = TalvovioSessionPropDefaultSubscribeConfirmTimeout;
    
            // VPNName is assigned again here with the same default.
            VPNName                          = TalvovioSessionPropDefaultVpnName;
            // Stored as null; the getter still reads this as "".
            VPNNameInUse                     = null;
            SubscriberLocalPriority          = TalvovioSessionPropDefaultSubscriberLocalPriority;
            SubscriberNetworkPriority        = TalvovioSessionPropDefaultSubscriberNetworkPriority;
            CompressionLevel                 = TalvovioSessionPropDefaultCompressionLevel;
    
            PayloadCompressionLevel          = TalvovioSessionPropDefaultPayloadCompressionLevel;

            ReapplySubscriptions             = TalvovioSessionPropDefaultReApplySubscriptions;
    
            GenerateReceiveTimestamps        = TalvovioSessionPropDefaultGenerateReceiveTimestamp;
            GenerateSendTimestamps           = TalvovioSessionPropDefaultGenerateSendTimestamp;
            IncludeSenderId                  = TalvovioSessionPropDefaultIncludeSenderId;
            GenerateSequenceNumber           = TalvovioSessionPropDefaultGenerateSequenceNumber;
    
            ConnectRetries                   = TalvovioSessionPropDefaultConnectRetries;
            ReconnectRetries                 = TalvovioSessionPropDefaultReconnectRetries;
            ReconnectRetriesWaitInMsecs      = TalvovioSessionPropDefaultReconnectRetriesWait;
            // Zero attempts per host by default.
            ConnectRetriesPerHost            = 0;
            // The provision timeout reuses the reconnect retry wait default, so it starts at 3000
            // ms.
            ProvisionTimeoutInMsecs          = TalvovioSessionPropDefaultReconnectRetriesWait;
    
            TopicDispatch                    = TalvovioSessionPropDefaultTopicDispatch;
            CalculateMessageExpiration       = false;
            VirtualRouterName                = null;
            UserIdentification               = null;           
            NoLocal                          = false;

            // The modify-property timeout reuses the subscribe confirm default of 10000 ms.
            ModifyPropertyTimeoutInMsecs     = TalvovioSessionPropDefaultSubscribeConfirmTimeout;

            // Per-message acknowledgement events by default.
            AckEventMode                     = AckMode.PER_MSG;

            MinimumTlsProtocolVersion = TalvovioSessionPropDefaultMinimumTlsProtocolVersion;
            MaximumTlsProtocolVersion        = TalvovioSessionPropDefaultMaximumTlsProtocolVersion;
            SSLValidateCertificate           = TalvovioSessionPropDefaultSSLValidateCertificate;
            SSLValidateCertificateDate       = TalvovioSessionPropDefaultSSLValidateCertificateDate;
            SSLValidateCertificateHost       = TalvovioSessionPropDefaultSSLValidateCertificateHost;
            SSLCipherSuites                  = TalvovioSessionPropDefaultSSLCipherSuite;
            SSLTrustStoreDir                 = null;
            SSLTrustedCommonNameList         = null;

            // Basic authentication is the default scheme.
            AuthenticationScheme             = AuthenticationSchemes.BASIC;
            SSLClientCertificateFile         = null;
            SSLClientPrivateKeyFile          = null;
            SSLClientPrivateKeyFilePassword  = null;
            SSLClientCertificate             = null;
            SSLTrustStore                    = null;
            KRBServiceName                   = null;

            // Left null so that GdReconnectFailAction reads as null until it is set.
            GdReconnectFailAction            = null;
            SSLConnectionDowngradeTo         = null;

            SSLExcludedProtocols             = TalvovioSessionPropDefaultSSLExcludedProtocols;
            // SSLProtocol starts as null, while SSLExcludedProtocols starts from its empty-string
            // default.
            SSLProtocol                      = null;
            GdWithWebTransport               = TalvoVioSessionPropDefaultGdWithWebTransport;
            OAuth2AccessToken                = null;
            OAuth2IssuerIdentifier           = null;
            OidcIdToken                      = null;
        }

        /// <summary>
        /// Create a session properties based on a dictionary.
        /// </summary>
        /// <param name="dictionary">The dictionary of properties and values. The key is the property
        /// enumeration name (case insensitive) and the value is the string encoded value. </param>
        /// <returns>A SessionProperties instance.</returns>
        public static SessionProperties FromDictionary(IDictionary<string, string> dictionary)
        {
            // The new instance starts from the constructor defaults, so keys not in the dictionary
            // keep their default values.
            SessionProperties props = new SessionProperties();
            // A null prefix is passed here, so keys are matched without any group prefix.
            Utilities.UpdateProperties(dictionary, props, null);
            return props;
        }

        /// <summary>
        /// Get a dictionary containing all properties and values.
        ///       
        /// </summary>
        /// <returns>The dictionary of properties. 
        /// The key is the property enumeration name (case insensitive) 
        /// and the value is the string encoded value.</returns>
        public IDictionary<string, string> ToDictionary()
        {
            // Keys come from the public PROPERTY enumeration, not from the internal CSDKPROPERTY
            // names used for storage.
            return Utilities.ToDictionary(PROPERTY_TYPE, this, null);
        }

        /// <summary>
        /// Create a session properties based on a dictionary of values with
        /// keys that all start with a common prefix.
        /// </summary>
        /// <param name="dictionary">The dictionary of properties and values. The key consists
        /// of the prefix, "." (dot character) and the property enumeration name (case insensitive) 
        /// and the value is the string encoded value.</param>
        /// <param name="prefix">The group prefix to remove from the dictionary prior
        /// to processing the properties.</param>
        /// <returns>A SessionProperties instance.</returns>
        public static SessionProperties FromDictionaryWithPrefix(IDictionary<string, string> dictionary, 
                                                                 string prefix)
        {
            // Keys not present in the dictionary keep their constructor defaults.
            SessionProperties props = new SessionProperties();
            // When no prefix is given, "SessionProperties" is used, so this matches the keys
            // written by ToDictionaryWithPrefix(null).
            Utilities.UpdateProperties(dictionary, 
                                       props, 
                                       (prefix == null) ? "SessionProperties" : prefix);
            return props;
        }

        /// <summary>
        /// Get a dictionary containing all properties and values. The keys all
        /// share a common prefix.
        ///       
        /// </summary>
        /// <param name="prefix">A prefix to add to all property names.</param>
        /// <returns>The dictionary of properties. 
        /// The key consists of the prefix, "." (dot character) and the property 
        /// enumeration name (case insensitive) and the value is the string encoded value.</returns>
        public IDictionary<string, string> ToDictionaryWithPrefix(string prefix)
        {
            // A null prefix becomes "SessionProperties", the same default used by
            // FromDictionaryWithPrefix, so the two round-trip.
            return Utilities.ToDictionary(PROPERTY_TYPE,
                                          this,
                                          (prefix == null) ? "SessionProperties" : prefix);
        }


        /// <summary>
        /// Property names passed to the base store are the ToString() names of these members, so
        /// renaming a member changes the stored key.
        /// </summary>
        internal enum CSDKPROPERTY {
            /** \brief UTF-8 string, max 189 bytes (excluding null terminator)
                excess will be truncated.
            */
            SESSION_USERNAME = 0,

            /** \brief UTF-8 string, max 128 bytes (excluding null terminator)
                excess will be truncated.
            */
            SESSION_PASSWORD,

            /** \brief UTF-8 string, max 160 bytes (excluding null terminator)
                excess will be truncated.
            */
            SESSION_CLIENT_NAME,

            /** \brief UTF-8 string, max 128 bytes (excluding null terminator)
                excess will be truncated.
            */
            SESSION_HOST,

            /** \brief 16-bit int */
            SESSION_PORT,

            /** \brief 32-bit int */
            SESSION_BUFFER_SIZE,

            /** \brief bool */
            SESSION_CONNECT_BLOCKING,

            /** \brief bool */
            SESSION_SEND_BLOCKING,

            /** \brief bool */
            SESSION_SUBSCRIBE_BLOCKING,

            /** \brief 32-bit int */
            SESSION_WRITE_TIMEOUT_MS,

            /** \brief 32-bit int */
            SESSION_CONNECT_TIMEOUT_MS,

            /** \brief bool */
            SESSION_IGNORE_DUP_SUBSCRIPTION_ERROR,

            /** \brief bool */
            SESSION_TCP_NODELAY,

            /** \brief 32-bit int */
            SESSION_SOCKET_SEND_BUF_SIZE,

            /** \brief 32-bit int */
            SESSION_SOCKET_RCV_BUF_SIZE,

            /** \brief 32-bit int in milliseconds */
            SESSION_KEEP_ALIVE_INTERVAL_MS,

            /** \brief 32-bit int */
            SESSION_KEEP_ALIVE_LIMIT,

            /** \brief UTF-8 string, max 254 bytes (excluding null terminator)
                excess will be truncated.
            */
            SESSION_APPLICATION_DESCRIPTION,

            /** \brief bool */
            SESSION_CLIENT_MODE,

            /** \brief UTF-8 string, max 128 bytes (excluding null terminator)
                excess will be truncated.
            */
            SESSION_BIND_IP,

            /** \brief 32-bit int */
            SESSION_MAX_FLOWS,

            /** \brief 32-bit int */
            SESSION_PUB_WINDOW_SIZE,

            /** \brief 32-bit int in ms (ack timer) */
            SESSION_PUB_ACK_TIMER,

            /** \brief bool */
            SESSION_BLOCK_WHILE_CONNECTING,

            /** \brief 32-bit int in ms */
            SESSION_SUBCONFIRM_TIMEOUT_MS,

            /** \brief UTF-8 string, max 32 bytes (excluding null terminator)
                excess will be truncated.
            */
            SESSION_VPN_NAME,

            /** \brief UTF-8 string, max 32 bytes (excluding null terminator)
                excess will be truncated.
            */
            SESSION_VPN_NAME_IN_USE,

            /** \brief 8-bit int */
            SESSION_SUBSCRIBER_LOCAL_PRIORITY,

            /** \brief 8-bit int */
            SESSION_SUBSCRIBER_NETWORK_PRIORITY,

            /** \brief 32-bit int */
            SESSION_COMPRESSION_LEVEL,

            /** \brief bool */
            SESSION_RCV_TIMESTAMP,

            /** \brief bool */
            SESSION_SEND_TIMESTAMP,

            /** \brief bool */
            SESSION_SEND_SENDER_ID,

            /** \brief bool */
            SESSION_SEND_SEQUENCE_NUMBER,

            /** \brief 32-bit int */
            SESSION_CONNECT_RETRIES,

            /** \brief 32-bit int */
            SESSION_RECONNECT_RETRIES,

            /** \brief 32-bit int */
            SESSION_RECONNECT_RETRY_WAIT_MS,

            /** \brief UTF-8 string, max 160 bytes (excluding null terminator)
                excess will be truncated.
            */
            SESSION_USER_ID,

            /** \brief UTF-8 string, max 128 bytes (excluding null terminator)
                excess will be truncated.
            */
            SESSION_REPLY_TO_DEFAULT_DEST,

            /** \brief bool */
            SESSION_REAPPLY_SUBSCRIPTIONS,

            /** \brief 32-bit int in ms (provision timeout)*/
            SESSION_PROVISION_TIMEOUT_MS,

            /** \brief bool */
            SESSION_TOPIC_DISPATCH,

            /** \brief bool */
            SESSION_CALCULATE_MESSAGE_EXPIRATION,

            /** \brief UTF-8 string, max 160 bytes (excluding null terminator)
                excess will be truncated.
            */
            SESSION_VIRTUAL_ROUTER_NAME,

            /** \brief 32-bit int */
            SESSION_CONNECT_RETRIES_PER_HOST,

            /** \brief bool (default FALSE) */
            SESSION_NO_LOCAL,

            /** \brief 32-bit int in bytes */
            SESSION_WEB_MAX_PAYLOAD,

            /** \brief bool */
            SESSION_TRANSPORT_SCHEME,

            /* OBSOLETE - this property is not supported anymore. */
            SESSION_WEB_USE_BROWSER_STACK, 

            /** \brief 32-bit int in milliseconds */
            SESSION_MODIFYPROP_TIMEOUT_MS,

            /** \brief enum - if true, session event EVENT_ACKNOWLEDGEMENT is sent for each acknowledgement, otherwise EVENT_ACKNOWLEDGEMENTS 
             *  that has a list of messages in superData(IMessage.SuperData). */
            SESSION_ACK_EVENT_MODE,

            /** \brief UTF-8 string, max 128 bytes (excluding null terminator)
                excess will be truncated.
            */
            SESSION_SSL_PROTOCOL,

            /** \brief UTF-8 string, max 128 bytes (excluding null terminator)
                excess will be truncated.
            */
            SESSION_SSL_EXCLUDED_PROTOCOLS,

            /** \brief bool */
            SESSION_SSL_VALIDATE_CERTIFICATE,

            /** \brief bool */
            SESSION_SSL_VALIDATE_CERTIFICATE_DATE,

            /** \brief bool */
            SESSION_SSL_VALIDATE_CERTIFICATE_HOST,

            /** \brief UTF-8 string */
            SESSION_SSL_CIPHER_SUITES,

            /** \brief UTF-8 string */
            SESSION_SSL_TRUST_STORE_DIR,

            /** \brief UTF-8 string */
            SESSION_SSL_TRUSTED_COMMON_NAME_LIST,

            /** \brief 32-bit string */
            SESSION_SCHEME,

            /** \brief enum */
            SESSION_AUTHENTICATION_SCHEME,

            /** \brief UTF-8 string */
            SESSION_SSL_CLIENT_CERTIFICATE_FILE,

            /** \brief UTF-8 string */
            SESSION_SSL_CLIENT_PRIVATE_KEY_FILE,

            /** \brief UTF-8 string */
            SESSION_SSL_CLIENT_PRIVATE_KEY_FILE_PASSWORD,

            /** \brief UTF-8 string */
            SESSION_KRB_SERVICE_NAME,

            /** \brief enum */
            SESSION_GD_RECONNECT_FAIL_ACTION,

            /** \brief UTF-8 string */
            SESSION_SSL_CONNECTION_DOWNGRADE_TO,

            /** \brief bool */
            SESSION_GUARANTEED_WITH_WEB_TRANSPORT,

            /** \brief UTF-8 string */
            SESSION_OAUTH2_ACCESS_TOKEN,

            /** \brief UTF-8 string */
            SESSION_OAUTH2_ISSUER_IDENTIFIER,

            /** \brief UTF-8 string */
            SESSION_OIDC_ID_TOKEN,

            /** \brief 32-bit int */
            SESSION_PAYLOAD_COMPRESSION_LEVEL,
            
            /** \brief UTF-8 string */
            SESSION_MINIMUM_TLS_PROTOCOL_VERSION,
            
            /** \brief UTF-8 string */
            SESSION_MAXIMUM_TLS_PROTOCOL_VERSION,
        }

        /// <summary>
        /// Names for the properties that hold certificate objects rather than text values.
        /// </summary>
        internal enum CSSDKPROPERTY
        {
            /** \brief (X509 data type) 
            */
            SESSION_SSL_CLIENT_CERTIFICATE_X509 = 0,

            /** \brief (X509Collection data type) 
            */
            SESSION_SSL_TRUST_STORE_COLLECTION
        }

        /// <summary>
        /// Names for the certificate properties as seen from outside.
        /// </summary>
        internal enum CSPROPERTY
        {
            /** \brief A X509 certificate.
            */
            SSLClientCertificate = 0,

            /** \brief A collection of X509 certificates.
            */
            SSLTrustStore
        }

        /// <summary>
        /// Mechanism for guaranteed message acknowledgement.
        /// </summary>
        /// <remarks>
        /// <para>For most applications, <c>PER_MSG</c> is the best choice if the volume of
        /// guaranteed messages is low.</para>
        /// <para><c>WINDOWED</c> is an option if the volume of guaranteed messages is high.
        /// However, your application should be prepared to reconnect if a session event occurs,
        /// because there is a small risk of message loss when using this acknowledgement mode.
        /// For details on message loss see Publisher Flow Control (technote 1077).</para>
        /// </remarks>
        public enum AckMode
        {
            /// <summary>
            /// Acknowledgements are handled per message.
            /// </summary>
            PER_MSG = 0,


            /// <summary>
            /// Time-dependent acknowledgements are sent every 100 milliseconds.
            /// </summary>
            WINDOWED = 1,
        }

        /// <summary>
        /// Reaction to Guaranteed Delivery reconnect failure condition.
        /// </summary>
        /// <remarks>
        /// <para>The range may be mapped or unmapped vRouter.
        /// If the mapped vRouter goes down, the router will auto level failback if and only if
        /// the SESSION_GD_RECONNECT_FAIL_ACTION is set to SESSION_GD_RECONNECT_FAIL_AUTO_RETRY.
        /// </para>
        /// </remarks>
        public enum GuaranteedDeliveryReconnectFailAction
        {
            /// <summary>
            /// Auto retry for versions upto and including 7.0.15 VMR / 9.6.0 HW Router.
            /// </summary>
            AUTO_RETRY = 0,

            /// <summary>
            /// Disconnect Session.
            /// </summary>
            DISCONNECT = 1,
        }

        /// <summary>
        /// Properties of a session.
        /// </summary>
        public enum PROPERTY
        {
            /// <summary>
            /// The client's event broker user name for authentication and provisioning.
            /// </summary>
            UserName = 0,

            /// <summary>
            /// The client's event broker password for authentication.
            /// </summary>
            Password,

            /// <summary>
            /// The unique descriptive name of a specific API client.
            /// </summary>
            ClientName,

            /// <summary>
            /// The event broker in a TCP Connection. 
            /// </summary>
            /// <remarks>
            /// The connection may be identified 
            /// with an IP address in dotted-decimal notation or as a host name. You can also specify a 
            /// port number after the address or host name, with a colon (:) separating the address or 
            /// host name and the port number.
            /// </remarks>
            Host,

            /// <summary>
            /// Use to set the event broker port for a secure or unsecured connection.
            /// </summary>
            /// <remarks>
            /// This will aoutomatically set the port expected by the event broker host. You can use a
            /// non-default port if the event broker host is configured with a protocol for non-default
            /// ports. If a port is given in the <see cref="Host"/> property, the setting for this property
            /// is ignored.   This property is deprecated.
            /// </remarks>
            [Obsolete("Port is deprecated")]
            Port,

            /// <summary>
            /// The size of the API's transmit/receive buffer is in bytes.
            /// </summary>
            /// <remarks>
            /// The valid range is 1-52000000 bytes. The setting affects the maximum size of a message that can be
            /// sent or received.
            /// </remarks>
            SdkBufferSize = 5,

            /// <summary>
            /// Deprecated. See <see cref="BlockWhileConnecting"/>.
            /// </summary>
            ConnectBlocking = 6,

            /// <summary>
            /// Blocking for API message sends.
            /// </summary>
            /// <remarks>
            /// The API offers both blocking and non-blocking send functions. If the default setting is used,
            /// a send function blocks until the message is transferred from the API's output buffer to the protocol
            /// stack. If this property is set to false, a send function may return immediately, before the API
            /// handles the message. 
            /// <para>Blocking waits are on the order of microseconds and are therefore seldom noticeable by the
            /// calling task. If this noticeable occurs, or if concerned with extreme low latency, an API
            /// self-heal send thread is available to further distribute processing for non-blocking sends.</para>
            /// </remarks>
            SendBlocking= 7,

            /// <summary>
            /// Blocking for subscription operations.
            /// </summary>
            /// <remarks>
            /// A confirmation handler is used to confirm a subscription. If set to false, use a 
            /// confirmation handler to track subscription success. For blocking, use the API event handler called 
            /// while waiting for a subscription confirmation.
            /// </remarks>
            SubscribeBlocking = 8,

    
            /// <summary>
            /// The timeout used to wait for API send blocking.
            /// </summary>
            /// <remarks>
            /// Specifies a timeout value to wait for blocking on send. If the send cannot complete before the 
            /// timeout expires, the call returns an error. The valid value must be greater than 0.
            /// </remarks>
            BlockingWriteTimeoutInMsecs = 9,
    
            /// <summary>
            /// For client session: The connection timeout interval in milliseconds.
            /// </summary>
            /// <remarks>
            /// If the API cannot connect within the time specified, it returns an error. If set to 0 there is no
            /// initial connection timeout. The valid value must be greater than or equal to 0.
            /// </remarks>
            ConnectTimeoutInMsecs = 10,

            /// <summary>
            /// Enables the API to ignore duplicate subscription errors.
            /// </summary>
            IgnoreDuplicateSubscriptionError = 11,

            /// <summary>
            /// Controls the TCP_NODELAY option of the client TCP socket.
            /// </summary>
            /// <remarks>
            /// Nagle's algorithm for TCP congestion control is disabled by checking the SESSION_TCP_NODELAY property. 
            /// Nagle prevents a TCP/IP connection from being flooded with small packets but there may be 
            /// situations in which a delay is undesirable. Setting the <see cref="TcpNoDelay"/> property to 
            /// true enables the TCP no-delay mode. This sends the data immediately preventing possible 
            /// excessive delays in the sending of data.
            /// </remarks>
            TcpNoDelay = 12,

            /// <summary>
            /// Sets the size of the client TCP channel socket send buffer (only used if non-zero).
            /// </summary>
            /// <remarks>
            /// The valid range is 131072 bytes (128K) through 52000000 bytes (52M-1). The value is a compromise between 
            /// preferred large socket buffers supplied by high-performance customers, offsetting the frequent 
            /// flow control stalls to the producing application.
            /// </remarks>
            SocketSendBufferSizeInBytes = 13,
    
            /// <summary>
            /// Sets the size of the client TCP channel socket receive buffer (only used if non-zero).
            /// </summary>
            /// <remarks>
            /// The valid range is 131072 bytes (128K) through 52000000 bytes (52M-1). The smaller default settings
            /// are suitable for most applications but the recommended setting for SDS is 512K for
            /// messages less than 4K, and 2M for messages that are larger. Solaris users likely also need to
            /// increment the limits for the corresponding settings in the Solaris kernel.
            /// </remarks>
            SocketReceiveBufferSizeInBytes = 14,

            /// <summary>
            /// Sets the application keepalive interval.
            /// </summary>
            /// <remarks>
            /// Specifies the interval (in milliseconds) at which to send application keepalive requests to the
            /// client. If left at 0 (zero), there are no keepalives. If set to a number greater than 0, keepalives
            /// will be sent at the specified interval which should be at least 50% greater than the <see cref="KeepAliveIntervalInMsecs"/>
            /// setting.
            /// </remarks>
            KeepAliveIntervalInMsecs = 15,

            /// <summary>
            /// Sets the number of keepalive intervals that must elapse before deciding the client has lost the connection.
            /// </summary>
            /// <remarks>
            /// If the client does not respond to a keepalive within this time period, the event broker disconnects the client.
            /// </remarks>
            KeepAliveIntervalsLimit = 16,

            /// <summary>
            /// The unique name of a specific API client description.
            /// </summary>
            /// <remarks>
            /// If left unset, the default value is any names you type in <see cref="ClientName"/>.
            /// </remarks>
            ClientDescription = 17,

            /// <summary>
            /// If true, the API is in client mode, otherwise it is in provider mode.
            /// </summary>
            /// <remarks>
            /// All sessions in the API must have the same mode. If the API has two sessions, a client 
            /// session and a provider session, only client mode is supported for all session connections. Provider 
            /// TCP connections are no longer supported. <b>This property has no effect and may be deprecated. Client mode is automatically detected by the API.</b>
            /// </remarks>
            [Obsolete("Setting this property has no effect; Client mode is automatically detected.")]
            ClientMode = 18,

            /// <summary>
            /// Specifies a network interface IP to bind on for outgoing traffic.
            /// </summary>
            BindIP = 19,

            /// <summary>
            /// Specifies the number of flows the API is entitled to use.
            /// </summary>
            /// <remarks>
            /// This property is deprecated.  This setting no longer has any effect.
            /// </remarks>
            MaxFlowsPerSession = 20,

            /// <summary>
            /// Specifies the number of published guaranteed messages the API buffers before flushing.
            /// </summary>
            /// <remarks>
            /// Setting this sets the maximum number of messages the API will buffer before flushing the publisher window. This is an
            /// integer, has valid range of 1 through 255, and default value is 50.
            /// </remarks>
            ADPublishWindowSize = 21,

            /// <summary>
            /// Specifies the duration the API waits before sending a publisher acknowledgement request.
            /// </summary>
            /// <remarks>
            /// Acknowledgement requests may also happen before emptying the publisher window or forcibly by the application by
            /// calling the flush function. The value is an integer in milliseconds and the default value is 2000 milliseconds.
            /// </remarks>
            ADPublishAckTimerInMsecs = 22,

            /// <summary>
            /// If true, connects are held when the API is in reconnect. If left at default
            /// (false), connection states exist for asynchronous behaviour. 
            /// </summary>
            /// <remarks>
            /// You can use this property instead of the “connect up” event to determine whether or not an API session is connected. 
            /// An API session may be blocked within a session->connect() call when the API enters the reconnect state, with blocking
            /// described by the BlockWhileConnecting setting. If set to blocking, the session connect call is held 
            /// in an internal connect routine, regardless of any connection failures that have occurred. The time frame for this 
            /// blocking is described by the connect timeout settings for reconnect retries/reconnect timeout interval.
            /// </remarks>
            BlockWhileConnecting = 23,

            /// <summary>
            /// The duration in milliseconds for a subscription confirmation to take place.
            /// </summary>
            /// <remarks>
            /// The default value, which is also the minimum value, is 10000 milliseconds (10 seconds).
            /// </remarks>
            SubscribeConfirmTimeoutInMsecs = 24,

            /// <summary>
            /// The name of an event broker's Message VPN to be selected upon connection.
            /// </summary>
            /// <remarks>
            /// If left at default (blank), uses the user's or client's default VPN.
            /// </remarks>
            VPNName = 25,

            /// <summary>
            /// The name of a specific event broker Message VPN currently in use.
            /// </summary>
            /// <remarks>
            /// If the API is not connected, a string will be empty (e.g. ""). When connected, the string will contain either the user's
            /// default VPN or the name of the VPN specified by the user. String memory is managed by the API. Do not try to assign a value. 
            /// </remarks>
            VPNNameInUse = 26,

            /// <summary>
            /// Deprecated. Replaced by Shared Subscriptions.
            /// </summary>
            [Obsolete("Replaced by Shared Subscriptions")]
            SubscriberLocalPriority = 27,

            /// <summary>
            /// Deprecated. Replaced by Shared Subscriptions.
            /// </summary>
            [Obsolete("Replaced by Shared Subscriptions")]
            SubscriberNetworkPriority = 28,

            /// <summary>
            /// Defines the level of compression that the API uses on transmitted data.
            /// </summary>
            /// <remarks>
            /// If not set (or set to 0 or false) compression is not used; 1-9 means gzip compression is used with the provided 
            /// level (where 1 is the fastest compression and 9 is the maximum compression) unless the compression package has
            /// not been installed on the system, in which case the API returns a session event on connecting; setting a value of 
            /// -1 means use the compression package’s default level (Z_BEST_SPEED).
            /// <para>Note that the event broker will compress any messages sent to a client. The event broker
            /// will automatically determine if the client is capable of decompressing data (provided the compression package is installed);
            /// if not, then the event broker will fall back to sending the data uncompressed. Ensure that the client has the 
            /// compression package installed if you need to send compressed data.</para>
            /// <para>Setting this property is generally used in isolated applications where the speed
            /// advantage of API-to-event-broker message compression is more necessary.
            /// </para>
            /// </remarks>
            CompressionLevel = 29,

            /// <summary>
            /// Defines the level of compression that the API uses on transmitted and received payloads.
            /// </summary>
            PayloadCompressionLevel = 71,

            /// <summary>
            /// Sets the generating of receive timestamps (similar to Ethernet driver timestamps) for incoming messages.
            /// </summary>
            GenerateReceiveTimestamps = 30,

            /// <summary>
            /// Set the generation of sender timestamps for outgoing messages.
            /// </summary>
            /// <remarks>
            /// May be disabled for specific messages by setting <see cref="IMessage.SenderTimestamp"/> to null after binary metadata
            /// is allocated by the API.
            /// </remarks>
            GenerateSendTimestamps = 31,

            /// <summary>
            /// Sets inclusion of sender IDs for outgoing messages.
            /// </summary>
            IncludeSenderId = 32,

            /// <summary>
            /// Sets Generation of sequence numbers for outgoing messages.
            /// </summary>
            /// <remarks>
            /// May be disabled for specific messages by setting <see cref="IMessage.SequenceNumber"/> to null after binary metadata
            /// is allocated by the API.
            /// </remarks>
            GenerateSequenceNumber = 33,

            /// <summary>
            /// Sets the number of connect retries to attempt.
            /// </summary>
            ConnectRetries = 34,

            /// <summary>
            /// Sets the number of automatic reconnect retries to attempt after a connection loss.
            /// </summary>
            ReconnectRetries = 35,

            /// <summary>
            /// Sets the wait interval in milliseconds between reconnect attempts.
            /// </summary>
            ReconnectRetriesWaitInMsecs = 36,

            /// <summary>
            /// This property is unused.
            /// </summary>
            UserIdentification = 37,

            /// <summary>
            /// The API default destination address used for point-to-point messaging.
            /// </summary>
            /// <remarks>
            /// It is formed by combining the client name with a system ID and then appending the name with "/".
            /// </remarks>
            P2PInboxInUse = 38,

            /// <summary>
            /// If enabled, the API will automatically reapply all subscriptions after a reconnection.
            /// </summary>
            /// <remarks>
            /// (This happens in addition to publishing a <see cref="SessionEvent"/> type EVENT_UP_NOTICE).
            /// </remarks>
            ReapplySubscriptions = 39,
    
            /// <summary>
            /// Sets the timeout (in milliseconds) for provision operations such as creating endpoints.
            /// </summary>
            /// <remarks>
            /// If the operation cannot complete before the timeout expires, the call should fail. Setting the 
            /// value to zero means the call will never return. The valid range begins at 0, with a default 0 (no 
            /// timeout). <b>This property is deprecated.</b>
            /// </remarks>
            ProvisionTimeoutInMsecs = 40,

            /// <summary>
            /// If enabled, the API will use the topic of the message to set the reply-to destination and topic sequence number.
            /// </summary>
            /// <remarks>
            /// The API will also strip off the request topic sequence number if it is present.
            /// </remarks>
            TopicDispatch = 41,

            /// <summary>
            /// If enabled, the API will set the message's expiration time to the send time plus the message's TimeToLive.
            /// </summary>
            CalculateMessageExpiration = 42,
    
            /// <summary>
            /// The internal address for the connected event broker's bridging Virtual Router.
            /// </summary>
            /// <remarks>
            /// If left blank, the API's VirtualRouterName will be autodetected after a successful connect. If not blank, 
            /// the user provided name will be masked against the event broker's configured "allowed names" patterns. 
            /// If a user provided name fails this masking, the session will fail to connect.  
            /// </remarks>
            VirtualRouterName = 43,
    
            /// <summary>
            /// Can be used to specify how many attempts the API should make to connect an event broker host.
            /// </summary>
            /// <remarks>
            /// If an event broker's HOST property has a host entry list, the API will iterate <see cref="ConnectRetriesPerHost"/> times
            /// before trying the next entry in the list. This attribute has no impact if an event broker's HOST
            /// property has only one host entry.
            /// </remarks>
            ConnectRetriesPerHost = 44,
    
            /// <summary>
            /// Sets the API to receive/not receive its own messages.
            /// </summary>
            NoLocal = 45,

            /// <summary>
            /// Sets the number of milliseconds for the API to wait for an event broker response when modifying
            /// a property on the event broker.
            /// </summary>
            ModifyPropertyTimeoutInMsecs = 49,

            /// <summary>
            /// The handling of guaranteed message acknowledgement events.
            /// </summary>
            AckEventMode = 50,

            /// <summary>
            /// Deprecated. The SSL protocols supported.
            /// </summary>
            SSLProtocol = 51,

            /// <summary>
            /// Deprecated. The SSL protocols excluded from connection negotiation.
            /// </summary>
            SSLExcludedProtocols = 52,

            /// <summary>
            /// Validation of the server certificate.
            /// </summary>
            SSLValidateCertificate = 53,

            /// <summary>
            /// Validation of the certificate dates.
            /// </summary>
            SSLValidateCertificateDate = 54,

            /// <summary>
            /// Validation of the certificate host name.
            /// </summary>
            SSLValidateCertificateHost = 55,

            /// <summary>
            /// The cipher suites supported.
            /// </summary>
            SSLCipherSuites = 56,

            /// <summary>
            /// The directory where trusted certificates reside.
            /// </summary>
            SSLTrustStoreDir = 57,

            /// <summary>
            /// The list of trusted Common Names accepted from the server.
            /// </summary>
            SSLTrustedCommonNameList = 58,

            /// <summary>
            /// The authentication scheme used when connecting to an event broker.
            /// </summary>
            AuthenticationScheme = 60,

            /// <summary>
            /// The file containing the client certificate.
            /// </summary>
            SSLClientCertificateFile = 61,

            /// <summary>
            /// The file containing the client private key.
            /// </summary>
            SSLClientPrivateKeyFile = 62,

            /// <summary>
            /// The password of the client private key file.
            /// </summary>
            SSLClientPrivateKeyFilePassword = 63,

            /// <summary>
            /// Kerberos service name.
            /// </summary>
            KRBServiceName = 64,

            /// <summary>
            /// GDReconnectFailAction - tell the API how to react to the GD reconnect failure condition.
            /// </summary>
            GdReconnectFailAction = 65,

            /// <summary>
            /// The transport to downgrade the connection to after authentication.
            /// </summary>
            SSLConnectionDowngradeTo = 66,

            /// <summary>
            /// bool when set to TRUE, allows Guaranteed session to communicate web transport.
            /// </summary>
            GdWithWebTransport = 67,

            /// <summary>
            /// OAuth2 access token, sent in place of the password under OAuth2 authentication.
            /// </summary>
            OAuth2AccessToken = 68,

            /// <summary>
            /// Issuer identifier of the OAuth provider.
            /// </summary>
            OAuth2IssuerIdentifier = 69,

            /// <summary>
            /// OIDC ID token, sent in place of the password under OIDC authentication.
            /// </summary>
            OidcIdToken = 70,

            /// <summary>
            /// The minimum TLS protocol version.
            /// </summary>
            MinimumTlsProtocolVersion = 72,

            /// <summary>
            /// The maximum TLS protocol version.
            /// </summary>
            MaximumTlsProtocolVersion = 73,
        }

        /// <summary>
        /// The client's event broker user name for authentication and provisioning.
        /// </summary>
        public string UserName
        {
            get
            {
                return (string)GetPropertyValue(CSDKPROPERTY.SESSION_USERNAME.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_USERNAME.ToString(), value);
            }
        }

        /// <summary>
        /// The client's event broker password for authentication.
        /// </summary>
        public string Password
        {
            get
            {
                return (string)GetPropertyValue(CSDKPROPERTY.SESSION_PASSWORD.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_PASSWORD.ToString(), value);
            }
        }

        /// <summary>
        /// The event broker host, optionally with a port.
        /// </summary>
        public string Host
        {
            get
            {
                // A null stored host reads as an empty string, which keeps the ToLowerInvariant
                // call in Port from throwing on null.
                object val = GetPropertyValue(CSDKPROPERTY.SESSION_HOST.ToString());
                if (val == null)
                {
                    return "";
                }
                return (string)val;
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_HOST.ToString(), value);
            }
        }

        /// <summary>
        /// The event broker port.
        /// </summary>
        /// <remarks>
        /// If not set, the port is derived from the transport scheme in <see cref="Host"/>
        /// and from <see cref="CompressionLevel"/>.
        /// </remarks>
        [Obsolete("Port is deprecated")]
        public int Port
        {
            get
            {
                // The stored value is unboxed straight to int, so this getter depends on the
                // constructor having stored a value under this key; a missing or null entry would
                // make the cast fail rather than fall through to the derived port.
                int port = (int)GetPropertyValue(CSDKPROPERTY.SESSION_PORT.ToString());
                if (port != 0)
                {
                    return port;
                }
                // Only reached when no explicit port is stored; a stored non-zero port always wins
                // over anything derived from the host string or compression level.
                string host = Host.ToLowerInvariant();
                if (host.Contains("tcps:") || host.Contains("smfs:"))
                {
                    return DEFAULT_PORT_ENCRYPTED;
                }
                if (CompressionLevel != 0)
                {
                    return DEFAULT_PORT_COMPRESSED;
                }
                return DEFAULT_PORT_UNCOMPRESSED;
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_PORT.ToString(), value);
            }
        }

        /// <summary>
        /// The size of the API's transmit/receive buffer in bytes.
        /// </summary>
        public int SdkBufferSize
        {
            get
            {
                return (int)GetPropertyValue(CSDKPROPERTY.SESSION_BUFFER_SIZE.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_BUFFER_SIZE.ToString(), value);
            }
        }

        /// <summary>
        /// Blocking for API message sends.
        /// </summary>
        public bool SendBlocking
        {
            get
            {
                return (bool)GetPropertyValue(CSDKPROPERTY.SESSION_SEND_BLOCKING.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_SEND_BLOCKING.ToString(), value);
            }
        }

        /// <summary>
        /// Blocking for subscription operations.
        /// </summary>
        public bool SubscribeBlocking
        {
            get
            {
                return (bool)GetPropertyValue(CSDKPROPERTY.SESSION_SUBSCRIBE_BLOCKING.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_SUBSCRIBE_BLOCKING.ToString(), value);
            }
        }

        /// <summary>
        /// The timeout in milliseconds used to wait for API send blocking.
        /// </summary>
        public int BlockingWriteTimeoutInMsecs
        {
            get
            {
                return (int)GetPropertyValue(CSDKPROPERTY.SESSION_WRITE_TIMEOUT_MS.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_WRITE_TIMEOUT_MS.ToString(), value);
            }
        }

        /// <summary>
        /// The connection timeout interval in milliseconds.
        /// </summary>
        public int ConnectTimeoutInMsecs
        {
            get
            {
                return (int)GetPropertyValue(CSDKPROPERTY.SESSION_CONNECT_TIMEOUT_MS.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_CONNECT_TIMEOUT_MS.ToString(), value);
            }
        }

        /// <summary>
        /// The timeout in milliseconds for provision operations.
        /// </summary>
        public int ProvisionTimeoutInMsecs
        {
            get
            {
                return (int)GetPropertyValue(CSDKPROPERTY.SESSION_PROVISION_TIMEOUT_MS.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_PROVISION_TIMEOUT_MS.ToString(), value);
            }
        }

        /// <summary>
        /// Controls the TCP_NODELAY option of the client TCP socket.
        /// </summary>
        public bool TcpNoDelay
        {
            get
            {
                return (bool)GetPropertyValue(CSDKPROPERTY.SESSION_TCP_NODELAY.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_TCP_NODELAY.ToString(), value);
            }
        }

        /// <summary>
        /// The size of the client TCP socket send buffer.
        /// </summary>
        public int SocketSendBufferSizeInBytes
        {
            get
            {
                return (int)GetPropertyValue(CSDKPROPERTY.SESSION_SOCKET_SEND_BUF_SIZE.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_SOCKET_SEND_BUF_SIZE.ToString(), value);
            }
        }

        /// <summary>
        /// The size of the client TCP socket receive buffer.
        /// </summary>
        public int SocketReceiveBufferSizeInBytes
        {
            get
            {
                return (int)GetPropertyValue(CSDKPROPERTY.SESSION_SOCKET_RCV_BUF_SIZE.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_SOCKET_RCV_BUF_SIZE.ToString(), value);
            }
        }

        /// <summary>
        /// Set the handling of message acknowledgements.
        /// </summary>
        /// <remarks>
        /// The API provides per-message or windowed acknowledgements.
        /// </remarks>
        public AckMode AckEventMode
        {
            get
            {
                // The stored value is unboxed straight to AckMode, so it must hold that enum type
                // and not a plain int.
                return (AckMode)GetPropertyValue(CSDKPROPERTY.SESSION_ACK_EVENT_MODE.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_ACK_EVENT_MODE.ToString(), value);
            }
        }

        /// <summary>
        /// Selection of retry or disconnect behavior when a Guaranteed Delivery reconnect fails.
        /// </summary>
        /// <remarks>
        /// This property only applies to Guaranteed Delivery sessions.
        /// </remarks>
        public GuaranteedDeliveryReconnectFailAction? GdReconnectFailAction
        {
            get
            {
                // Null is returned as null, so an unset action can be told apart from AUTO_RETRY,
                // whose value is 0.
                object val = GetPropertyValue(CSDKPROPERTY.SESSION_GD_RECONNECT_FAIL_ACTION.ToString());
                if (val == null)
                {
                    return null;
                }
                return (GuaranteedDeliveryReconnectFailAction)val;
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_GD_RECONNECT_FAIL_ACTION.ToString(), value);
            }
        }
   
        /// <summary>
        /// Specifies the protocols supported. 
        /// </summary>
        /// <remarks>
        /// It must be a case-insensitive string with the following sequences allowed: TLSv1, TLSv11, or TLSv12.
        /// Sequence is separated by a space or comma and allows control to optionally exclude specific
        /// versions. For example, TLSv1.1 is the version set if a protocol is not specified.
        /// This property is deprecated and replaced by <see cref="MinimumTlsProtocolVersion"/> and
        /// <see cref="MaximumTlsProtocolVersion"/>.
        /// </remarks>
        [Obsolete("SSLProtocol is deprecated, please use MinimumTlsProtocolVersion and MaximumTlsProtocolVersion instead")]
        public string SSLProtocol
        {
            get 
            {
                return (string)GetPropertyValue(CSDKPROPERTY.SESSION_SSL_PROTOCOL.ToString());
            }
            set 
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_SSL_PROTOCOL.ToString(), value);
            }
        }

        /// <summary>
        /// Specifies the versions of SSL protocol excluded for connection negotiation.
        /// </summary>
        /// <remarks>
        /// It is a case-insensitive string that allows the application to specify versions in a
        /// comma or space delimited string. Legal values are SSLv3, TLSv1, TLSv11, TLSv12 and SSLv2 (not recommended for security)
        /// This property is deprecated and replaced by <see cref="MinimumTlsProtocolVersion"/> and
        /// <see cref="MaximumTlsProtocolVersion"/>.
        /// </remarks>
        [Obsolete("SSLExcludedProtocols is deprecated, please use MinimumTlsProtocolVersion and MaximumTlsProtocolVersion instead")]
        public string SSLExcludedProtocols
        {
            get 
            {
                return (string)GetPropertyValue(CSDKPROPERTY.SESSION_SSL_EXCLUDED_PROTOCOLS.ToString());
            }
            set 
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_SSL_EXCLUDED_PROTOCOLS.ToString(), value);
            }
        }

        /// <summary>
        /// Lower bound on the TLS protocol version; starts as an empty string.
        /// </summary>
        public string MinimumTlsProtocolVersion
        {
            get
            {
                return (string)GetPropertyValue(CSDKPROPERTY.SESSION_MINIMUM_TLS_PROTOCOL_VERSION.ToString());
            }
            set
            {
               SetPropertyValue(CSDKPROPERTY.SESSION_MINIMUM_TLS_PROTOCOL_VERSION.ToString(), value);
            }
        }

        /// <summary>
        /// Upper bound on the TLS protocol version; starts as an empty string.
        /// </summary>
        public string MaximumTlsProtocolVersion
        {
            get
            {
                return (string)GetPropertyValue(CSDKPROPERTY.SESSION_MAXIMUM_TLS_PROTOCOL_VERSION.ToString());
            }
            set
            {
               SetPropertyValue(CSDKPROPERTY.SESSION_MAXIMUM_TLS_PROTOCOL_VERSION.ToString(), value);
            }
        }
               
        /// <summary>
        /// Sets the validate server certificate property.
        /// </summary>
        /// <remarks>
        /// Option is on or off. If on (the default), the server certificate is validated.
        /// </remarks>
        public bool SSLValidateCertificate
        {
            get 
            {
                return (bool)GetPropertyValue(CSDKPROPERTY.SESSION_SSL_VALIDATE_CERTIFICATE.ToString());
            }
            set 
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_SSL_VALIDATE_CERTIFICATE.ToString(), value);
            }
        }

        /// <summary>
        /// Sets the validate certificate dates property.
        /// </summary>
        /// <remarks>
        /// Option is on or off. If on (the default), the certificate dates are validated.
        /// </remarks>
        public bool SSLValidateCertificateDate
        {
            get 
            {
                return (bool)GetPropertyValue(CSDKPROPERTY.SESSION_SSL_VALIDATE_CERTIFICATE_DATE.ToString());
            }
            set 
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_SSL_VALIDATE_CERTIFICATE_DATE.ToString(), value);
            }
        }

        /// <summary>
        /// Sets the host name verification turned on or off.
        /// </summary>
        /// <remarks>
        /// If on (the default), certificate checks are made regarding the hostname entry in the certificate file (provided either in the
        /// Common Name attribute or multiple Alternate Name fields) with the hostname or IP address of the event broker that is
        /// being connected by the session. This is an inexpensive check that should normally not be turned off in production situations.
        /// </remarks>
        public bool SSLValidateCertificateHost
        {
            get 
            {
                return (bool)GetPropertyValue(CSDKPROPERTY.SESSION_SSL_VALIDATE_CERTIFICATE_HOST.ToString());
            }
            set 
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_SSL_VALIDATE_CERTIFICATE_HOST.ToString(), value);
            }
        }

        /// <summary>
        /// Set the encryption algorithms to the desired cipher suites supported.
        /// </summary>
        public string SSLCipherSuites
        {
            get 
            {
                return (string)GetPropertyValue(CSDKPROPERTY.SESSION_SSL_CIPHER_SUITES.ToString());
            }
            set 
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_SSL_CIPHER_SUITES.ToString(), value);
            }
        }

        /// <summary>
        /// Set the directory where trusted certificates reside.
        /// </summary>
        /// <remarks>
        /// Used for certificate validation.
        /// </remarks>
        public string SSLTrustStoreDir
        {
            get 
            {
                return (string)GetPropertyValue(CSDKPROPERTY.SESSION_SSL_TRUST_STORE_DIR.ToString());
            }
            set 
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_SSL_TRUST_STORE_DIR.ToString(), value);
            }
        }

        /// <summary>
        /// Sets the list of trusted Common Names that are accepted from the server.
        /// </summary>
        /// <remarks>
        /// Specify a case-sensitive comma-separated list of host Common Names (with wildcards) that the
        /// certificate may specify. This is an optional field, and is only enforced if an non-blank value is
        /// provided. If set, all host names must be on the list and no wildcard is accepted.
        /// For example, "mybroker.com,mybackupbroker.com,OtherSite,*.s2.mydomain.com".
        /// </remarks>
        public string SSLTrustedCommonNameList
        {
            get 
            {
                return (string)GetPropertyValue(CSDKPROPERTY.SESSION_SSL_TRUSTED_COMMON_NAME_LIST.ToString());
            }
            set 
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_SSL_TRUSTED_COMMON_NAME_LIST.ToString(), value);
            }
        }

        /// <summary>
        /// Sets the transport to downgrade the connection to after authentication.
        /// </summary>
        public string SSLConnectionDowngradeTo
        {
            get
            {
                return (string)GetPropertyValue(CSDKPROPERTY.SESSION_SSL_CONNECTION_DOWNGRADE_TO.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_SSL_CONNECTION_DOWNGRADE_TO.ToString(), value);
            }
        }

        /// <summary>
        /// Sets the authentication scheme used when connecting to an event broker (client username authentication
        /// versus Kerberos authentication).
        /// </summary>
        /// <remarks>
        /// By default, the SESSION_AUTHENTICATION_SCHEME is set to 
        /// SESSION_AUTHENTICATION_SCHEME_BASIC. If you wish to use Kerberos
        /// authentication, you can set this to 
        /// SESSION_AUTHENTICATION_SCHEME_GSS_KRB, as well as configure the session 
        /// properties SESSION_USERNAME, SESSION_PASSWORD, and SESSION_KRB_SERVICE_NAME 
        /// appropriately. It is also possible to connect using Kerberos authentication to
        /// a Kerberos-enabled event broker without possessing a ticket. When doing so, the API obtains the
        /// TGT automatically by retrieving the username and password through your callback function that has been 
        /// registered to the application context's log level INFO (by calling ContextLogFunc.Invoke(true) in C# or 
        /// ContextFactory.ContextLogFunction(ContextLogFunction) in Java). The "INFO string" specifies the desired user name 
        /// (which should be empty the first time it is requested), and the realm the user name is to be associated with in 
        /// the "Client Username@Realm" format. If the callback function cannot be registered at the log level INFO, the library 
        /// disconnects the session.
        /// </remarks>
        public AuthenticationSchemes AuthenticationScheme
        {
            get 
            {
                // The stored value is cast straight to AuthenticationSchemes, so a missing value
                // would fail here.
                return (AuthenticationSchemes)GetPropertyValue(CSDKPROPERTY.SESSION_AUTHENTICATION_SCHEME.ToString());
            }
            set 
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_AUTHENTICATION_SCHEME.ToString(), value);
            }
        }

        /// <summary>
        /// Sets the file in PEM format containing the signed client certificate.
        /// </summary>
        public string SSLClientCertificateFile
        {
            get
            {
                return (string)GetPropertyValue(CSDKPROPERTY.SESSION_SSL_CLIENT_CERTIFICATE_FILE.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_SSL_CLIENT_CERTIFICATE_FILE.ToString(), value);
            }
        }

        /// <summary>
        /// Sets the file containing the client private key.
        /// </summary>
        public string SSLClientPrivateKeyFile
        {
            get
            {
                return (string)GetPropertyValue(CSDKPROPERTY.SESSION_SSL_CLIENT_PRIVATE_KEY_FILE.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_SSL_CLIENT_PRIVATE_KEY_FILE.ToString(), value);
            }
        }

        /// <summary>
        /// Sets the private key password to use when accessing the private key from the client private key file.
        /// </summary>
        /// <remarks>
        /// If blank and the private key file is protected, the client is called back for the password with level INFO 
        /// until either a correct password is returned or the key is abandoned.
        /// </remarks>
        public string SSLClientPrivateKeyFilePassword
        {
            get
            {
                return (string)GetPropertyValue(CSDKPROPERTY.SESSION_SSL_CLIENT_PRIVATE_KEY_FILE_PASSWORD.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_SSL_CLIENT_PRIVATE_KEY_FILE_PASSWORD.ToString(), value);
            }
        }

        /// <summary>
        /// Sets client certificate (*.NET only).
        /// </summary>
        public X509Certificate2 SSLClientCertificate
        {
            get
            {
                return (X509Certificate2) GetPropertyValue(
                    CSSDKPROPERTY.SESSION_SSL_CLIENT_CERTIFICATE_X509.ToString());
            }
            set
            {
                // The certificate object itself is stored through the reference setter rather than
                // being converted to text, which is why it uses a name from CSSDKPROPERTY instead
                // of CSDKPROPERTY.
                SetReferencePropertyValue(
                    CSSDKPROPERTY.SESSION_SSL_CLIENT_CERTIFICATE_X509.ToString(), 
                    value);
            }
        }

        /// <summary>
        /// Sets the client public certificate trust chain (*.NET only).
        /// </summary>
        /// <remarks>
        /// This sets the local certificate trust store, containing all trusted public 
        /// certificates. 
        /// It is not required to explicitly populate this if certificates are added to the 
        /// Windows trust store, as this will be queried internally.
        /// Additionally, some certificates will not need to be provided here if they are
        /// included in the Java trust chain or Windows certificate chain.
        /// </remarks>
        public X509CertificateCollection SSLTrustStore
        {
            get
            {
                X509CertificateCollection store = (X509CertificateCollection)
                    GetPropertyValue(CSSDKPROPERTY.SESSION_SSL_TRUST_STORE_COLLECTION.ToString());
                if (store != null)
                {
                    // A fresh copy is returned on each read, so callers cannot add to or remove
                    // from the stored trust store through the returned collection.
                    return new X509CertificateCollection(store);
                }
                return null;
            }
            set
            {
                // A null value is passed through unchanged so that the stored reference is
                // cleared.
                X509CertificateCollection collection = value;
                if (value != null)
                {
                    // The caller's collection is copied into a new X509Certificate2Collection, so
                    // later changes the caller makes to its own collection do not reach the stored
                    // trust store.
                    collection = new X509Certificate2Collection();
                    collection.AddRange(value);
                }
                SetReferencePropertyValue(
                    CSSDKPROPERTY.SESSION_SSL_TRUST_STORE_COLLECTION.ToString(), 
                    collection);
            }
        }

        /// <summary>
        /// Sets the Kerberos service name.
        /// </summary>
        /// <remarks>
        /// When connecting to an event broker using Kerberos authentication, you need to specify the service name that the client
        /// Kerberos library will use as the key for obtaining the service ticket. The value this property should be set to is likely
        /// "SMS", but will depend on the settings in the event broker server CCSMP. Contact your event broker administrator for details.
        /// </remarks>
        public string KRBServiceName
        {
            get 
            {
                return (string)GetPropertyValue(CSDKPROPERTY.SESSION_KRB_SERVICE_NAME.ToString());
            }
            set 
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_KRB_SERVICE_NAME.ToString(), value);
            }
        }

        /// <summary>
        /// If true, duplicate subscriptions returns a subscribe confirm event with the warning response code.
        /// </summary>
        /// <remarks>
        /// Explicit subscribe requests sent when the subscription already exists results in a
        /// <see cref="Session.SessionEvent"/> Event.SUBSCRIPTION_ERROR event (with a
        /// response code from the event broker of 13 -- “Subscription Already Present”).
        /// </remarks>
        public bool IgnoreDuplicateSubscriptionError
        {
            get 
            {
                return (bool)GetPropertyValue(CSDKPROPERTY.SESSION_IGNORE_DUP_SUBSCRIPTION_ERROR.ToString());
            }
            set 
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_IGNORE_DUP_SUBSCRIPTION_ERROR.ToString(), value);
            }
        }

        /// <summary>
        /// Sets the client application keepalive messages to the event broker.
        /// </summary>
        /// <remarks>
        /// In addition to the client keepalive, there are also lower level Transmission Control Protocol (TCP) keepalives.
        /// The default interval for TCP keepalives is often 7200 seconds (over two hours). Check your TCP settings.
        /// </remarks>
        public int KeepAliveIntervalInMsecs
        {
            get 
            {
                return (int)GetPropertyValue(CSDKPROPERTY.SESSION_KEEP_ALIVE_INTERVAL_MS.ToString());
            }
            set 
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_KEEP_ALIVE_INTERVAL_MS.ToString(), value);
            }
        }

        /// <summary>
        /// Sets the number of keepalive intervals before the API decides the event broker is not available.
        /// </summary>
        public int KeepAliveIntervalsLimit
        {
            get 
            {
                return (int)GetPropertyValue(CSDKPROPERTY.SESSION_KEEP_ALIVE_LIMIT.ToString());
            }
            set 
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_KEEP_ALIVE_LIMIT.ToString(), value);
            }
        }

        /// <summary>
        /// The descriptive name of a specific API client. Optional
        /// </summary>
        /// <remarks>
        /// You can set the client name when creating a session. If you do not, the API will provide a default client name,
        /// formed from the word <c>systemID</c> followed by a unique client ID number.
        /// </remarks>
        public string ClientName
        {
            get
            {
                return (string)GetPropertyValue(CSDKPROPERTY.SESSION_CLIENT_NAME.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_CLIENT_NAME.ToString(), value);
            }
        }

        /// <summary>
        /// The description of a specific API client.
        /// </summary>
        public string ClientDescription
        {
            get
            {
                return (string)GetPropertyValue(CSDKPROPERTY.SESSION_APPLICATION_DESCRIPTION.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_APPLICATION_DESCRIPTION.ToString(), value);
            }
        }

        /// <summary>
        /// If true, the API will be in client mode. 
        /// </summary>
        /// <remarks>This
        /// property is deprecated. All sessions in the API must have the same
        /// mode. If there are two sessions from the same API, a client session
        /// and a provider session, only client mode is supported for all session
        /// connections.
        /// </remarks>
        [Obsolete("Setting this property has no effect; Client mode is automatically detected")]
        public bool ClientMode
        {
            get 
            {
                return (bool)GetPropertyValue(CSDKPROPERTY.SESSION_CLIENT_MODE.ToString());
            }
            set 
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_CLIENT_MODE.ToString(), value);
            }
        }

        /// <summary>
        /// Specifies a network card IP to bind on for outgoing traffic.
        /// </summary>
        public string BindIP
        {
            get 
            {
                return (string)GetPropertyValue(CSDKPROPERTY.SESSION_BIND_IP.ToString());
            }
            set 
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_BIND_IP.ToString(), value);
            }
        }

        /// <summary>
        /// Sets the number of flows per session.
        /// </summary>
        /// <remarks>
        /// This setting no longer has any effect on the maximum number of flows allowed per session.
        /// </remarks>
        [Obsolete("MaxFlowsPerSession no longer has any effect on the maximum number of flows allowed per session.")]
        public int MaxFlowsPerSession
        {
            get 
            {
                return (int)GetPropertyValue(CSDKPROPERTY.SESSION_MAX_FLOWS.ToString());
            }
            set 
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_MAX_FLOWS.ToString(), value);
            }
        }

        /// <summary>
        /// Sets the one-half the maximum size of the publish window.
        /// </summary>
        /// <remarks>
        /// Once this size is reached, the API sends an acknowledgement request, blocks
        /// sending the next message, and waits for an acknowledgement
        /// response from the event broker.
        /// </remarks>
        public int ADPublishWindowSize
        {
            get
            {
                return (int)GetPropertyValue(CSDKPROPERTY.SESSION_PUB_WINDOW_SIZE.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_PUB_WINDOW_SIZE.ToString(), value);
            }
        }

        /// <summary>
        /// Sets the maximum time the API holds unacknowledged messages.
        /// </summary>
        /// <remarks>
        /// If the receiver does not receive a publisher acknowledgement before expiration,
        /// the API sends an acknowledgement request. When the receiver
        /// receives a publisher acknowledgement request, the receiver sends a publisher
        /// acknowledgement.
        /// </remarks>
        public int ADPublishAckTimerInMsecs
        {
            get
            {
                return (int)GetPropertyValue(CSDKPROPERTY.SESSION_PUB_ACK_TIMER.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_PUB_ACK_TIMER.ToString(), value);
            }
        }

        /// <summary>
        /// Deprecated. See <see cref="BlockWhileConnecting"/>.
        /// </summary>
        public bool ConnectBlocking
        {
            get
            {
                return (bool)GetPropertyValue(CSDKPROPERTY.SESSION_CONNECT_BLOCKING.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_CONNECT_BLOCKING.ToString(), value);
            }
        }

        /// <summary>
        /// The duration in milliseconds for a subscription confirmation to take place.
        /// </summary>
        public int SubscribeConfirmTimeoutInMsecs
        {
            get
            {
                return (int)GetPropertyValue(CSDKPROPERTY.SESSION_SUBCONFIRM_TIMEOUT_MS.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_SUBCONFIRM_TIMEOUT_MS.ToString(), value);
            }
        }

        /// <summary>
        /// The name of an event broker's Message VPN to be selected upon connection.
        /// </summary>
        public string VPNName
        {
            get
            {
                return (string)GetPropertyValue(CSDKPROPERTY.SESSION_VPN_NAME.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_VPN_NAME.ToString(), value);
            }
        }

        /// <summary>
        /// The name of the event broker Message VPN currently in use.
        /// </summary>
        /// <remarks>
        /// Empty when not connected.
        /// </remarks>
        public string VPNNameInUse
        {
            get
            {
                // A null stored value reads as an empty string; the constructor stores null here,
                // so a new instance reports "".
                string vpnName = (string)GetPropertyValue(CSDKPROPERTY.SESSION_VPN_NAME_IN_USE.ToString());
                if (vpnName != null)
                {
                    return vpnName;
                }
                return "";
            }
            // The setter is private, so outside code sets this value only through
            // Util_SetVPNNameInUse.
            private set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_VPN_NAME_IN_USE.ToString(), value);
            }
        }

        /// <summary>
        /// Internal way to record the VPN name in use, since the public setter is private.
        /// </summary>
        internal void Util_SetVPNNameInUse(string vpnNameStr)
        {
            SetPropertyValue(CSDKPROPERTY.SESSION_VPN_NAME_IN_USE.ToString(), vpnNameStr);
        }

        /// <summary>
        /// Deprecated. Replaced by Shared Subscriptions.
        /// </summary>
        [Obsolete("Replaced by Shared Subscriptions")]
        public int SubscriberLocalPriority
        {
            get
            {
                return (int)GetPropertyValue(CSDKPROPERTY.SESSION_SUBSCRIBER_LOCAL_PRIORITY.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_SUBSCRIBER_LOCAL_PRIORITY.ToString(), value);
            }
        }

        /// <summary>
        /// Deprecated. Replaced by Shared Subscriptions.
        /// </summary>
        [Obsolete("Replaced by Shared Subscriptions")]
        public int SubscriberNetworkPriority
        {
            get
            {
                return (int)GetPropertyValue(CSDKPROPERTY.SESSION_SUBSCRIBER_NETWORK_PRIORITY.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_SUBSCRIBER_NETWORK_PRIORITY.ToString(), value);
            }
        }

        /// <summary>
        /// Defines the level of compression that the API uses on transmitted data.
        /// </summary>
        public int CompressionLevel
        {
            get
            {
                return (int)GetPropertyValue(CSDKPROPERTY.SESSION_COMPRESSION_LEVEL.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_COMPRESSION_LEVEL.ToString(), value);
            }
        }

        /// <summary>
        /// Generation of receive timestamps for incoming messages.
        /// </summary>
        public bool GenerateReceiveTimestamps
        {
            get
            {
                return (bool)GetPropertyValue(CSDKPROPERTY.SESSION_RCV_TIMESTAMP.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_RCV_TIMESTAMP.ToString(), value);
            }
        }

        /// <summary>
        /// Generation of sender timestamps for outgoing messages.
        /// </summary>
        public bool GenerateSendTimestamps
        {
            get
            {
                return (bool)GetPropertyValue(CSDKPROPERTY.SESSION_SEND_TIMESTAMP.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_SEND_TIMESTAMP.ToString(), value);
            }
        }

        /// <summary>
        /// Inclusion of sender IDs in outgoing messages.
        /// </summary>
        public bool IncludeSenderId
        {
            get
            {
                return (bool)GetPropertyValue(CSDKPROPERTY.SESSION_SEND_SENDER_ID.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_SEND_SENDER_ID.ToString(), value);
            }
        }

        /// <summary>
        /// Generation of sequence numbers for outgoing messages.
        /// </summary>
        public bool GenerateSequenceNumber
        {
            get
            {
                return (bool)GetPropertyValue(CSDKPROPERTY.SESSION_SEND_SEQUENCE_NUMBER.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_SEND_SEQUENCE_NUMBER.ToString(), value);
            }
        }

        /// <summary>
        /// The number of connection attempts per host entry.
        /// </summary>
        public int ConnectRetriesPerHost
        {
            get
            {
                return (int)GetPropertyValue(CSDKPROPERTY.SESSION_CONNECT_RETRIES_PER_HOST.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_CONNECT_RETRIES_PER_HOST.ToString(), value);
            }
        }

        /// <summary>
        /// The number of connect retries to attempt.
        /// </summary>
        public int ConnectRetries
        {
            get
            {
                return (int)GetPropertyValue(CSDKPROPERTY.SESSION_CONNECT_RETRIES.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_CONNECT_RETRIES.ToString(), value);
            }
        }

        /// <summary>
        /// The number of reconnect retries to attempt after a connection loss.
        /// </summary>
        public int ReconnectRetries
        {
            get
            {
                return (int)GetPropertyValue(CSDKPROPERTY.SESSION_RECONNECT_RETRIES.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_RECONNECT_RETRIES.ToString(), value);
            }
        }

        /// <summary>
        /// The wait interval in milliseconds between reconnect attempts.
        /// </summary>
        public int ReconnectRetriesWaitInMsecs
        {
            get
            {
                return (int)GetPropertyValue(CSDKPROPERTY.SESSION_RECONNECT_RETRY_WAIT_MS.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_RECONNECT_RETRY_WAIT_MS.ToString(), value);
            }
        }

        /// <summary>
        /// Sets an event broker host's accessibility.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The <see cref="Host"/> property contains a list of host DNS names or IP addresses of event brokers
        /// that the API could connect to within a HA redundancy group or DR site. The API will attempt to connect to 
        /// the listed host with blocking (<see cref="BlockWhileConnecting"/> = true) or non-blocking (<see cref="BlockWhileConnecting"/> = false)
        /// (for self-healing affects. The blocking setting (default) provides that the API will attempt to connect
        /// to an unaccessible event broker host for a length of time described by the duration of
        /// (<see cref="ConnectRetries"/> => <see cref="ConnectRetriesPerHost"/>) x (<see cref="ConnectRetriesPerHost"/> => <see cref="ConnectRetriesPerHost"/>) x
        /// (<see cref="ConnectTimeoutInMsecs"/>) 
        /// before giving up and reporting a connect failure to the API.  
        /// </para> 
        /// <para>
        /// If <see cref="BlockWhileConnecting"/> was false, a connect failure session event will be sent to the API, and
        /// continued attempts to connect will continue on with a duration of approximately another (
        /// (<see cref="ConnectRetries"/> => <see cref="ConnectRetriesPerHost"/>) x (<see cref="ConnectRetriesPerHost"/> => <see cref="ConnectRetriesPerHost"/>) x
        /// (<see cref="ConnectTimeoutInMsecs"/>); 
        /// but the API application can continue processing while session connect continues in the
        /// background.
        /// </para>
        /// </remarks>
        public bool BlockWhileConnecting
        {
            get
            {
                return (bool)GetPropertyValue(CSDKPROPERTY.SESSION_BLOCK_WHILE_CONNECTING.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_BLOCK_WHILE_CONNECTING.ToString(), value);
            }
        }

        /// <summary>
        /// Sets the session user identification.
        /// </summary>
        /// <remarks>
        /// Blank means this property has not been set.  This property is unused.
        /// </remarks>
        public string UserIdentification
        {
            get
            {
                // A KeyNotFoundException from the lookup is caught here, so a missing key and a
                // null value both read as an empty string.
                try
                {
                    string userId = (string)GetPropertyValue(CSDKPROPERTY.SESSION_USER_ID.ToString());
                    return (userId == null) ? "" : userId;
                }
                catch (KeyNotFoundException)
                {
                    return "";
                }
            }
            private set
            {
                // Possibly clear the value
                SetPropertyValue(CSDKPROPERTY.SESSION_USER_ID.ToString(), value);
            }
        }

        /// <summary>
        /// Internal way to set the user identification, since the public setter is private.
        /// </summary>
        internal void Util_SetUserIdentification(string value)
        {
            // Possibly clear the value
            SetPropertyValue(CSDKPROPERTY.SESSION_USER_ID.ToString(), value);
        }
  
        /// <summary>
        /// Default destination used for automation.
        /// </summary>
        /// <remarks>
        /// It would be similar to the unode name and vrouter name concatenated. This allows 
        /// Point-to-Point messages build on the inbox prefix.
        /// </remarks>
        public string P2PInboxInUse
        {
            get
            {
                string val = Util_GetP2PInboxBase();
                // An empty base is returned as it is, so the inbox topic is only built when a base
                // has been recorded.
                if (val.Equals(""))
                {
                    return val;
                }
                return TopicUtil.GetP2PInboxTopic(val);
            }
        }

        internal string Util_GetP2PInboxBase()
        {
            // A missing key and a null value both give an empty base, which P2PInboxInUse treats
            // as having no inbox.
            try
            {
                string val = (string)GetPropertyValue(CSDKPROPERTY.SESSION_REPLY_TO_DEFAULT_DEST.ToString());
                return (val == null) ? "" : val;
            }
            catch (KeyNotFoundException)
            {
                return "";
            }
        }

        /// <summary>
        /// Records the base that P2PInboxInUse builds the inbox topic from; null or empty leaves
        /// P2PInboxInUse empty.
        /// </summary>
        internal void Util_SetP2PInboxBase(string value)
        {
            SetPropertyValue(CSDKPROPERTY.SESSION_REPLY_TO_DEFAULT_DEST.ToString(), value);
        }

        /// <summary>
        /// Automatic reapplication of all interests.
        /// </summary>
        /// <remarks>
        /// If true, a client with reapply all interests after a reconnection.
        /// </remarks>
        public bool ReapplySubscriptions
        {
            get
            {
                return (bool)GetPropertyValue(CSDKPROPERTY.SESSION_REAPPLY_SUBSCRIPTIONS.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_REAPPLY_SUBSCRIPTIONS.ToString(), value);
            }
        }

        /// <summary>
        /// Sets API topic destination lookups for automation.
        /// </summary>
        /// <remarks>
        /// False by default. When TopicDispatch is false, applications do not require a payload type indicator. 
        /// This indicator specifies the meaning of the payload as defined by the application. When TopicDispatch is true, 
        /// specific topics are supported by the API and sent to the application for handling. The application
        /// is then required to indicate the payload type to the receiving API. Setting this property
        /// to true has additional performance cost.
        /// </remarks>
        public bool TopicDispatch
        {
            get
            {
                return (bool)GetPropertyValue(CSDKPROPERTY.SESSION_TOPIC_DISPATCH.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_TOPIC_DISPATCH.ToString(), value);
            }
        }

        /// <summary>
        /// Automatic calculation of message expiration.
        /// </summary>
        public bool CalculateMessageExpiration
        {
            get
            {
                return (bool)GetPropertyValue(CSDKPROPERTY.SESSION_CALCULATE_MESSAGE_EXPIRATION.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_CALCULATE_MESSAGE_EXPIRATION.ToString(), value);
            }
        }

        /// <summary>
        /// Virtual router name mask used for session connections.
        /// </summary>
        /// <remarks>
        /// Setting this restricts session connects to that host.  This setting will be masked against the connected event broker's 
        /// "allow-routernames" configuration settings. The masking will ensure the provided name falls within the allowed names for
        /// the event broker, or fail otherwise.  Blank means this property has not been set.
        /// </remarks>
        public string VirtualRouterName
        {
            get
            {
                // A null stored value reads as an empty string; the constructor stores null, so an
                // unset name reads as "".
                string vrname = (string)GetPropertyValue(CSDKPROPERTY.SESSION_VIRTUAL_ROUTER_NAME.ToString());
                if (vrname != null)
                {
                    return vrname;
                }
                return "";
            }
            private set
            {
                // May clear the value
                SetPropertyValue(CSDKPROPERTY.SESSION_VIRTUAL_ROUTER_NAME.ToString(), value);
            }
        }
    
        /// <summary>
        /// Internal way to set the virtual router name, since the public setter is private; null
        /// reads back as "".
        /// </summary>
        internal void Util_SetVirtualRouterName(string value)
        {
            // May clear the value
            SetPropertyValue(CSDKPROPERTY.SESSION_VIRTUAL_ROUTER_NAME.ToString(), value);
        }

        /// <summary>
        /// Setting to only receive messages from clients outside of this API, or to all messages.
        /// </summary>
        public bool NoLocal
        {
            get
            {
                return (bool)GetPropertyValue(CSDKPROPERTY.SESSION_NO_LOCAL.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_NO_LOCAL.ToString(), value);
            }
        }

        /// <summary>
        /// Timeout in ms; wait for event broker reply after sending Client Information (0: don't wait)
        /// </summary>
        public int ModifyPropertyTimeoutInMsecs
        {
            get
            {
                return (int)GetPropertyValue(CSDKPROPERTY.SESSION_MODIFYPROP_TIMEOUT_MS.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_MODIFYPROP_TIMEOUT_MS.ToString(), value);
            }
        }

        /// <summary>
        /// bool when set to TRUE, allows Guaranteed session to communicate web transport. 
        /// </summary>
        /// <remarks>
        /// The client will use SSL on the https port (default 80) to allow guaranteed messaging to be firewall friendly.
        /// </remarks>
        public bool GdWithWebTransport
        {
            get
            {
                // A missing value reads as false instead of failing the unboxing cast, unlike most
                // bool properties in this class.
                return (bool)(GetPropertyValue(CSDKPROPERTY.SESSION_GUARANTEED_WITH_WEB_TRANSPORT.ToString()) ?? false);
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_GUARANTEED_WITH_WEB_TRANSPORT.ToString(), value);
            }
        }

        /// <summary>
        /// Access Token for OAuth2 authorization.
        /// </summary>
        /// <remarks>
        /// Passed instead of password when using OAuth2 authentication type.
        /// </remarks>
        public string OAuth2AccessToken
        {
            get
            {
                return (string)GetPropertyValue(CSDKPROPERTY.SESSION_OAUTH2_ACCESS_TOKEN.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_OAUTH2_ACCESS_TOKEN.ToString(), value);
            }
        }

        /// <summary>
        /// Issuer Identifier of OAuth provider.
        /// </summary>
        /// <remarks>
        /// Passed as client certificate when using web transport and OAuth2
        /// authentication type.
        /// </remarks>
        public string OAuth2IssuerIdentifier
        {
            get
            {
                return (string)GetPropertyValue(CSDKPROPERTY.SESSION_OAUTH2_ISSUER_IDENTIFIER.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_OAUTH2_ISSUER_IDENTIFIER.ToString(), value);
            }
        }

        /// <summary>
        /// ID Token for OIDC authorization.
        /// </summary>
        /// <remarks>
        /// Passed instead of password when using OIDC authentication type.
        /// To be used with web transport.
        /// </remarks>
        public string OidcIdToken
        {
            get
            {
                return (string)GetPropertyValue(CSDKPROPERTY.SESSION_OIDC_ID_TOKEN.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_OIDC_ID_TOKEN.ToString(), value);
            }
        }

        /// <summary>
        /// Defines the level of compression that the API uses on transmitted 
        /// and received data.
        /// </summary>
        public int PayloadCompressionLevel
        {
            get
            {
                return (int)GetPropertyValue(CSDKPROPERTY.SESSION_PAYLOAD_COMPRESSION_LEVEL.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.SESSION_PAYLOAD_COMPRESSION_LEVEL.ToString(), value);
            }
        }

        public override String ToString()
        {
            // Formats the values using the public PROPERTY names, the same keys that ToDictionary
            // uses.
            return Utilities.ToString(this, PROPERTY_TYPE);
        }

        internal void Validate()
        {
        }

        /// <summary>
        /// Names of the public PROPERTY enumeration, used as the key set for the dictionary and
        /// text conversions.
        /// </summary>
        private static Type PROPERTY_TYPE = typeof(PROPERTY);
    }
}
