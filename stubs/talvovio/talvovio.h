/* Stand-in for the native libtalvovio library: declarations shared by the C# P/Invoke layer and the C replacement. */
/*
 * This header is the contract between src/Messaging/Native/Interop (NativeAPI.cs, Structs.cs,
 * Delegates.cs, CustomMarshaller.cs) and the C replacement of libtalvovio built from stubs/talvovio/.
 * Every exported function below is one [DllImport] member of NativeAPI, same name, cdecl. The
 * comment on each says what the C# caller (MAdapter.cs and the classes above it) expects.
 *
 * General rules:
 *  - Target: 64-bit Linux (LP64). Struct layouts below are checked by the _Static_asserts at the end.
 *  - Every enum crosses as a 32-bit int carrying the number of its C# declaration. Do not build with
 *    -fshort-enums. A C# bool crosses as a 4-byte int (talvovio_bool_t): 0 = false, 1 = true.
 *  - Strings passed in are NUL-terminated UTF-8, owned by the caller and freed right after the call:
 *    copy what you keep. Byte buffers passed in are valid only during the call; an empty one may
 *    arrive as (NULL, 0).
 *  - Strings handed out through a `const char **` are NUL-terminated UTF-8 in native storage that
 *    stays valid at least until the object they belong to is next modified or freed; C# decodes them
 *    at once. A byte pointer handed out with TALVOVIO_OK is never NULL, even for length 0.
 *  - Caller-buffer strings (char *buffer, uint32_t bufferSize): write the NUL-terminated value.
 *    If it does not fit, either return TALVOVIO_FAIL ("buffer too small") or write a truncated,
 *    terminated value of bufferSize - 1 bytes: C# then retries with a doubled buffer (1 KB .. 128 KB).
 *    FAIL must mean only "buffer too small" there; an unknown property name is TALVOVIO_NOT_FOUND.
 *  - Every return other than TALVOVIO_OK records the calling thread's last error (subCode,
 *    responseCode, text), returned by GetLastError right after. ResetLastError clears it.
 *  - Destroy/free/close functions taking a handle by pointer write NULL into it on OK; a handle that
 *    is already NULL is a no-op returning OK. Messages, containers, contexts, transacted and cache
 *    sessions are also freed from the .NET finalizer thread, in any order, even after
 *    ClientCleanup: unknown, stale or already-destroyed handles must give TALVOVIO_FAIL (subcode
 *    TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE) and never crash (keep a registry of live objects).
 *  - Callbacks of all sessions, flows, timers and cache sessions of one context run on that
 *    context's single thread, one at a time, in order, with no native lock held (the C# handlers
 *    call back in: send, ack, free, subscribe, destroy). Once a destroy, unsubscribe or unregister
 *    call has returned, that object's callbacks are not called again. Blocking calls
 *    (SessionSendRequest, FlowReceiveMsg, blocking connect/bind/subscribe, cache requests) must not
 *    deadlock when called from a context's own thread.
 *  - Correlation pointers (void *correlationTag) passed to subscribe, unsubscribe, provision and
 *    modify calls are small integer ids cast to pointers. When a call with a non-NULL correlation
 *    returns OK or IN_PROGRESS, exactly one matching confirmation event follows later on the
 *    session event callback carrying the same pointer in talvovio_session_eventCallbackInfo_t.correlation
 *    (SubscriptionOk/SubscriptionError, ProvisionOk/ProvisionError, TEUnsubscribeOk/TEUnsubscribeError,
 *    ModifyPropertyOk/ModifyPropertyFail). For any other result no event follows.
 *
 * Property lists (`const char *const *props`): a NULL-terminated array of pointers, alternating name
 * and value ("NAME0", "VALUE0", "NAME1", "VALUE1", ..., NULL), all UTF-8, built by
 * CustomMarshaller.DoMarshal from a C# properties object. The array itself may be NULL (= empty).
 * Names are the C# CSDKPROPERTY member names of the properties class:
 *    ClientInitialize         ContextFactoryProperties.CSDKPROPERTY  (GLOBAL_*)
 *    ContextCreate            ContextProperties.CSDKPROPERTY         (CONTEXT_*)
 *    SessionCreate, ModifyProperties, ModifyClientInfo, SessionGetProperty
 *                             SessionProperties.CSDKPROPERTY         (SESSION_*)
 *    FlowCreate, TransactedSessionCreateFlow, FlowGetProperty
 *                             FlowProperties.CSDKPROPERTY            (FLOW_*, ENDPOINT_*), plus
 *                             "FLOW_BROWSER" = "1" for queue browser flows (BrowserImpl.cs)
 *    SessionProvision, SessionDeprovision, SessionTopicSubscribeToEndpoint/UnsubscribeFromEndpoint
 *                             EndpointProperties.CSDKPROPERTY        (ENDPOINT_*)
 *    SessionCreateTransactedSession  TransactedSessionProperties.CSDKPROPERTY (TRANSACTEDSESSION_*)
 *    SolcacheCreateSession    CacheSessionProperties.CSDKPROPERTY    (CACHESESSION_*)
 * Unset (null) C# values are left out of the list. Value text (CustomMarshaller.ToNativeValue):
 *    booleans          exactly "1" / "0"
 *    integers          decimal, e.g. "55555", "-1"
 *    enums             decimal number of the C# member (BIND_ENTITY: SUB=1, QUEUE=2, TE=3;
 *                      ENDPOINT_ENTITY: QUEUE=2, TE=3, CLIENT_NAME=4; MessageAckMode: AutoAck=1,
 *                      ClientAck=2; EndpointAccessType: NonExclusive=0, Exclusive=1;
 *                      EndpointDiscardBehavior: NotifySenderOn=1, NotifySenderOff=2), except:
 *    ENDPOINT_PERMISSION  one letter: None "n", ReadOnly "r", Consume "c", ModifyTopic "m", Delete "d"
 *    SESSION_ACK_EVENT_MODE            "SESSION_ACK_EVENT_MODE_PER_MSG" | "SESSION_ACK_EVENT_MODE_WINDOWED"
 *    SESSION_AUTHENTICATION_SCHEME     "SESSION_AUTHENTICATION_SCHEME_BASIC" | "..._CLIENT_CERTIFICATE"
 *                                      | "..._GSS_KRB" | "..._OAUTH2"
 *    SESSION_GD_RECONNECT_FAIL_ACTION  "SESSION_GD_RECONNECT_FAIL_AUTO_RETRY" | "SESSION_GD_RECONNECT_FAIL_DISCONNECT"
 *    FLOW_REPLAY_START_LOCATION        "BEGINNING", "DATE:<UTC seconds since 1970, decimal>", or a
 *                                      replication group message id in the text form RMIDToString
 *                                      writes (a flow replays the spooled messages from there on)
 *    strings           as given
 * Values read back (SessionGetProperty, FlowGetProperty) must use the same text: C# parses booleans
 * as exactly "1", integers with Convert.ToInt32, flow/endpoint enums as decimal numbers (an
 * ENDPOINT_PERMISSION as its letter), the three session enums by the names above. A property never
 * set reads back as the native default in the same format.
 */
#ifndef TALVOVIO_H
#define TALVOVIO_H

#include <stdint.h>
#include <stddef.h>

#ifdef __cplusplus
extern "C" {
#endif

#if defined(__GNUC__)
#define TALVOVIO_API __attribute__((visibility("default")))
#else
#define TALVOVIO_API
#endif

/* ---------------------------------------------------------------------------------------------
 * Basic types
 * ------------------------------------------------------------------------------------------- */

typedef int32_t talvovio_bool_t;          /* C# bool (UnmanagedType.Bool): 0 or 1 */

typedef void *talvovio_context_pt;        /* handles: opaque to C#, compared with NULL only */
typedef void *talvovio_session_pt;
typedef void *talvovio_flow_pt;
typedef void *talvovio_transactedSession_pt;
typedef void *talvovio_cacheSession_pt;
typedef void *talvovio_msg_pt;
typedef void *talvovio_container_pt;      /* SDT map or stream */

/* ---------------------------------------------------------------------------------------------
 * Enums declared in C# (numbers copied from the C# declarations)
 * ------------------------------------------------------------------------------------------- */

/* ReturnCode (Messaging/ReturnCode.cs) */
typedef enum talvovio_returnCode {
    TALVOVIO_OK = 0,
    TALVOVIO_WOULD_BLOCK = 1,
    TALVOVIO_IN_PROGRESS = 2,
    TALVOVIO_NOT_READY = 3,
    TALVOVIO_EOS = 4,
    TALVOVIO_NOT_FOUND = 5,
    TALVOVIO_NOEVENT = 6,
    TALVOVIO_INCOMPLETE = 7,
    TALVOVIO_ROLLBACK = 8,
    TALVOVIO_FAIL = -1
} talvovio_returnCode_t;

/* SessionEvent (Messaging/SessionEvent.cs) */
typedef enum talvovio_sessionEvent {
    TALVOVIO_SESSION_EVENT_UP_NOTICE = 0,
    TALVOVIO_SESSION_EVENT_DOWN_ERROR = 1,
    TALVOVIO_SESSION_EVENT_CONNECT_FAILED_ERROR = 2,
    TALVOVIO_SESSION_EVENT_REJECTED_MESSAGE_ERROR = 3,
    TALVOVIO_SESSION_EVENT_SUBSCRIPTION_ERROR = 4,
    TALVOVIO_SESSION_EVENT_MESSAGE_TOO_BIG_ERROR = 5,
    TALVOVIO_SESSION_EVENT_ACKNOWLEDGEMENT = 6,
    TALVOVIO_SESSION_EVENT_ASSURED_DELIVERY_DOWN = 8,
    TALVOVIO_SESSION_EVENT_TE_UNSUBSCRIBE_ERROR = 9,
    TALVOVIO_SESSION_EVENT_TE_UNSUBSCRIBE_OK = 10,
    TALVOVIO_SESSION_EVENT_CAN_SEND = 11,
    TALVOVIO_SESSION_EVENT_RECONNECTING = 12,
    TALVOVIO_SESSION_EVENT_RECONNECTED = 13,
    TALVOVIO_SESSION_EVENT_PROVISION_ERROR = 14,
    TALVOVIO_SESSION_EVENT_PROVISION_OK = 15,
    TALVOVIO_SESSION_EVENT_SUBSCRIPTION_OK = 16,
    TALVOVIO_SESSION_EVENT_VIRTUAL_ROUTER_NAME_CHANGED = 17,
    TALVOVIO_SESSION_EVENT_MODIFY_PROPERTY_OK = 18,
    TALVOVIO_SESSION_EVENT_MODIFY_PROPERTY_FAIL = 19,
    TALVOVIO_SESSION_EVENT_REPUBLISH_UNACKED_MESSAGES = 20
} talvovio_sessionEvent_t;

/* FlowEvent (Messaging/FlowEvent.cs) */
typedef enum talvovio_flowEvent {
    TALVOVIO_FLOW_EVENT_UP_NOTICE = 0,
    TALVOVIO_FLOW_EVENT_DOWN_ERROR = 1,
    TALVOVIO_FLOW_EVENT_BIND_FAILED_ERROR = 2,
    TALVOVIO_FLOW_EVENT_REJECTED_MESSAGE_ERROR = 3,
    TALVOVIO_FLOW_EVENT_PARENT_SESSION_DOWN = 4,
    TALVOVIO_FLOW_EVENT_FLOW_ACTIVE = 5,
    TALVOVIO_FLOW_EVENT_FLOW_INACTIVE = 6,
    TALVOVIO_FLOW_EVENT_RECONNECTING = 7,
    TALVOVIO_FLOW_EVENT_RECONNECTED = 8
} talvovio_flowEvent_t;

/* MessageOutcome (Messaging/MessageOutcome.cs) */
typedef enum talvovio_msgOutcome {
    TALVOVIO_OUTCOME_ACCEPTED = 0,
    TALVOVIO_OUTCOME_FAILED = 2,
    TALVOVIO_OUTCOME_REJECTED = 3
} talvovio_msgOutcome_t;

/* SolLogLevel (Messaging/SolLogLevel.cs); the log callback uses it as an index 0..7 */
typedef enum talvovio_logLevel {
    TALVOVIO_LOG_EMERGENCY = 0,
    TALVOVIO_LOG_ALERT = 1,
    TALVOVIO_LOG_CRITICAL = 2,
    TALVOVIO_LOG_ERROR = 3,
    TALVOVIO_LOG_WARNING = 4,
    TALVOVIO_LOG_NOTICE = 5,
    TALVOVIO_LOG_INFO = 6,
    TALVOVIO_LOG_DEBUG = 7
} talvovio_logLevel_t;

/* MessageDump (Messaging/MessageDump.cs), passed as uint32 */
typedef enum talvovio_msgDumpMode {
    TALVOVIO_MSGDUMP_BRIEF = 0,
    TALVOVIO_MSGDUMP_FULL = 1
} talvovio_msgDumpMode_t;

/* MessageCacheStatus (Messaging/MessageCacheStatus.cs) */
typedef enum talvovio_cacheStatus {
    TALVOVIO_CACHE_STATUS_INVALID = -1,
    TALVOVIO_CACHE_STATUS_LIVE = 0,
    TALVOVIO_CACHE_STATUS_CACHED = 1,
    TALVOVIO_CACHE_STATUS_SUSPECT = 2
} talvovio_cacheStatus_t;

/* MessageDeliveryMode (Messaging/MessageDeliveryMode.cs), passed as uint32 */
typedef enum talvovio_deliveryMode {
    TALVOVIO_DELIVERY_MODE_DIRECT = 0,
    TALVOVIO_DELIVERY_MODE_PERSISTENT = 16,
    TALVOVIO_DELIVERY_MODE_NON_PERSISTENT = 32
} talvovio_deliveryMode_t;

/* SDKErrorSubcode (Messaging/SDKErrorSubcode.cs); obsolete C# aliases left out */
typedef enum talvovio_subCode {
    TALVOVIO_SUBCODE_OK = 0,
    TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE = 1,
    TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE = 2,
    TALVOVIO_SUBCODE_PARAM_CONFLICT = 3,
    TALVOVIO_SUBCODE_INSUFFICIENT_SPACE = 4,
    TALVOVIO_SUBCODE_OUT_OF_RESOURCES = 5,
    TALVOVIO_SUBCODE_INTERNAL_ERROR = 6,
    TALVOVIO_SUBCODE_OUT_OF_MEMORY = 7,
    TALVOVIO_SUBCODE_PROTOCOL_ERROR = 8,
    TALVOVIO_SUBCODE_FACTORY_INIT_NOT_CALLED = 9,
    TALVOVIO_SUBCODE_TIMEOUT = 10,
    TALVOVIO_SUBCODE_KEEP_ALIVE_FAILURE = 11,
    TALVOVIO_SUBCODE_SESSION_NOT_ESTABLISHED = 12,
    TALVOVIO_SUBCODE_OPERATING_SYSTEM_ERROR = 13,
    TALVOVIO_SUBCODE_COMMUNICATION_ERROR = 14,
    TALVOVIO_SUBCODE_USER_DATA_TOO_LARGE = 15,
    TALVOVIO_SUBCODE_TOPIC_TOO_LARGE = 16,
    TALVOVIO_SUBCODE_INVALID_TOPIC_SYNTAX = 17,
    TALVOVIO_SUBCODE_XML_PARSE_ERROR = 18,
    TALVOVIO_SUBCODE_LOGIN_FAILURE = 19,
    TALVOVIO_SUBCODE_INVALID_VIRTUAL_ADDRESS = 20,
    TALVOVIO_SUBCODE_CLIENT_DELETE_IN_PROGRESS = 21,
    TALVOVIO_SUBCODE_TOO_MANY_CLIENTS = 22,
    TALVOVIO_SUBCODE_SUBSCRIPTION_ALREADY_PRESENT = 23,
    TALVOVIO_SUBCODE_SUBSCRIPTION_NOT_FOUND = 24,
    TALVOVIO_SUBCODE_SUBSCRIPTION_INVALID = 25,
    TALVOVIO_SUBCODE_SUBSCRIPTION_OTHER = 26,
    TALVOVIO_SUBCODE_CONTROL_OTHER = 27,
    TALVOVIO_SUBCODE_DATA_OTHER = 28,
    TALVOVIO_SUBCODE_LOG_FILE_ERROR = 29,
    TALVOVIO_SUBCODE_MESSAGE_TOO_LARGE = 30,
    TALVOVIO_SUBCODE_SUBSCRIPTION_TOO_MANY = 31,
    TALVOVIO_SUBCODE_INVALID_SESSION_OPERATION = 32,
    TALVOVIO_SUBCODE_TOPIC_MISSING = 33,
    TALVOVIO_SUBCODE_ASSURED_MESSAGING_NOT_ESTABLISHED = 34,
    TALVOVIO_SUBCODE_ASSURED_MESSAGING_STATE_ERROR = 35,
    TALVOVIO_SUBCODE_QUEUE_NAME_TOPIC_CONFLICT = 36,
    TALVOVIO_SUBCODE_QUEUE_NAME_TOO_LARGE = 37,
    TALVOVIO_SUBCODE_QUEUE_NAME_INVALID_MODE = 38,
    TALVOVIO_SUBCODE_MAX_TOTAL_MESSAGE_SIZE_EXCEEDED = 39,
    TALVOVIO_SUBCODE_DATA_BLOCK_ALREADY_EXISTS = 40,
    TALVOVIO_SUBCODE_NO_STRUCTURED_DATA_IN_CONTAINER = 41,
    TALVOVIO_SUBCODE_STRUCTURED_DATA_CONTAINER_BUSY = 42,
    TALVOVIO_SUBCODE_INVALID_STRUCTURED_DATA_CONVERSION = 43,
    TALVOVIO_SUBCODE_ATTEMPT_TO_MODIFY_SESSION_PROPERTY_WHEN_NOT_IDLE = 44,
    TALVOVIO_SUBCODE_MESSAGE_VPN_NOT_ALLOWED = 45,
    TALVOVIO_SUBCODE_CLIENT_NAME_INVALID = 46,
    TALVOVIO_SUBCODE_MESSAGE_VPN_UNAVAILABLE = 47,
    TALVOVIO_SUBCODE_CLIENT_USER_NAME_IS_SHUTDOWN = 48,
    TALVOVIO_SUBCODE_DYNAMIC_CLIENTS_NOT_ALLOWED = 49,
    TALVOVIO_SUBCODE_CLIENT_NAME_ALREADY_IN_USE = 50,
    TALVOVIO_SUBCODE_CACHE_NO_DATA = 51,
    TALVOVIO_SUBCODE_CACHE_SUSPECT_DATA = 52,
    TALVOVIO_SUBCODE_CACHE_ERROR_RESPONSE = 53,
    TALVOVIO_SUBCODE_CACHE_INVALID_SESSION = 54,
    TALVOVIO_SUBCODE_CACHE_OPERATION_REQUEST_TIMEOUT = 55,
    TALVOVIO_SUBCODE_CACHE_LIVE_DATA_FULFILL = 56,
    TALVOVIO_SUBCODE_CACHE_REQUEST_ALREADY_IN_PROGRESS = 57,
    TALVOVIO_SUBCODE_MISSING_REPLY_TO = 58,
    TALVOVIO_SUBCODE_CANNOT_BIND_TO_QUEUE = 59,
    TALVOVIO_SUBCODE_INVALID_TOPIC_NAME_FOR_TE = 60,
    TALVOVIO_SUBCODE_UNKNOWN_QUEUE_NAME = 61,
    TALVOVIO_SUBCODE_UNKNOWN_TE_NAME = 62,
    TALVOVIO_SUBCODE_MAX_CLIENTS_FOR_QUEUE_REACHED = 63,
    TALVOVIO_SUBCODE_MAX_CLIENTS_FOR_TE_REACHED = 64,
    TALVOVIO_SUBCODE_UNEXPECTED_UNBIND = 65,
    TALVOVIO_SUBCODE_QUEUE_NOT_FOUND = 66,
    TALVOVIO_SUBCODE_CLIENT_ACL_DENIED = 67,
    TALVOVIO_SUBCODE_SUBSCRIPTION_ACL_DENIED = 68,
    TALVOVIO_SUBCODE_PUBLISH_ACL_DENIED = 69,
    TALVOVIO_SUBCODE_DTO_INVALID = 70,
    TALVOVIO_SUBCODE_SPOOL_OVER_QUOTA = 71,
    TALVOVIO_SUBCODE_QUEUE_SHUTDOWN = 72,
    TALVOVIO_SUBCODE_TE_SHUTDOWN = 73,
    TALVOVIO_SUBCODE_NO_MORE_NON_DURABLE_QUEUE_OR_TE = 74,
    TALVOVIO_SUBCODE_ENDPOINT_ALREADY_EXISTS = 75,
    TALVOVIO_SUBCODE_PERMISSION_NOT_ALLOWED = 76,
    TALVOVIO_SUBCODE_INVALID_SELECTOR = 77,
    TALVOVIO_SUBCODE_MAX_MSG_USAGE_EXCEEDED = 78,
    TALVOVIO_SUBCODE_ENDPOINT_PROPERTY_MISMATCH = 79,
    TALVOVIO_SUBCODE_SUBSCRIPTION_MANAGER_DENIED = 80,
    TALVOVIO_SUBCODE_UNKNOWN_CLIENT_NAME = 81,
    TALVOVIO_SUBCODE_QUOTA_OUT_OF_RANGE = 82,
    TALVOVIO_SUBCODE_SUBSCRIPTION_ATTRIBUTES_CONFLICT = 83,
    TALVOVIO_SUBCODE_NO_LOCAL_NOT_SUPPORTED = 85,
    TALVOVIO_SUBCODE_UNSUBSCRIBE_NOT_ALLOWED = 86,
    TALVOVIO_SUBCODE_CANNOT_BLOCK_IN_CONTEXT = 87,
    TALVOVIO_SUBCODE_ACTIVE_FLOW_INDICATION_UNSUPPORTED = 88,
    TALVOVIO_SUBCODE_UNRESOLVED_HOST = 89,
    TALVOVIO_SUBCODE_INVALID_FLOW_OPERATION = 93,
    TALVOVIO_SUBCODE_UNKNOWN_FLOW_NAME = 94,
    TALVOVIO_SUBCODE_REPLICATION_IS_STANDBY = 95,
    TALVOVIO_SUBCODE_LOW_PRIORITY_MSG_CONGESTION = 96,
    TALVOVIO_SUBCODE_LIBRARY_NOT_LOADED = 97,
    TALVOVIO_SUBCODE_FAILED_LOADING_TRUSTSTORE = 98,
    TALVOVIO_SUBCODE_UNTRUSTED_CERTIFICATE = 99,
    TALVOVIO_SUBCODE_UNTRUSTED_COMMON_NAME = 100,
    TALVOVIO_SUBCODE_CERTIFICATE_DATE_INVALID = 101,
    TALVOVIO_SUBCODE_FAILED_LOADING_CERTIFICATE_AND_KEY = 102,
    TALVOVIO_SUBCODE_BASIC_AUTHENTICATION_IS_SHUTDOWN = 103,
    TALVOVIO_SUBCODE_CLIENT_CERTIFICATE_AUTHENTICATION_IS_SHUTDOWN = 104,
    TALVOVIO_SUBCODE_UNTRUSTED_CLIENT_CERTIFICATE = 105,
    TALVOVIO_SUBCODE_CLIENT_CERTIFICATE_DATE_INVALID = 106,
    TALVOVIO_SUBCODE_CACHE_REQUEST_CANCELLED = 107,
    TALVOVIO_SUBCODE_DELIVERY_MODE_UNSUPPORTED = 108,
    TALVOVIO_SUBCODE_PUBLISHER_NOT_CREATED = 109,
    TALVOVIO_SUBCODE_FLOW_UNBOUND = 110,
    TALVOVIO_SUBCODE_INVALID_TRANSACTED_SESSION_ID = 111,
    TALVOVIO_SUBCODE_INVALID_TRANSACTION_ID = 112,
    TALVOVIO_SUBCODE_MAX_TRANSACTED_SESSIONS_EXCEEDED = 113,
    TALVOVIO_SUBCODE_TRANSACTED_SESSION_NAME_IN_USE = 114,
    TALVOVIO_SUBCODE_SERVICE_UNAVAILABLE = 115,
    TALVOVIO_SUBCODE_NO_TRANSACTION_STARTED = 116,
    TALVOVIO_SUBCODE_PUBLISHER_NOT_ESTABLISHED = 117,
    TALVOVIO_SUBCODE_MESSAGE_PUBLISH_FAILURE = 118,
    TALVOVIO_SUBCODE_TRANSACTION_FAILURE = 119,
    TALVOVIO_SUBCODE_MESSAGE_CONSUME_FAILURE = 120,
    TALVOVIO_SUBCODE_ENDPOINT_MODIFIED = 121,
    TALVOVIO_SUBCODE_INVALID_CONNECTION_OWNER = 122,
    TALVOVIO_SUBCODE_KERBEROS_AUTHENTICATION_IS_SHUTDOWN = 123,
    TALVOVIO_SUBCODE_COMMIT_ROLLBACK_ALREADY_IN_PROGRESS = 124,
    TALVOVIO_SUBCODE_UNBIND_RESPONSE_LOST = 125,
    TALVOVIO_SUBCODE_MAX_TRANSACTIONS_EXCEEDED = 126,
    TALVOVIO_SUBCODE_COMMIT_STATUS_UNKNOWN = 127,
    TALVOVIO_SUBCODE_PROXY_AUTH_REQURED = 128,
    TALVOVIO_SUBCODE_PROXY_AUTH_FAILURE = 129,
    TALVOVIO_SUBCODE_NO_SUBSCRIPTION_MATCH = 130,
    TALVOVIO_SUBCODE_SUBSCRIPTION_MATCH_ERROR = 131,
    TALVOVIO_SUBCODE_SELECTOR_MATCH_ERROR = 132,
    TALVOVIO_SUBCODE_REPLAY_NOT_SUPPORTED = 133,
    TALVOVIO_SUBCODE_REPLAY_DISABLED = 134,
    TALVOVIO_SUBCODE_CLIENT_INITIATED_REPLAY_NON_EXCLUSIVE_NOT_ALLOWED = 135,
    TALVOVIO_SUBCODE_CLIENT_INITIATED_REPLAY_INACTIVE_FLOW_NOT_ALLOWED = 136,
    TALVOVIO_SUBCODE_CLIENT_INITIATED_REPLAY_BROWSER_FLOW_NOT_ALLOWED = 137,
    TALVOVIO_SUBCODE_REPLAY_TEMPORARY_NOT_SUPPORTED = 138,
    TALVOVIO_SUBCODE_UNKNOWN_START_LOCATION = 139,
    TALVOVIO_SUBCODE_REPLAY_MESSAGE_UNAVAILABLE = 140,
    TALVOVIO_SUBCODE_REPLAY_STARTED = 141,
    TALVOVIO_SUBCODE_REPLAY_CANCELLED = 142,
    TALVOVIO_SUBCODE_REPLAY_START_TIME_NOT_AVAILABLE = 143,
    TALVOVIO_SUBCODE_REPLAY_MESSAGE_REJECTED = 144,
    TALVOVIO_SUBCODE_REPLAY_LOG_MODIFIED = 145,
    TALVOVIO_SUBCODE_MISMATCHED_ENDPOINT_ERROR_ID = 146,
    TALVOVIO_SUBCODE_OUT_OF_REPLAY_RESOURCES = 147,
    TALVOVIO_SUBCODE_TOPIC_OR_SELECTOR_MODIFIED_ON_DURABLE_TOPIC_ENDPOINT = 148,
    TALVOVIO_SUBCODE_REPLAY_FAILED = 149,
    TALVOVIO_SUBCODE_COMPRESSED_SSL_NOT_SUPPORTED = 150,
    TALVOVIO_SUBCODE_SHARED_SUBSCRIPTIONS_NOT_SUPPORTED = 151,
    TALVOVIO_SUBCODE_SHARED_SUBSCRIPTIONS_NOT_ALLOWED = 152,
    TALVOVIO_SUBCODE_SHARED_SUBSCRIPTIONS_ENDPOINT_NOT_ALLOWED = 153,
    TALVOVIO_SUBCODE_OBJECT_DESTROYED = 154,
    TALVOVIO_SUBCODE_DELIVERY_COUNT_NOT_SUPPORTED = 155,
    TALVOVIO_SUBCODE_REPLAY_START_MESSAGE_UNAVAILABLE = 156,
    TALVOVIO_SUBCODE_MESSAGE_ID_NOT_COMPARABLE = 157,
    TALVOVIO_SUBCODE_REPLAY_ANONYMOUS_NOT_SUPPORTED = 158,
    TALVOVIO_SUBCODE_BROWSER_NOT_SUPPORTED_ON_PARTITIONED_QUEUE = 159,
    TALVOVIO_SUBCODE_SELECTORS_NOT_SUPPORTED_ON_PARTITIONED_QUEUE = 160,
    TALVOVIO_SUBCODE_SYNC_REPLICATION_INELIGIBLE = 161,
    TALVOVIO_SUBCODE_ENDPOINT_SHUTDOWN = 162,
    TALVOVIO_SUBCODE_AD_APP_ACK_FAILD_NOT_SUPPORTED = 163,
    TALVOVIO_SUBCODE_INVALID_QUEUE_OR_TE_DURABILITY = 164
} talvovio_subCode_t;

/* MessageLevelStatistic and QuantaLevelStatistic (Messaging/MessageLevelStatistic.cs, QuantaLevelStatistic.cs), passed as int32 to GetMessgeLevelStat */
typedef enum talvovio_msgStat {
    TALVOVIO_STAT_CURRENT_TOTAL_MEMORY_IN_BYTES = 0,
    TALVOVIO_STAT_CURRENT_TOTAL_MEMORY_IN_USE = 1,
    TALVOVIO_STAT_NUM_OF_MESSAGE_ALLOCATION_PERFORMED = 2,
    TALVOVIO_STAT_NUM_OF_MESSAGE_FREE_PERFORMED = 3,
    TALVOVIO_STAT_NUM_OF_MESSAGE_DUP_PERFORMED = 4,
    TALVOVIO_STAT_NUM_OF_MESSAGE_REALLOCATION_PERFORMED = 5,
    TALVOVIO_STAT_CURRENT_NUM_OF_MESSAGES_ON_FREE_LIST = 6,
    TALVOVIO_STAT_CURRENT_NUM_OF_MESSAGES_ALLOCATED = 7,
    TALVOVIO_STAT_CURRENT_NUM_OF_CONTAINERS_ON_FREE_LIST = 8,
    TALVOVIO_STAT_CURRENT_NUM_OF_CONTAINERS_ALLOCATED = 9,
    TALVOVIO_STAT_CURRENT_NUM_OF_FREE_DATA_BLOCKS = 10,
    TALVOVIO_STAT_CURENT_NUM_OF_ALLOCATED_DATA_BLOCKS = 11
} talvovio_msgStat_t;
/* MessageAckMode (Messaging/MessageAckMode.cs): FLOW_ACKMODE values "1" / "2" */
#define TALVOVIO_FLOW_ACKMODE_AUTO     1
#define TALVOVIO_FLOW_ACKMODE_CLIENT   2

/* FlowProperties.BIND_ENTITY (FLOW_BIND_ENTITY_ID values) */
#define TALVOVIO_FLOW_BIND_ENTITY_SUB    1
#define TALVOVIO_FLOW_BIND_ENTITY_QUEUE  2
#define TALVOVIO_FLOW_BIND_ENTITY_TE     3

/* EndpointProperties.ENDPOINT_ENTITY (ENDPOINT_ID values) */
#define TALVOVIO_ENDPOINT_ENTITY_QUEUE        2
#define TALVOVIO_ENDPOINT_ENTITY_TE           3
#define TALVOVIO_ENDPOINT_ENTITY_CLIENT_NAME  4

/* SubscribeFlag (Messaging/SubscribeFlag.cs): flags of the subscribe/unsubscribe calls */
#define TALVOVIO_SUBSCRIBE_FLAGS_WAITFORCONFIRM     0x02
/* Internal (no SubscribeFlag member): SessionImpl adds it when the ITopic subscribed was created
   receive-all-deliver-to-one; the session then receives every deliver-to-one message matching
   that subscription (others compete for one copy). */
#define TALVOVIO_SUBSCRIBE_FLAGS_RX_ALL_DELIVER_TO_ONE 0x04
#define TALVOVIO_SUBSCRIBE_FLAGS_LOCAL_DISPATCH_ONLY 0x08
#define TALVOVIO_SUBSCRIBE_FLAGS_REQUEST_CONFIRM    0x10

/* ProvisionFlag (Messaging/ProvisionFlag.cs): flags of SessionProvision / SessionDeprovision */
#define TALVOVIO_PROVISION_FLAGS_WAITFORCONFIRM     0x01
#define TALVOVIO_PROVISION_FLAGS_IGNORE_EXIST_ERRORS 0x02 /* already exists (provision) / does not exist (deprovision) */

/* ModifyPropertyFlag (Messaging/ModifyPropertyFlag.cs): flags of ModifyClientInfo */
#define TALVOVIO_MODIFYPROP_FLAGS_WAITFORCONFIRM    0x01

/* DispatchType (Messaging/Native/DispatchType.cs): dispatchType of the rx dispatch info structs */
#define TALVOVIO_DISPATCH_TYPE_CALLBACK             1

/* talvoVio_msg_tracing_context_type (Messaging/Native/talvoVio_msg_tracing_context_type.cs).
   C# also names TRANSPORT_CONTEXT TALVOVIO_MSG_TRACING_CONTEXT_OUTGOING. */
typedef enum talvovio_msgTracingContext {
    TALVOVIO_TRACING_TRANSPORT_CONTEXT = 0,
    TALVOVIO_TRACING_CREATION_CONTEXT = 1
} talvovio_msgTracingContext_t;

/* RxMsgCallbackReturnCode (Interop/Structs.cs): value of a message receive callback.
   TAKE_MSG: C# keeps the message and frees it with MessageFree; OK: native frees it after the
   callback returns. */
typedef enum talvovio_rxMsgCallbackReturnCode {
    TALVOVIO_CALLBACK_OK = 0,
    TALVOVIO_CALLBACK_TAKE_MSG = 1
} talvovio_rxMsgCallbackReturnCode_t;

/* DestType (Interop/Structs.cs) */
typedef enum talvovio_destinationType {
    TALVOVIO_NULL_DESTINATION = -1,  /* no destination; set: clears the field */
    TALVOVIO_TOPIC_DESTINATION = 0,
    TALVOVIO_QUEUE_DESTINATION = 1,
    TALVOVIO_TOPIC_TEMP_DESTINATION = 2,
    TALVOVIO_QUEUE_TEMP_DESTINATION = 3
} talvovio_destinationType_t;

/* SDKLogCategory (Interop/Structs.cs). ALL is only a filter target for LogSetFilterLevel; native
   log lines carry SDK; APPLICATION lines go to the C# application logger. */
typedef enum talvovio_logCategory {
    TALVOVIO_LOG_CATEGORY_ALL = 0,
    TALVOVIO_LOG_CATEGORY_SDK = 1,
    TALVOVIO_LOG_CATEGORY_APP = 2
} talvovio_logCategory_t;

/* RequestFlag (Messaging/Cache/Impl/RequestFlag.cs): bits of the cache request flags.
   NO_SUBSCRIBE and RETURN_EVERYTHING come in `flags`, OR-ed with the CacheLiveDataAction bits;
   RETURN_TO_ALL_DELIVER_TO_ONE comes in `flags2` (set when the topic was created with
   receiveAllDeliverToOne). */
#define TALVOVIO_CACHEREQUEST_FLAGS_NO_SUBSCRIBE                 0x01
#define TALVOVIO_CACHEREQUEST_FLAGS_RETURN_EVERYTHING            0x10 /* a callback is given: async */
#define TALVOVIO_CACHEREQUEST_FLAGS2_RETURN_TO_ALL_DELIVER_TO_ONE 0x20

/* ---- Enums declared in C# namespaces Messaging, Messaging.SDT and Messaging.Cache ---- */

/* SDTFieldType (Messaging/SDT/SDTFieldType.cs): talvovio_sdtField_t.type */
typedef enum talvovio_sdtFieldType {
    TALVOVIO_SDT_BOOL = 0,
    TALVOVIO_SDT_UINT8 = 1,
    TALVOVIO_SDT_INT8 = 2,
    TALVOVIO_SDT_UINT16 = 3,
    TALVOVIO_SDT_INT16 = 4,
    TALVOVIO_SDT_UINT32 = 5,
    TALVOVIO_SDT_INT32 = 6,
    TALVOVIO_SDT_INT64 = 7,
    TALVOVIO_SDT_UINT64 = 8,
    TALVOVIO_SDT_WCHAR = 9,
    TALVOVIO_SDT_FLOAT = 10,
    TALVOVIO_SDT_DOUBLE = 11,
    TALVOVIO_SDT_STRING = 12,
    TALVOVIO_SDT_DESTINATION = 13,
    TALVOVIO_SDT_BYTEARRAY = 14,
    TALVOVIO_SDT_NULL = 15,
    TALVOVIO_SDT_SMF_MESSAGE = 16,
    TALVOVIO_SDT_UNKNOWN = 17,
    TALVOVIO_SDT_MAP = 18,
    TALVOVIO_SDT_STREAM = 19
} talvovio_sdtFieldType_t;

/* UserCos (Messaging/UserCos.cs): class of service, passed as uint32 */
#define TALVOVIO_COS_1  0
#define TALVOVIO_COS_2  1
#define TALVOVIO_COS_3  2

/* TimerMode (Messaging/TimerMode.cs): ContextStartTimer */
typedef enum talvovio_timerMode {
    TALVOVIO_TIMER_ONE_SHOT = 0,
    TALVOVIO_TIMER_REPEAT = 1
} talvovio_timerMode_t;

/* CacheLiveDataAction (Messaging/Cache/CacheLiveDataAction.cs): bits OR-ed into the cache request
   flags beside the RequestFlag bits above. */
#define TALVOVIO_CACHEREQUEST_FLAGS_LIVEDATA_FULFILL   0x02 /* a live message completes the request */
#define TALVOVIO_CACHEREQUEST_FLAGS_LIVEDATA_QUEUE     0x04 /* live messages held until the cached ones are delivered */
#define TALVOVIO_CACHEREQUEST_FLAGS_LIVEDATA_FLOWTHRU  0x08 /* live messages delivered as they arrive */

/* CacheRequestEvent (Messaging/Cache/CacheRequestEvent.cs): talvovio_cacheEventInfo_t.cacheEvent */
typedef enum talvovio_cacheRequestEvent {
    TALVOVIO_CACHE_REQUEST_COMPLETED_NOTICE = 0
} talvovio_cacheRequestEvent_t;

/* Stats_Rx / Stats_Tx (Messaging/Stats_Rx.cs, Stats_Tx.cs): SessionGetRxStats, FlowGetRxStats and
   SessionGetTxStats fill one uint64 counter per C# enum member (CustomMarshaller.RX_STATS_NUM /
   TX_STATS_NUM = Enum.GetValues(...).Length), indexed by the member's value. */
#define TALVOVIO_STATS_RX_NUM  13
#define TALVOVIO_STATS_RX_TOTAL_DATA_BYTES        0
#define TALVOVIO_STATS_RX_TOTAL_DATA_MSGS         1
#define TALVOVIO_STATS_RX_DIRECT_BYTES            2
#define TALVOVIO_STATS_RX_DIRECT_MSGS             3
#define TALVOVIO_STATS_RX_PERSISTENT_BYTES        4
#define TALVOVIO_STATS_RX_PERSISTENT_MSGS         5
#define TALVOVIO_STATS_RX_NONPERSISTENT_BYTES     6
#define TALVOVIO_STATS_RX_NONPERSISTENT_MSGS      7
#define TALVOVIO_STATS_RX_REPLIES_RECEIVED        8
#define TALVOVIO_STATS_RX_REDELIVERED_MSGS        9
#define TALVOVIO_STATS_RX_DUPLICATE_MSGS          10
#define TALVOVIO_STATS_RX_DISCARDED_MSGS          11
#define TALVOVIO_STATS_RX_ACKNOWLEDGED_MSGS       12

#define TALVOVIO_STATS_TX_NUM  12
#define TALVOVIO_STATS_TX_TOTAL_DATA_BYTES        0
#define TALVOVIO_STATS_TX_TOTAL_DATA_MSGS         1
#define TALVOVIO_STATS_TX_DIRECT_BYTES            2
#define TALVOVIO_STATS_TX_DIRECT_MSGS             3
#define TALVOVIO_STATS_TX_PERSISTENT_BYTES        4
#define TALVOVIO_STATS_TX_PERSISTENT_MSGS         5
#define TALVOVIO_STATS_TX_NONPERSISTENT_BYTES     6
#define TALVOVIO_STATS_TX_NONPERSISTENT_MSGS      7
#define TALVOVIO_STATS_TX_REQUESTS_SENT           8
#define TALVOVIO_STATS_TX_REQUESTS_TIMED_OUT      9
#define TALVOVIO_STATS_TX_GUARANTEED_MSGS_ACKED   10
#define TALVOVIO_STATS_TX_GUARANTEED_MSGS_REJECTED 11

/* ---------------------------------------------------------------------------------------------
 * Structs (C# twins in Interop/Structs.cs; sizes and offsets asserted at the end)
 * ------------------------------------------------------------------------------------------- */

/* DestinationStruct. dest: NUL-terminated UTF-8 name. Passed in: owned by the caller (the C#
   destination object), copy it. Handed out: native storage of the message/container, valid until
   it is modified or freed. */
typedef struct talvovio_destination {
    talvovio_destinationType_t destType;
    const char *dest;
} talvovio_destination_t;

/* SDTField_Struct: one structured-data field. Which union member is used follows `type`:
     BOOL boolean (0/1) | UINT8 uint8 | INT8 int8 | UINT16 uint16 | INT16 int16 | UINT32 uint32 |
     INT32 int32 | UINT64 uint64 | INT64 int64 | WCHAR wchar (UTF-16 code unit in an int32) |
     FLOAT float32 | DOUBLE float64 |
     STRING      ptr = NUL-terminated UTF-8, length = strlen (C# reads up to the NUL)
     BYTEARRAY   ptr + length (ptr may be NULL only when length is 0)
     SMF_MESSAGE ptr + length of the embedded message bytes (kept as is by C#, passed back to
                 SDTAddSmfMessage)
     UNKNOWN     ptr + length of the raw field (passed back to SDTAddUnknownField)
     MAP/STREAM  ptr = a container handle for the nested container (see SDT section)
     DESTINATION dest
     NULL        no value.
   C# reads the value lazily (SDTFieldImpl.Value), possibly after the call: every pointer must stay
   valid while the parent container / message / session it came from lives unchanged. */
typedef struct talvovio_sdtField {
    talvovio_sdtFieldType_t type;
    uint32_t length;
    union {
        uint8_t boolean;
        uint8_t uint8;
        int8_t int8;
        uint16_t uint16;
        int16_t int16;
        uint32_t uint32;
        int32_t int32;
        uint64_t uint64;
        int64_t int64;
        int32_t wchar;
        float float32;
        double float64;
        void *ptr;
        talvovio_destination_t dest;
    } value;
} talvovio_sdtField_t;

/* ReplicationGroupMessageId_Struct: opaque 16 bytes to C# (C# passes size 16 where asked).
   C# keeps copies of it in managed objects and may serialize them. */
typedef struct talvovio_rmid {
    uint64_t suid;
    uint64_t messageId;
} talvovio_rmid_t;

/* SDKErrorInfoStruct: the calling thread's last error. errorStr: NUL-terminated UTF-8 in
   thread-local native storage (never NULL; "" when there is no text). */
typedef struct talvovio_errorInfo {
    talvovio_subCode_t subCode;
    int32_t responseCode;
    const char *errorStr;
} talvovio_errorInfo_t;

/* VersionInfoStruct. GetVersion hands out a pointer to the native record; SetVersion passes a
   record whose three strings C# allocated and never frees (keep the pointers or copy them). */
typedef struct talvovio_version {
    const char *version;
    const char *dateTime;
    const char *variant;
} talvovio_version_t;

/* LogCallbackInfo: one log line, valid during the log callback only. message: NUL-terminated
   UTF-8 (decoded with PtrToStringAnsi, which is UTF-8 on Linux); level 0..7 is used as an array
   index by C#, anything else is reported as a callback failure on stderr. */
typedef struct talvovio_logCallbackInfo {
    const char *message;
    talvovio_logLevel_t level;
    talvovio_logCategory_t category;
} talvovio_logCallbackInfo_t;

/* CacheEventCallbackInfo: outcome of one asynchronous cache request, valid during the cache
   event callback only. topic: the request's topic (UTF-8). rc: OK (messages found and delivered),
   INCOMPLETE (no data / suspect data / timeout, see subCode) or FAIL. cacheRequestId: as passed
   to SolcacheSendCacheRequest*. */
typedef struct talvovio_cacheEventInfo {
    talvovio_cacheRequestEvent_t cacheEvent;
    const char *topic;
    talvovio_returnCode_t rc;
    talvovio_subCode_t subCode;
    uint64_t cacheRequestId;
} talvovio_cacheEventInfo_t;

/* Session_EventCallbackInfo / Flow_EventCallbackInfo, passed by pointer to the event callbacks,
   valid during the callback only.
   info: NUL-terminated UTF-8 text owned by native, may be NULL.
   correlation (session only): for ProvisionOk/ProvisionError/SubscriptionOk/SubscriptionError/
     TEUnsubscribeOk/TEUnsubscribeError/ModifyPropertyOk/ModifyPropertyFail it is the correlation
     pointer given to the call that caused the event (CorrelationKeyHelper casts it to int32, so
     the ids are small). For Acknowledgement/RejectedMessageError it is the value of the acked
     message's 8-byte correlation tag (MessageSetCorrelationTag, set by C# to a MessageManager id)
     read as a little-endian int64, or NULL when the message had no tag. Otherwise NULL.
   responseCode: the router's response code for errors (e.g. 400..503), 0 otherwise. */
typedef struct talvovio_session_eventCallbackInfo {
    talvovio_sessionEvent_t sessionEvent;
    int32_t responseCode;
    const char *info;
    void *correlation;
} talvovio_session_eventCallbackInfo_t;

typedef struct talvovio_flow_eventCallbackInfo {
    talvovio_flowEvent_t flowEvent;
    int32_t responseCode;
    const char *info;
} talvovio_flow_eventCallbackInfo_t;

/* ---------------------------------------------------------------------------------------------
 * Callbacks (C# delegates in Interop/Delegates.cs, all cdecl). C# keeps every delegate alive for
 * as long as native may call it.
 * ------------------------------------------------------------------------------------------- */

typedef talvovio_rxMsgCallbackReturnCode_t (*talvovio_session_rxMsgCallback_ft)(
    talvovio_session_pt opaqueSession, talvovio_msg_pt opaqueMsg, void *user);
typedef talvovio_rxMsgCallbackReturnCode_t (*talvovio_flow_rxMsgCallback_ft)(
    talvovio_flow_pt opaqueFlow, talvovio_msg_pt opaqueMsg, void *user);
typedef void (*talvovio_session_eventCallback_ft)(
    talvovio_session_pt opaqueSession, talvovio_session_eventCallbackInfo_t *eventInfo, void *user);
typedef void (*talvovio_flow_eventCallback_ft)(
    talvovio_flow_pt opaqueFlow, talvovio_flow_eventCallbackInfo_t *eventInfo, void *user);
/* Dispatch-destroy hooks: called exactly once, when the session/flow is destroyed, after its last
   dispatch callback. */
typedef void (*talvovio_session_dispatchDestroyCallback_ft)(talvovio_session_pt opaqueSession);
typedef void (*talvovio_flow_dispatchDestroyCallback_ft)(talvovio_flow_pt opaqueFlow);
typedef void (*talvovio_context_timerCallback_ft)(talvovio_context_pt opaqueContext, void *user);
/* Cache event callback: opaqueSession is the cache session handle; eventInfo as above. */
typedef void (*talvovio_cacheEventCallback_ft)(
    talvovio_cacheSession_pt opaqueSession, talvovio_cacheEventInfo_t *eventInfo, void *user);
typedef void (*talvovio_logCallback_ft)(talvovio_logCallbackInfo_t *logInfo, void *user);
/* File descriptor hooks of ContextCreateFuncInfo; C# always passes NULL for both (the context
   runs its own thread). Never called. */
typedef talvovio_returnCode_t (*talvovio_context_registerFd_ft)(
    void *user_p, int32_t fd, uint32_t events, void *callback_p, void *callbackUser_p);
typedef talvovio_returnCode_t (*talvovio_context_unregisterFd_ft)(
    void *user_p, int32_t fd, uint32_t events);

/* Create-time function info (copied by the create call; funcInfoSize = sizeof the struct). */
typedef struct talvovio_context_regFdInfo {
    talvovio_context_registerFd_ft regFdFunc_p;
    talvovio_context_unregisterFd_ft unregFdFunc_p;
    void *user_p;
} talvovio_context_regFdInfo_t;

typedef struct talvovio_context_createFuncInfo {
    talvovio_context_regFdInfo_t regFdInfo;
} talvovio_context_createFuncInfo_t;

typedef struct talvovio_session_createFuncInfo {
    talvovio_session_rxMsgCallback_ft rxMsgCallback;  /* messages not taken by a dispatch target */
    void *rxMsgUser;
    talvovio_session_eventCallback_ft eventCallback;
    void *eventUser;
} talvovio_session_createFuncInfo_t;

typedef struct talvovio_flow_createFuncInfo {
    talvovio_flow_rxMsgCallback_ft rxMsgCallback;     /* may be NULL: then FlowReceiveMsg pulls */
    void *rxMsgUser;
    talvovio_flow_eventCallback_ft eventCallback;
    void *eventUser;
} talvovio_flow_createFuncInfo_t;

/* Dispatch info of the *WithDispatch subscribe calls (copied by the call). dispatchType is
   TALVOVIO_DISPATCH_TYPE_CALLBACK; rfu_p is NULL. */
typedef struct talvovio_session_rxMsgDispatchFuncInfo {
    uint32_t dispatchType;
    talvovio_session_rxMsgCallback_ft callback_p;
    void *user_p;
    void *rfu_p;
} talvovio_session_rxMsgDispatchFuncInfo_t;

typedef struct talvovio_flow_rxMsgDispatchFuncInfo {
    uint32_t dispatchType;
    talvovio_flow_rxMsgCallback_ft callback_p;
    void *user_p;
    void *rfu_p;
} talvovio_flow_rxMsgDispatchFuncInfo_t;

/* ---------------------------------------------------------------------------------------------
 * Exported functions (NativeAPI.cs, same order). `props` is a property list as described at the top.
 * ------------------------------------------------------------------------------------------- */

typedef const char *const *talvovio_propertyArray_pt;

/* ==== Library, log, errors, version, statistics ==== */

/* Called by every ContextFactory Init (pairs with ClientCleanup, so it may be called again after a
   cleanup). Sets the filter level of all log categories and the GLOBAL_* properties. Non-OK makes
   C# throw FatalErrorException. */
TALVOVIO_API talvovio_returnCode_t ClientInitialize(talvovio_logLevel_t initialLogLevel, talvovio_propertyArray_pt props);

/* Called by every ContextFactory Cleanup; non-OK is thrown. Objects still alive stay usable
   enough to be freed later (finalizers) without crashing. */
TALVOVIO_API talvovio_returnCode_t ClientCleanup(void);

/* Sets the one log callback; NULL unregisters (C# does so on Cleanup). Log lines whose level is
   at or below (numerically <=) the filter level of their category are passed to it, from any
   thread, with no native lock held. */
TALVOVIO_API talvovio_returnCode_t LogSetCallback(talvovio_logCallback_ft callback, void *user);

/* category ALL sets every category. */
TALVOVIO_API talvovio_returnCode_t LogSetFilterLevel(talvovio_logCategory_t category, talvovio_logLevel_t level);

/* Pointer to the calling thread's last-error record (never NULL; C# reads it with
   Marshal.PtrToStructure right after a failed call). */
TALVOVIO_API talvovio_errorInfo_t *GetLastError(void);

/* Clears the calling thread's last error (subCode OK, responseCode 0, text ""). */
TALVOVIO_API void ResetLastError(void);

/* Writes into *versionInfo a pointer to the native version record (static storage). The variant
   text should not contain ".NET": C# then calls SetVersion once per Init. Returns OK. */
TALVOVIO_API talvovio_returnCode_t GetVersion(talvovio_version_t **versionInfo);

/* Replaces the record GetVersion hands out with versionInfo's three pointers (C# frees only the
   struct after the call, never the strings). Returns OK. */
TALVOVIO_API talvovio_returnCode_t SetVersion(const talvovio_version_t *versionInfo);

/* Global statistic `statistic` (talvovio_msgStat_t). Message-level ones (0..9) come with index 0,
   quanta-level ones (10, 11) with index 0..4 (the quanta size class). OK with *value; any other
   code makes C# report -1. */
TALVOVIO_API talvovio_returnCode_t GetMessgeLevelStat(int32_t statistic, uint32_t index, uint64_t *value);

/* ==== Context ==== */

/* Creates a context with its own thread (CONTEXT_CREATE_THREAD "1") on which all callbacks of its
   sessions, flows, timers and cache sessions run. funcInfo's fd hooks are NULL. OK with
   *opaqueContext; non-OK is thrown. */
TALVOVIO_API talvovio_returnCode_t ContextCreate(talvovio_propertyArray_pt props, talvovio_context_pt *opaqueContext,
                                                 talvovio_context_createFuncInfo_t *funcInfo, uint32_t funcInfoSize);

/* Destroys the context and whatever of it is still alive (sessions, flows, timers), stops its
   thread (without joining itself when called from it) and writes NULL into *opaqueContext on OK.
   Also called from the finalizer thread. */
TALVOVIO_API talvovio_returnCode_t ContextDestroy(talvovio_context_pt *opaqueContext);

/* Starts a timer on the context: callback(context, user) runs on the context thread after
   durationInMsecs, once (ONE_SHOT) or every durationInMsecs (REPEAT) until stopped. OK with a
   non-zero id in *timerId. */
TALVOVIO_API talvovio_returnCode_t ContextStartTimer(talvovio_context_pt opaqueContext, talvovio_timerMode_t timerMode,
                                                     uint32_t durationInMsecs, talvovio_context_timerCallback_ft callback,
                                                     void *user, uint32_t *timerId);

/* Stops timer *timerId; afterwards its callback never runs again. OK (and *timerId = 0) also
   when a one-shot timer has already fired; FAIL for an id never issued by this context. */
TALVOVIO_API talvovio_returnCode_t ContextStopTimer(talvovio_context_pt opaqueContext, uint32_t *timerId);

/* ==== Session ==== */

/* Creates a disconnected session in the context with the SESSION_* properties. funcInfo is copied:
   rxMsgCallback receives messages no dispatch target took, eventCallback the session events. The
   TLS arguments (DER buffers; arrays may be NULL with count 0; pkeyType/pkeyBuffer 0/NULL when no
   key) are stored or ignored: nothing goes on the network. OK with *opaqueSession. */
TALVOVIO_API talvovio_returnCode_t SessionCreate(talvovio_propertyArray_pt props, talvovio_context_pt opaqueContext,
                                                 talvovio_session_pt *opaqueSession,
                                                 talvovio_session_createFuncInfo_t *funcInfo, uint32_t funcInfoSize,
                                                 const void *const *chainCertificateBuffers,
                                                 const uint32_t *chainCertificateBufferSizes, uint32_t chainCertificateCount,
                                                 int32_t pkeyType, const void *pkeyBuffer, uint32_t pkeyLength,
                                                 const void *const *trustRootBuffers, const uint32_t *trustRootBufferSizes,
                                                 uint32_t trustRootCount);

/* Destroys the session: disconnects it, destroys its flows, transacted and cache sessions, calls
   its dispatch-destroy hook once (after the last dispatch callback) and writes NULL into
   *opaqueSession on OK. No callback of the session runs after it returns. */
TALVOVIO_API talvovio_returnCode_t SessionDestroy(talvovio_session_pt *opaqueSession);

/* Connects to the in-process router, in the partition of SESSION_VPN_NAME ("default" when empty).
   With SESSION_CONNECT_BLOCKING "1" (default) returns OK once up; with "0" returns IN_PROGRESS.
   Either way an UpNotice event follows on the context thread. A client name already connected in
   the VPN: FAIL CLIENT_NAME_ALREADY_IN_USE (non-blocking: a ConnectFailedError event). Once up,
   these read back through SessionGetProperty: SESSION_VPN_NAME_IN_USE, SESSION_VIRTUAL_ROUTER_NAME,
   SESSION_CLIENT_NAME (generated, unique, when it was empty), SESSION_USER_ID (SESSION_USERNAME,
   or "default") and SESSION_REPLY_TO_DEFAULT_DEST (the P2P inbox base B = "#P2P/v:<router>/<client
   name>": the inbox topic is B + "/#", the session is subscribed to B + "/>", see
   TopicUtil.GetP2PInboxTopic/Subscription). Already connected: OK. */
TALVOVIO_API talvovio_returnCode_t SessionConnect(talvovio_session_pt opaqueSession);

/* Leaves the router (subscriptions are dropped, bound flows go down); no DownError event for an
   application disconnect. OK. */
TALVOVIO_API talvovio_returnCode_t SessionDisconnect(talvovio_session_pt opaqueSession);

/* OK when topic is a valid topic name by TopicUtil.ValidateTopic's rules (1..250 characters, no
   empty level, '*' only at the end of a level), else FAIL with subcode INVALID_TOPIC_SYNTAX or
   TOPIC_TOO_LARGE. Subscribe and send calls check their topics the same way. */
TALVOVIO_API talvovio_returnCode_t SessionValidateTopic(talvovio_session_pt opaqueSession, const char *topic);

/* Caller-buffer string (see top) with the value of property `propertyName` in the text format of
   the top comment. Unknown name: NOT_FOUND. */
TALVOVIO_API talvovio_returnCode_t SessionGetProperty(talvovio_session_pt opaqueSession, const char *propertyName,
                                                      char *buffer, uint32_t bufferSize);

/* Changes the listed session properties (used for SESSION_APPLICATION_DESCRIPTION, SESSION_CLIENT_NAME
   and other modifiable ones). OK; FAIL (PARAM_OUT_OF_RANGE) for an unknown or read-only name or a
   bad value; FAIL CLIENT_NAME_ALREADY_IN_USE for a client name taken in the VPN. */
TALVOVIO_API talvovio_returnCode_t ModifyProperties(talvovio_session_pt opaqueSession, talvovio_propertyArray_pt props);

/* Like ModifyProperties for client info (SESSION_APPLICATION_DESCRIPTION, SESSION_CLIENT_NAME),
   confirmed by the router. flags WAITFORCONFIRM: returns OK when done; otherwise IN_PROGRESS. With a
   non-NULL correlation: one ModifyPropertyOk/ModifyPropertyFail event follows (see top). */
TALVOVIO_API talvovio_returnCode_t ModifyClientInfo(talvovio_session_pt opaqueSession, talvovio_propertyArray_pt props,
                                                    uint32_t flags, void *correlationTag);

/* Adds subscription `topicSubscription` (wildcards '*' and '>', as TopicUtil defines them) and,
   when funcInfo->callback_p is not NULL, a dispatch target: messages matching that subscription go
   to funcInfo->callback_p(session, msg, funcInfo->user_p) instead of the session rx callback (a
   message matching several targets reaches each; a message matching only subscriptions without
   target reaches the session rx callback once). flags: SubscribeFlag bits; LOCAL_DISPATCH_ONLY adds
   the target without a router subscription. Returns OK (WAITFORCONFIRM) or IN_PROGRESS; with a
   non-NULL correlation or the REQUEST_CONFIRM flag one SubscriptionOk event follows. Errors: FAIL with INVALID_TOPIC_SYNTAX, SUBSCRIPTION_ALREADY_PRESENT (OK instead when
   SESSION_IGNORE_DUP_SUBSCRIPTION_ERROR is "1"), SESSION_NOT_ESTABLISHED. Correlation rule: top. */
TALVOVIO_API talvovio_returnCode_t SessionTopicSubscribeWithDispatch(talvovio_session_pt opaqueSession, uint32_t flags,
                                                                     const char *topicSubscription,
                                                                     talvovio_session_rxMsgDispatchFuncInfo_t *funcInfo,
                                                                     void *correlationTag);

/* Removes the dispatch target (matched by topic, callback_p and user_p) and, unless
   LOCAL_DISPATCH_ONLY, the subscription. After it returns the target is not called again.
   Absent: FAIL SUBSCRIPTION_NOT_FOUND (OK when SESSION_IGNORE_DUP_SUBSCRIPTION_ERROR is "1"). */
TALVOVIO_API talvovio_returnCode_t SessionTopicUnsubscribeWithDispatch(talvovio_session_pt opaqueSession, uint32_t flags,
                                                                       const char *topicSubscription,
                                                                       talvovio_session_rxMsgDispatchFuncInfo_t *funcInfo,
                                                                       void *correlationTag);

/* Registers the session's dispatch-destroy hook (once per session). OK. */
TALVOVIO_API talvovio_returnCode_t SessionRegisterForTopicDispatchDestroy(talvovio_session_pt opaqueSession,
                                                                          talvovio_session_dispatchDestroyCallback_ft callback);

/* Adds topic subscription `topicSubscription` to the queue named by ENDPOINT_NAME (ENDPOINT_ID
   QUEUE): guaranteed messages published to matching topics are spooled on it. ENDPOINT_ID
   CLIENT_NAME (subscription manager): adds it as a router subscription of the connected session of
   the caller's VPN whose client name is ENDPOINT_NAME (FAIL UNKNOWN_CLIENT_NAME when there is
   none). flags: SubscribeFlag bits. OK (WAITFORCONFIRM) / IN_PROGRESS; FAIL UNKNOWN_QUEUE_NAME,
   SUBSCRIPTION_ALREADY_PRESENT. Correlation rule (and REQUEST_CONFIRM) as above; for a queue or
   TE, such a failure without WAITFORCONFIRM but with a correlation (or REQUEST_CONFIRM) is
   IN_PROGRESS and a SubscriptionError event instead. */
TALVOVIO_API talvovio_returnCode_t SessionTopicSubscribeToEndpoint(talvovio_propertyArray_pt endpointProps,
                                                                   talvovio_session_pt opaqueSession, uint32_t flags,
                                                                   const char *topicSubscription, void *correlationTag);

/* Removes such a queue / client subscription. FAIL UNKNOWN_QUEUE_NAME, UNKNOWN_CLIENT_NAME,
   SUBSCRIPTION_NOT_FOUND. */
TALVOVIO_API talvovio_returnCode_t SessionTopicUnsubscribeFromEndpoint(talvovio_propertyArray_pt endpointProps,
                                                                       talvovio_session_pt opaqueSession, uint32_t flags,
                                                                       const char *topicSubscription, void *correlationTag);

/* Sends a copy of the message; the caller keeps the message (it may reuse or free it at once).
   No destination: FAIL TOPIC_MISSING. Not connected: FAIL SESSION_NOT_ESTABLISHED.
   Direct: delivered to every session of the same VPN whose subscriptions / dispatch targets match
   (the sender too, unless SESSION_NO_LOCAL is "1"), and kept in the router cache of the topic.
   Persistent/NonPersistent: spooled on the queue the destination names, or on every queue and
   topic endpoint whose subscriptions match the topic; then one Acknowledgement event (correlation =
   the message's correlation tag, see top), or RejectedMessageError (e.g. the named queue does not
   exist: subcode UNKNOWN_QUEUE_NAME). Fields the receiver then sees are set per the sender's
   session properties (SESSION_SEND_SENDER_ID, SESSION_SEND_SEQUENCE_NUMBER, SESSION_SEND_TIMESTAMP,
   SESSION_CALCULATE_MESSAGE_EXPIRATION) and the receiver's (SESSION_RCV_TIMESTAMP). */
TALVOVIO_API talvovio_returnCode_t SessionSendV2(talvovio_session_pt opaqueSession, talvovio_msg_pt opaqueMsg);

/* Sends opaqueMsgs[0..count-1] in order as SessionSendV2; *messagesSent = how many were sent (also
   on failure). OK when all were sent. */
TALVOVIO_API talvovio_returnCode_t SessionSendV2Multiple(talvovio_session_pt opaqueSession, const talvovio_msg_pt *opaqueMsgs,
                                                         uint32_t count, uint32_t *messagesSent);

/* Request/reply: gives the message a reply-to of the session's P2P inbox topic (if it has none)
   and a unique correlation id (if it has none), sends it, and blocks until a reply carrying that
   correlation id reaches this session: OK with *opaqueReplyMsg (owned by the caller, freed with
   MessageFree); the reply is not also passed to the rx callback. No reply within timeoutInMsecs:
   INCOMPLETE, subcode TIMEOUT, *opaqueReplyMsg = NULL. The reply completes the request directly,
   not through a context queue, so the call does not deadlock on a context's thread: a reply from a
   session of another context arrives; a session of the caller's own context cannot answer (its
   callback waits behind the caller), and the call times out. */
TALVOVIO_API talvovio_returnCode_t SessionSendRequest(talvovio_session_pt opaqueSession, talvovio_msg_pt opaqueMsg,
                                                      talvovio_msg_pt *opaqueReplyMsg, uint32_t timeoutInMsecs);

/* Sends opaqueReplyMsg as the reply to opaqueRequestMsg: destination = the request's reply-to,
   correlation id = the request's, marked as a reply (MessageIsReply). OK; FAIL MISSING_REPLY_TO
   when the request has no reply-to. */
TALVOVIO_API talvovio_returnCode_t SessionSendReply(talvovio_session_pt opaqueSession, talvovio_msg_pt opaqueRequestMsg,
                                                    talvovio_msg_pt opaqueReplyMsg);

/* XPE (XPath) subscription on the messages' XML content (MessageSetXml), evaluated with libxml2.
   namespaces: NULL-terminated array alternating prefix and URI, may be NULL. isFilter 0: messages
   whose XML matches are delivered to the session; 1: a filter - a message that a non-filter XPE of
   the session matches is delivered only when every filter of the session matches too (filters do
   not affect topic subscriptions). consumerId other than XpeProperties.NULL_CONSUMERID
   (0xFFFFFFFF) is added to the consumer id list (MessageGetConsumerIdCount/AtIndex) of messages it
   matched. OK; FAIL XML_PARSE_ERROR for a bad expression, SESSION_NOT_ESTABLISHED, and
   SUBSCRIPTION_ALREADY_PRESENT as for topics. */
TALVOVIO_API talvovio_returnCode_t XmlSubscribe(talvovio_session_pt opaqueSession, const char *xpe,
                                                const char *const *namespaces, int32_t isFilter, uint32_t consumerId);

/* Removes the XPE subscription with the same arguments. Absent: FAIL SUBSCRIPTION_NOT_FOUND (OK
   when SESSION_IGNORE_DUP_SUBSCRIPTION_ERROR is "1"). */
TALVOVIO_API talvovio_returnCode_t XmlUnSubscribe(talvovio_session_pt opaqueSession, const char *xpe,
                                                  const char *const *namespaces, int32_t isFilter, uint32_t consumerId);

/* Plain subscribe: as SessionTopicSubscribeWithDispatch without target and without correlation,
   waiting per SESSION_SUBSCRIBE_BLOCKING. */
TALVOVIO_API talvovio_returnCode_t TopicSubscribe(talvovio_session_pt opaqueSession, const char *topicSubscription);

/* Subscribe with SubscribeFlag bits and TALVOVIO_SUBSCRIBE_FLAGS_RX_ALL_DELIVER_TO_ONE (C# uses
   it whenever flags != 0): OK with WAITFORCONFIRM, IN_PROGRESS without. */
TALVOVIO_API talvovio_returnCode_t TopicSubscribeExt(talvovio_session_pt opaqueSession, int32_t flags,
                                                     const char *topicSubscription);

TALVOVIO_API talvovio_returnCode_t TopicUnSubscribe(talvovio_session_pt opaqueSession, const char *topicSubscription);

TALVOVIO_API talvovio_returnCode_t TopicUnSubscribeExt(talvovio_session_pt opaqueSession, int32_t flags,
                                                       const char *topicSubscription);

/* Guaranteed publishing needs no setup in the stand-in: OK. */
TALVOVIO_API talvovio_returnCode_t SessionStartADPublishing(talvovio_session_pt opaqueSession);

/* Fills stats[0..statsCount-1] (statsCount = TALVOVIO_STATS_RX_NUM / _TX_NUM) with the session's
   counters, indexed by the Stats_Rx / Stats_Tx member values. OK. */
TALVOVIO_API talvovio_returnCode_t SessionGetRxStats(talvovio_session_pt opaqueSession, uint64_t *stats, uint32_t statsCount);

TALVOVIO_API talvovio_returnCode_t SessionGetTxStats(talvovio_session_pt opaqueSession, uint64_t *stats, uint32_t statsCount);

/* Zeroes the session's (and its flows') counters. OK. */
TALVOVIO_API talvovio_returnCode_t SessionClearStats(talvovio_session_pt opaqueSession);

/* Removes the durable topic endpoint named teName (its spooled messages are lost). Note: the
   correlation arrives as an integer value here; the TEUnsubscribeOk/TEUnsubscribeError event
   carries it as (void *)(uintptr_t)correlationTag. correlationTag 0: OK or FAIL UNKNOWN_TE_NAME;
   otherwise IN_PROGRESS and the outcome as a TEUnsubscribeOk / TEUnsubscribeError event. */
TALVOVIO_API talvovio_returnCode_t SessionDTEUnsubscribe(talvovio_session_pt opaqueSession, const char *teName,
                                                         uint32_t correlationTag);

/* Capability name as built by MAdapter.Helper_GetCapabilityString: "SESSION_<member>" for the
   CapabilityType members COMPRESSION, PEER_SOFTWARE_VERSION, PEER_SOFTWARE_DATE, PEER_PLATFORM,
   PEER_PORT_SPEED, PEER_PORT_TYPE and PEER_ROUTER_NAME,
   "SESSION_CAPABILITY_<member>" for all others (e.g. "SESSION_CAPABILITY_SELECTOR"). Returns the value of a
   boolean capability; false for an unknown or non-boolean one. SELECTOR is false (selectors are
   not evaluated). */
TALVOVIO_API talvovio_bool_t SessionIsCapable(talvovio_session_pt opaqueSession, const char *capabilityName);

/* OK with the capability as a field: BOOL for the yes/no ones, UINT32 for MAX_GUARANTEED_MSG_SIZE,
   MAX_DIRECT_MSG_SIZE, PEER_PORT_SPEED and PEER_PORT_TYPE, STRING for PEER_SOFTWARE_VERSION,
   PEER_SOFTWARE_DATE, PEER_PLATFORM (the version, date and variant the library was built with,
   not what SetVersion put in its record) and PEER_ROUTER_NAME (pointer valid while the session lives).
   Unknown name: NOT_FOUND. fieldSize = sizeof(talvovio_sdtField_t). */
TALVOVIO_API talvovio_returnCode_t SessionGetCapability(talvovio_session_pt opaqueSession, const char *capabilityName,
                                                        talvovio_sdtField_t *field, uint32_t fieldSize);

/* Caller-buffer string: a new temporary queue name, unique in the process (e.g.
   "#P2P/QTMP/<router>/<unique>"). The queue comes to exist when a flow binds to it with
   FLOW_BIND_ENTITY_DURABLE "0" and goes away with the session of that flow (destroy, disconnect). */
TALVOVIO_API talvovio_returnCode_t SessionCreateTemporaryQueueName(talvovio_session_pt opaqueSession, char *buffer,
                                                                   uint32_t bufferSize);

/* Caller-buffer string: a new temporary topic name, unique in the process (e.g.
   "#P2P/TTT/<router>/<unique>"); an ordinary topic for the router. */
TALVOVIO_API talvovio_returnCode_t SessionCreateTemporaryTopicName(talvovio_session_pt opaqueSession, char *buffer,
                                                                   uint32_t bufferSize);

/* Creates the durable queue (ENDPOINT_ID QUEUE) or topic endpoint (TE) named ENDPOINT_NAME with the
   given ENDPOINT_* properties. flags: ProvisionFlag bits. WAITFORCONFIRM: OK when created; otherwise
   IN_PROGRESS, and the outcome follows as a ProvisionOk / ProvisionError event (correlation NULL
   when none was given). Exists already: FAIL ENDPOINT_ALREADY_EXISTS (OK with IGNORE_EXIST_ERRORS).
   queueNetworkName/queueNetworkNameSize: optional output buffer, C# passes NULL, 0. Correlation
   rule: top (ProvisionOk/ProvisionError). */
TALVOVIO_API talvovio_returnCode_t SessionProvision(talvovio_propertyArray_pt endpointProps, talvovio_session_pt opaqueSession,
                                                    uint32_t flags, void *correlationTag, char *queueNetworkName,
                                                    uint32_t queueNetworkNameSize);

/* Deletes that endpoint with its messages; flows bound to it get a DownError event. Absent: FAIL
   UNKNOWN_QUEUE_NAME / UNKNOWN_TE_NAME (OK with IGNORE_EXIST_ERRORS). Otherwise as SessionProvision. */
TALVOVIO_API talvovio_returnCode_t SessionDeprovision(talvovio_propertyArray_pt endpointProps, talvovio_session_pt opaqueSession,
                                                      uint32_t flags, void *correlationTag);

/* Creates a transacted session (TRANSACTEDSESSION_* properties) on the connected session. rfu is
   NULL. OK with *opaqueTransactedSession; C# throws on FAIL and NOT_READY. */
TALVOVIO_API talvovio_returnCode_t SessionCreateTransactedSession(talvovio_propertyArray_pt props,
                                                                  talvovio_session_pt opaqueSession,
                                                                  talvovio_transactedSession_pt *opaqueTransactedSession,
                                                                  void *rfu);

/* Caller-buffer string: the network name of durable queue `name` on virtual router
   `virtualRouterName` (ContextFactory.CreateQueue(name, vrn) calls it with opaqueSession NULL and
   durable 1; with a session and NULL virtualRouterName the session's router is used). Every call
   that takes a queue name (destinations, FLOW_BIND_NAME, ENDPOINT_NAME) must resolve the result to
   queue `name`. */
TALVOVIO_API talvovio_returnCode_t CreateQueueNetworkName(const char *name, const char *virtualRouterName,
                                                          talvovio_session_pt opaqueSession, talvovio_bool_t durable,
                                                          char *buffer, uint32_t bufferSize);

/* ==== Transacted session ==== */

/* Rolls back the open transaction, destroys its flows, writes NULL into *opaqueTransactedSession
   on OK. Also called from the finalizer thread; C# catches nothing around it. */
TALVOVIO_API talvovio_returnCode_t TransactedSessionDestroy(talvovio_transactedSession_pt *opaqueTransactedSession);

/* Adds a copy of the (guaranteed) message to the open transaction; published on commit. OK; FAIL
   for a direct message (DELIVERY_MODE_UNSUPPORTED) or TRANSACTEDSESSION_HAS_PUBLISHER "0"
   (PUBLISHER_NOT_CREATED). */
TALVOVIO_API talvovio_returnCode_t TransactedSessionSend(talvovio_transactedSession_pt opaqueTransactedSession,
                                                         talvovio_msg_pt opaqueMsg);

/* Publishes the transaction's messages and settles as consumed the messages its flows delivered
   since the last commit/rollback. OK; ROLLBACK when the transaction could not commit and was
   rolled back instead; FAIL (subcode TRANSACTION_FAILURE) otherwise. */
TALVOVIO_API talvovio_returnCode_t TransactedSessionCommit(talvovio_transactedSession_pt opaqueTransactedSession);

/* Drops the transaction's messages; messages its flows delivered since the last commit go back to
   their endpoints marked redelivered. OK. */
TALVOVIO_API talvovio_returnCode_t TransactedSessionRollback(talvovio_transactedSession_pt opaqueTransactedSession);

/* As FlowCreate, for a flow whose consumption is part of the transaction (no FlowSendAck needed). */
TALVOVIO_API talvovio_returnCode_t TransactedSessionCreateFlow(talvovio_propertyArray_pt props,
                                                               talvovio_transactedSession_pt opaqueTransactedSession,
                                                               talvovio_flow_pt *opaqueFlow,
                                                               talvovio_flow_createFuncInfo_t *funcInfo, uint32_t funcInfoSize);

/* Caller-buffer string: the transacted session's name, unique in the process. */
TALVOVIO_API talvovio_returnCode_t TransactedSessionGetSessionName(talvovio_transactedSession_pt opaqueTransactedSession,
                                                                   char *buffer, uint32_t bufferSize);

/* ==== Flow ==== */

/* Creates a flow on the session and binds it to an endpoint (FLOW_* and ENDPOINT_* properties):
   FLOW_BIND_ENTITY_ID (1 subscriber, 2 queue, 3 topic endpoint), FLOW_BIND_NAME,
   FLOW_BIND_ENTITY_DURABLE ("0": temporary endpoint,
   created by the bind, deleted with the flow/session), FLOW_TOPIC (subscription of a topic
   endpoint), FLOW_SELECTOR (non-empty: bind fails, FAIL INVALID_SELECTOR - selectors are not
   evaluated), FLOW_ACKMODE ("1" auto: a message counts as acknowledged once its callback returned;
   "2" client: FlowSendAck/FlowSettleMsg), FLOW_WINDOWSIZE / FLOW_MAX_UNACKED_MESSAGES (at most that
   many unacknowledged messages outstanding), FLOW_START_STATE ("0": created stopped, see FlowStart),
   FLOW_ACTIVE_FLOW_IND ("1": FlowActive/FlowInactive events; an exclusive endpoint (ENDPOINT_ACCESSTYPE
   "1") has one active flow at a time), FLOW_NO_LOCAL, FLOW_REPLAY_START_LOCATION (the endpoint's
   available messages are replaced by those of its replay log from there: from the beginning, spooled
   from that date on, or after that RMID; FAIL UNKNOWN_START_LOCATION,
   REPLAY_START_MESSAGE_UNAVAILABLE), FLOW_REQUIRED_OUTCOME_FAILED/REJECTED ("1": FlowSettleMsg may use
   that outcome), FLOW_BROWSER ("1": messages are shown, not consumed; acknowledging removes them).
   FLOW_BIND_BLOCKING "1": returns OK once bound (an UpNotice event follows too) or FAIL with
   UNKNOWN_QUEUE_NAME / UNKNOWN_TE_NAME / INVALID_SELECTOR / ...; "0": returns IN_PROGRESS and then
   raises UpNotice or BindFailedError. funcInfo is copied; messages go to funcInfo->rxMsgCallback
   on the context thread (TAKE_MSG rule); with rxMsgCallback NULL they wait for FlowReceiveMsg.
   Each delivered message has an AD message id (MessageGetADMessageId) and a delivery count. */
TALVOVIO_API talvovio_returnCode_t FlowCreate(talvovio_propertyArray_pt props, talvovio_session_pt opaqueSession,
                                              talvovio_flow_pt *opaqueFlow, talvovio_flow_createFuncInfo_t *funcInfo,
                                              uint32_t funcInfoSize);

/* Resumes / pauses delivery to the flow. OK. */
TALVOVIO_API talvovio_returnCode_t FlowStart(talvovio_flow_pt opaqueFlow);
TALVOVIO_API talvovio_returnCode_t FlowStop(talvovio_flow_pt opaqueFlow);

/* Unbinds and destroys the flow: its unacknowledged messages go back to the endpoint, marked
   redelivered; its dispatch-destroy hook runs once; NULL into *opaqueFlow on OK. */
TALVOVIO_API talvovio_returnCode_t FlowDestroy(talvovio_flow_pt *opaqueFlow);

/* Client acknowledgement of the message with AD message id msgId: removes it from the endpoint.
   OK (also for an id already acknowledged). */
TALVOVIO_API talvovio_returnCode_t FlowSendAck(talvovio_flow_pt opaqueFlow, uint64_t msgId);

/* ACCEPTED: as FlowSendAck. FAILED: back to the endpoint, redelivered (delivery count + 1).
   REJECTED: removed without delivery. FAILED/REJECTED without the matching
   FLOW_REQUIRED_OUTCOME_* "1": FAIL INVALID_FLOW_OPERATION. */
TALVOVIO_API talvovio_returnCode_t FlowSettleMsg(talvovio_flow_pt opaqueFlow, uint64_t msgId, talvovio_msgOutcome_t outcome);

/* As SessionGetRxStats, for the flow. */
TALVOVIO_API talvovio_returnCode_t FlowGetRxStats(talvovio_flow_pt opaqueFlow, uint64_t *stats, uint32_t statsCount);

/* Pulls the next message of a flow created without rxMsgCallback, waiting at most timeoutInMsecs
   (0: no wait): OK with *opaqueMsg (owned by the caller), or INCOMPLETE (subcode TIMEOUT) with
   *opaqueMsg = NULL. A flow with a callback: FAIL INVALID_FLOW_OPERATION. */
TALVOVIO_API talvovio_returnCode_t FlowReceiveMsg(talvovio_flow_pt opaqueFlow, talvovio_msg_pt *opaqueMsg,
                                                  int32_t timeoutInMsecs);

TALVOVIO_API talvovio_returnCode_t FlowClearStats(talvovio_flow_pt opaqueFlow);

/* Caller-buffer string with flow property `propertyName` (FLOW_* / ENDPOINT_*, text format of the
   top comment; FLOW_ACTIVE_FLOW_IND reads "1" while the flow is the active one when the indication
   is enabled). Unknown name: NOT_FOUND. */
TALVOVIO_API talvovio_returnCode_t FlowGetProperty(talvovio_flow_pt opaqueFlow, const char *propertyName, char *buffer,
                                                   uint32_t bufferSize);

/* Adds topic subscription `topicSubscription` to the flow's (topic) endpoint and, when
   funcInfo->callback_p is not NULL, a dispatch target for the flow's messages matching it (as for
   sessions). OK / IN_PROGRESS; correlation rule: top. */
TALVOVIO_API talvovio_returnCode_t FlowTopicSubscribeWithDispatch(talvovio_flow_pt opaqueFlow, uint32_t flags,
                                                                  const char *topicSubscription,
                                                                  talvovio_flow_rxMsgDispatchFuncInfo_t *funcInfo,
                                                                  void *correlationTag);

TALVOVIO_API talvovio_returnCode_t FlowTopicUnsubscribeWithDispatch(talvovio_flow_pt opaqueFlow, uint32_t flags,
                                                                    const char *topicSubscription,
                                                                    talvovio_flow_rxMsgDispatchFuncInfo_t *funcInfo,
                                                                    void *correlationTag);

/* Registers the flow's dispatch-destroy hook (once per flow). OK. */
TALVOVIO_API talvovio_returnCode_t FlowRegisterForTopicDispatchDestroy(talvovio_flow_pt opaqueFlow,
                                                                       talvovio_flow_dispatchDestroyCallback_ft callback);

/* ==== Message ====
   Message getters of optional fields return NOT_FOUND when the field is absent (C# maps that to
   null). Delete* calls return OK whether or not the field was present (BasicMessageImpl takes a
   NOT_FOUND from deleting ApplicationMessageId/ApplicationMessageType as a harmless clear).
   Set* calls copy what they get. A message received or returned by SessionSendRequest is owned
   by C# once handed over (TAKE_MSG, FlowReceiveMsg, reply) and freed with MessageFree. */

/* New empty message (Direct, COS_1, no fields). OK with *opaqueMsg. */
TALVOVIO_API talvovio_returnCode_t MessageAlloc(talvovio_msg_pt *opaqueMsg);

/* Frees the message, writes NULL into *opaqueMsg on OK. Container handles obtained from it become
   stale (calls on them FAIL, never crash). Also called from the finalizer thread. */
TALVOVIO_API talvovio_returnCode_t MessageFree(talvovio_msg_pt *opaqueMsg);

/* Clears every field, as MessageAlloc left it. OK. */
TALVOVIO_API talvovio_returnCode_t MessageReset(talvovio_msg_pt opaqueMsg);

/* Human-readable dump of the message (free format; Full (1) adds the payload bytes, Brief (0)
   does not; MessageDump = Full). Writes at most bufferSize - 1 bytes and a NUL, truncating the
   text: C# grows its buffer (up to 10 MB) and calls again while the text fills it completely.
   Returns OK whenever the handle is valid (any other code makes C# throw). */
TALVOVIO_API talvovio_returnCode_t MessageDump(talvovio_msg_pt opaqueMsg, char *buffer, uint32_t bufferSize);
TALVOVIO_API talvovio_returnCode_t MessageDumpExt(talvovio_msg_pt opaqueMsg, char *buffer, uint32_t bufferSize, uint32_t mode);

/* AD message id of a guaranteed message delivered on a flow (argument of FlowSendAck /
   FlowSettleMsg). NOT_FOUND for other messages. */
TALVOVIO_API talvovio_returnCode_t MessageGetADMessageId(talvovio_msg_pt opaqueMsg, uint64_t *adMessageId);

/* Byte fields: get = OK with a non-NULL pointer into the message (even for length 0) and the
   length, NOT_FOUND when absent; set = copy (data may be NULL when length is 0: the field is then
   present and empty). The binary attachment holds raw bytes, text (MessageSetBinaryAttachmentString)
   or a container (SDT* calls below); setting any of them replaces the others, and
   MessageGetBinaryAttachmentPtr hands out the bytes of whichever is there (for text/containers
   in a native encoding of the stand-in's choice). */
TALVOVIO_API talvovio_returnCode_t MessageGetBinaryAttachmentPtr(talvovio_msg_pt opaqueMsg, const void **data, uint32_t *length);
TALVOVIO_API talvovio_returnCode_t MessageSetBinaryAttachment(talvovio_msg_pt opaqueMsg, const void *data, uint32_t length);
/* Correlation tag: opaque bytes that travel with the message to the sender's own Acknowledgement
   / RejectedMessageError event (C# sets 8 bytes, the little-endian int64 id of MessageManager);
   not delivered to receivers. */
TALVOVIO_API talvovio_returnCode_t MessageGetCorrelationTagPtr(talvovio_msg_pt opaqueMsg, const void **data, uint32_t *length);
TALVOVIO_API talvovio_returnCode_t MessageSetCorrelationTag(talvovio_msg_pt opaqueMsg, const void *data, uint32_t length);
TALVOVIO_API talvovio_returnCode_t MessageGetUserDataPtr(talvovio_msg_pt opaqueMsg, const void **data, uint32_t *length);
TALVOVIO_API talvovio_returnCode_t MessageSetUserData(talvovio_msg_pt opaqueMsg, const void *data, uint32_t length);
TALVOVIO_API talvovio_returnCode_t MessageGetXmlPtr(talvovio_msg_pt opaqueMsg, const void **data, uint32_t *length);
TALVOVIO_API talvovio_returnCode_t MessageSetXml(talvovio_msg_pt opaqueMsg, const void *data, uint32_t length);
/* Consumer ids of the XPE subscriptions the message matched on delivery (see XmlSubscribe), as an
   array of uint32 (length in bytes). NOT_FOUND when there are none. */
TALVOVIO_API talvovio_returnCode_t MessageGetConsumerIdPtr(talvovio_msg_pt opaqueMsg, const void **data, uint32_t *length);
/* index-th consumer id. OK; FAIL PARAM_OUT_OF_RANGE for an index >= count. */
TALVOVIO_API talvovio_returnCode_t MessageGetConsumerIAtIndex(talvovio_msg_pt opaqueMsg, uint32_t index, uint32_t *consumerId);
/* OK with the number of consumer ids (C# treats 0 as none), or NOT_FOUND. */
TALVOVIO_API talvovio_returnCode_t MessageGetConsumerIdCount(talvovio_msg_pt opaqueMsg, uint32_t *count);

/* Delivery mode as a talvovio_deliveryMode_t number (0, 0x10, 0x20). Get: OK. */
TALVOVIO_API talvovio_returnCode_t MessageGetDeliveryMode(talvovio_msg_pt opaqueMsg, uint32_t *deliveryMode);
TALVOVIO_API talvovio_returnCode_t MessageSetDeliveryMode(talvovio_msg_pt opaqueMsg, uint32_t deliveryMode);

/* Destination / reply-to. destinationSize = sizeof(talvovio_destination_t). Get: OK filling
   *destination (name in message storage) or NOT_FOUND. Set with destType NULL_DESTINATION clears
   the field (BasicMessageImpl sets a null destination to reset it). Reply-to delete: OK. */
TALVOVIO_API talvovio_returnCode_t MessageGetDestination(talvovio_msg_pt opaqueMsg, talvovio_destination_t *destination,
                                                         uint32_t destinationSize);
TALVOVIO_API talvovio_returnCode_t MessageSetDestination(talvovio_msg_pt opaqueMsg, const talvovio_destination_t *destination,
                                                         uint32_t destinationSize);
TALVOVIO_API talvovio_returnCode_t MessageGetReplyToDestination(talvovio_msg_pt opaqueMsg, talvovio_destination_t *destination,
                                                                uint32_t destinationSize);
TALVOVIO_API talvovio_returnCode_t MessageSetReplyToDestination(talvovio_msg_pt opaqueMsg, const talvovio_destination_t *destination,
                                                                uint32_t destinationSize);
TALVOVIO_API talvovio_returnCode_t MessageDeleteReplyToDestination(talvovio_msg_pt opaqueMsg);

/* Sets the reply-to to the topic P + suffix, where P is the session's P2P inbox topic (see
   SessionConnect), so the session's inbox subscription matches it. OK. */
TALVOVIO_API talvovio_returnCode_t MessageSetReplyToSuffix(talvovio_msg_pt opaqueMsg, talvovio_session_pt opaqueSession,
                                                           const char *suffix);
/* When the message's destination topic starts with the session's P2P inbox topic P: OK with the
   rest (the suffix). Otherwise NOT_FOUND. */
TALVOVIO_API talvovio_returnCode_t MessageGetDestinationTopicSuffix(talvovio_msg_pt opaqueMsg, talvovio_session_pt opaqueSession,
                                                                    const char **suffix);

/* Flags of received messages. */
TALVOVIO_API talvovio_bool_t MessageIsDiscardIndication(talvovio_msg_pt opaqueMsg);
TALVOVIO_API talvovio_bool_t MessageIsRedelivered(talvovio_msg_pt opaqueMsg);

/* Class of service as a uint32 UserCos value. Get: OK (COS_1 by default). */
TALVOVIO_API talvovio_returnCode_t MessageGetClassOfService(talvovio_msg_pt opaqueMsg, uint32_t *cos);
TALVOVIO_API talvovio_returnCode_t MessageSetClassOfService(talvovio_msg_pt opaqueMsg, uint32_t cos);

/* String fields: get = OK with a pointer to message storage, or NOT_FOUND; set = copy; delete = OK. */
TALVOVIO_API talvovio_returnCode_t MessageGetApplicationMessageId(talvovio_msg_pt opaqueMsg, const char **value);
TALVOVIO_API talvovio_returnCode_t MessageSetApplicationMessageId(talvovio_msg_pt opaqueMsg, const char *value);
TALVOVIO_API talvovio_returnCode_t MessageDeleteApplicationMessageId(talvovio_msg_pt opaqueMsg);
TALVOVIO_API talvovio_returnCode_t MessageGetApplicationMessageType(talvovio_msg_pt opaqueMsg, const char **value);
TALVOVIO_API talvovio_returnCode_t MessageSetApplicationMessageType(talvovio_msg_pt opaqueMsg, const char *value);
TALVOVIO_API talvovio_returnCode_t MessageDeleteApplicationMessageType(talvovio_msg_pt opaqueMsg);
TALVOVIO_API talvovio_returnCode_t MessageGetCorrelationId(talvovio_msg_pt opaqueMsg, const char **value);
TALVOVIO_API talvovio_returnCode_t MessageSetCorrelationId(talvovio_msg_pt opaqueMsg, const char *value);
TALVOVIO_API talvovio_returnCode_t MessageDeleteCorrelationId(talvovio_msg_pt opaqueMsg);
/* Sender id: set by the sender, or on send to the sending session's client name when
   SESSION_SEND_SENDER_ID is "1". */
TALVOVIO_API talvovio_returnCode_t MessageGetSenderId(talvovio_msg_pt opaqueMsg, const char **value);
TALVOVIO_API talvovio_returnCode_t MessageSetSenderId(talvovio_msg_pt opaqueMsg, const char *value);
TALVOVIO_API talvovio_returnCode_t MessageDeleteSenderId(talvovio_msg_pt opaqueMsg);
TALVOVIO_API talvovio_returnCode_t MessageGetHttpContentType(talvovio_msg_pt opaqueMsg, const char **value);
TALVOVIO_API talvovio_returnCode_t MessageSetHttpContentType(talvovio_msg_pt opaqueMsg, const char *value);
TALVOVIO_API talvovio_returnCode_t MessageDeleteHttpContentType(talvovio_msg_pt opaqueMsg);
TALVOVIO_API talvovio_returnCode_t MessageGetHttpContentEncoding(talvovio_msg_pt opaqueMsg, const char **value);
TALVOVIO_API talvovio_returnCode_t MessageSetHttpContentEncoding(talvovio_msg_pt opaqueMsg, const char *value);
TALVOVIO_API talvovio_returnCode_t MessageDeleteHttpContentEncoding(talvovio_msg_pt opaqueMsg);

/* Id given to SolcacheSendCacheRequest* for a message delivered by that request; NOT_FOUND for
   other messages. */
TALVOVIO_API talvovio_returnCode_t MessageGetCacheRequestId(talvovio_msg_pt opaqueMsg, int64_t *cacheRequestId);

/* LIVE for ordinary messages, CACHED for messages delivered by a cache request (SUSPECT unused),
   INVALID for a bad handle. */
TALVOVIO_API talvovio_cacheStatus_t MessageGetCacheMsgStatus(talvovio_msg_pt opaqueMsg);

/* Reply flag (set by SessionSendReply too): get = 0/1. */
TALVOVIO_API int32_t MessageIsReply(talvovio_msg_pt opaqueMsg);
TALVOVIO_API talvovio_returnCode_t MessageSetAsReplyMsg(talvovio_msg_pt opaqueMsg, talvovio_bool_t isReply);

/* Sequence number: set by the sender, or on send when SESSION_SEND_SEQUENCE_NUMBER is "1" (per
   session, from 1). Get OK / NOT_FOUND. */
TALVOVIO_API talvovio_returnCode_t MessageGetSequenceNumber(talvovio_msg_pt opaqueMsg, uint64_t *sequenceNumber);
TALVOVIO_API talvovio_returnCode_t MessageSetSequenceNumber(talvovio_msg_pt opaqueMsg, uint64_t sequenceNumber);
TALVOVIO_API talvovio_returnCode_t MessageDeleteSequenceNumber(talvovio_msg_pt opaqueMsg);

/* Per-topic sequence number the router gives each direct message it caches (from 1 per topic);
   delivered messages carry it. NOT_FOUND when none. */
TALVOVIO_API talvovio_returnCode_t MessageGetTopicSequenceNumber(talvovio_msg_pt opaqueMsg, uint64_t *topicSequenceNumber);

/* Sender timestamp (ms since 1970): set by the sender (C# -1 = delete), or on send when
   SESSION_SEND_TIMESTAMP is "1". Get OK / NOT_FOUND. */
TALVOVIO_API talvovio_returnCode_t MessageGetTxTimestamp(talvovio_msg_pt opaqueMsg, int64_t *timestamp);
TALVOVIO_API talvovio_returnCode_t MessageSetSenderTimestamp(talvovio_msg_pt opaqueMsg, int64_t timestamp);
TALVOVIO_API talvovio_returnCode_t MessageDeleteSenderTimestamp(talvovio_msg_pt opaqueMsg);
/* Receive timestamp (ms since 1970), set on delivery when the receiving session's
   SESSION_RCV_TIMESTAMP is "1". NOT_FOUND otherwise. */
TALVOVIO_API talvovio_returnCode_t MessageGetRxTimestamp(talvovio_msg_pt opaqueMsg, int64_t *timestamp);

/* Deliver-to-one flag: set takes 0/1 as a byte, get returns 0/1. */
TALVOVIO_API talvovio_returnCode_t MessageSetDeliverToOne(talvovio_msg_pt opaqueMsg, uint8_t deliverToOne);
TALVOVIO_API int32_t MessageIsDeliverToOne(talvovio_msg_pt opaqueMsg);

/* Number of times the router delivered this guaranteed message (1 on first delivery). C# throws on
   any non-OK: for a message that did not come from a flow return FAIL, subcode
   DELIVERY_COUNT_NOT_SUPPORTED. */
TALVOVIO_API talvovio_returnCode_t MessageGetDeliveryCount(talvovio_msg_pt opaqueMsg, int32_t *deliveryCount);

/* Priority 0..255; -1 means none (set -1 clears, get returns OK with -1 or NOT_FOUND when none).
   Other values: FAIL PARAM_OUT_OF_RANGE. */
TALVOVIO_API talvovio_returnCode_t MessageGetPriority(talvovio_msg_pt opaqueMsg, int32_t *priority);
TALVOVIO_API talvovio_returnCode_t MessageSetPriority(talvovio_msg_pt opaqueMsg, int32_t priority);

/* Time to live (ms, 0 = none) and expiration (ms since 1970, 0 = none; set on send to now + TTL
   when SESSION_CALCULATE_MESSAGE_EXPIRATION is "1"). Get: OK with 0 when unset. Expired spooled
   messages are not delivered (on endpoints with ENDPOINT_RESPECTS_MSG_TTL "1"; the expiration, or
   the spool time + TTL). */
TALVOVIO_API talvovio_returnCode_t MessageGetTimeToLive(talvovio_msg_pt opaqueMsg, int64_t *timeToLive);
TALVOVIO_API talvovio_returnCode_t MessageSetTimeToLive(talvovio_msg_pt opaqueMsg, int64_t timeToLive);
TALVOVIO_API talvovio_returnCode_t MessageGetExpiration(talvovio_msg_pt opaqueMsg, int64_t *expiration);
TALVOVIO_API talvovio_returnCode_t MessageSetExpiration(talvovio_msg_pt opaqueMsg, int64_t expiration);

/* Boolean flags: get returns 0/1, set takes a talvovio_bool_t; set returns OK. */
TALVOVIO_API int32_t MessageIsDMQEligible(talvovio_msg_pt opaqueMsg);
TALVOVIO_API talvovio_returnCode_t MessageSetDMQEligible(talvovio_msg_pt opaqueMsg, talvovio_bool_t dmqEligible);
TALVOVIO_API int32_t MessageIsElidingEligible(talvovio_msg_pt opaqueMsg);
TALVOVIO_API talvovio_returnCode_t MessageSetElidingEligible(talvovio_msg_pt opaqueMsg, talvovio_bool_t elidingEligible);
TALVOVIO_API int32_t MessageGetIsAckImmediately(talvovio_msg_pt opaqueMsg);
TALVOVIO_API talvovio_returnCode_t MessageSetAckImmediately(talvovio_msg_pt opaqueMsg, talvovio_bool_t ackImmediately);

/* Replication group message id the router gave a guaranteed message when spooling it (ascending
   per router; the same id on every delivery). rmidSize = 16. NOT_FOUND for other messages. */
TALVOVIO_API talvovio_returnCode_t MessageGetReplicationGroupMessageId(talvovio_msg_pt opaqueMsg, talvovio_rmid_t *rmid,
                                                                       uint32_t rmidSize);
/* OK when rmid is a valid id (not all zero), FAIL otherwise. (No C# caller.) */
TALVOVIO_API talvovio_returnCode_t RMIDIsValid(const talvovio_rmid_t *rmid);
/* Text form of rmid into buffer (C# passes bufferSize 42: at most 41 characters and the NUL), e.g.
   "rmid1:%05x-%011llx-%08x-%08x" built from suid and messageId. This text is also what
   FLOW_REPLAY_START_LOCATION carries for an id. OK; FAIL when it does not fit. */
TALVOVIO_API talvovio_returnCode_t RMIDToString(const talvovio_rmid_t *rmid, uint32_t rmidSize, char *buffer, uint32_t bufferSize);
/* Parses the RMIDToString form into *rmid: OK, or FAIL (PARAM_OUT_OF_RANGE) for malformed text
   (C# throws with the text in the message). */
TALVOVIO_API talvovio_returnCode_t RMIDFromString(talvovio_rmid_t *rmid, uint32_t rmidSize, const char *rmidString);
/* OK with *compare < 0, 0 or > 0 (by messageId) when both ids come from the same router (same suid);
   FAIL MESSAGE_ID_NOT_COMPARABLE otherwise. */
TALVOVIO_API talvovio_returnCode_t RMIDCompare(const talvovio_rmid_t *rmid, const talvovio_rmid_t *otherRmid, int32_t *compare);

/* ==== Message tracing ====
   Each message has two independent trace contexts (creation, transport), each with trace id
   (16 bytes), span id (8 bytes), sampled flag and trace state; plus one baggage string. All travel
   with the message. */

/* Copies the 16-byte trace id into buffer (bufferSize 16): OK, or NOT_FOUND when not set. */
TALVOVIO_API talvovio_returnCode_t MessageTracingGetTraceId(talvovio_msg_pt opaqueMsg, talvovio_msgTracingContext_t contextType,
                                                            void *buffer, uint32_t bufferSize);
/* Sets it from traceId[0..length-1] (C# checks length == 16). OK. */
TALVOVIO_API talvovio_returnCode_t MessageTracingSetTraceId(talvovio_msg_pt opaqueMsg, talvovio_msgTracingContext_t contextType,
                                                            const void *traceId, uint32_t length);
/* Same for the 8-byte span id (C# reports an all-zero span id as none). */
TALVOVIO_API talvovio_returnCode_t MessageTracingGetSpanId(talvovio_msg_pt opaqueMsg, talvovio_msgTracingContext_t contextType,
                                                           void *buffer, uint32_t bufferSize);
TALVOVIO_API talvovio_returnCode_t MessageTracingSetSpanId(talvovio_msg_pt opaqueMsg, talvovio_msgTracingContext_t contextType,
                                                           const void *spanId, uint32_t length);
/* OK with *sampled 0/1 (0 when never set; C# ignores the return code). */
TALVOVIO_API talvovio_returnCode_t MessageTracingIsSampled(talvovio_msg_pt opaqueMsg, talvovio_msgTracingContext_t contextType,
                                                           uint8_t *sampled);
TALVOVIO_API talvovio_returnCode_t MessageTracingSetSampled(talvovio_msg_pt opaqueMsg, talvovio_msgTracingContext_t contextType,
                                                            uint8_t sampled);
/* OK with a pointer to the trace state bytes in message storage and their length in bytes (C#
   decodes exactly that many bytes as UTF-8; length 0 counts as none), or NOT_FOUND. */
TALVOVIO_API talvovio_returnCode_t MessageTracingGetTraceState(talvovio_msg_pt opaqueMsg, talvovio_msgTracingContext_t contextType,
                                                               const char **traceState, uint64_t *traceStateLength);
/* Sets the trace state; traceState NULL clears it (OK). traceState is NUL-terminated UTF-8, but C#
   passes its length in UTF-16 characters (MAdapter.MMessageSetTraceState), which is smaller than
   the byte count for non-ASCII text: take the length with strlen(traceState). */
TALVOVIO_API talvovio_returnCode_t MessageTracingSetTraceStatePtr(talvovio_msg_pt opaqueMsg, talvovio_msgTracingContext_t contextType,
                                                                  const char *traceState, uint64_t traceStateLength);
/* OK with a NUL-terminated baggage string in message storage and its length in bytes, or NOT_FOUND. */
TALVOVIO_API talvovio_returnCode_t MessageTracingGetBaggage(talvovio_msg_pt opaqueMsg, const char **baggage, uint64_t *baggageLength);
TALVOVIO_API talvovio_returnCode_t MessageTracingSetBaggage(talvovio_msg_pt opaqueMsg, const char *baggage);
TALVOVIO_API talvovio_returnCode_t MessageTracingDeleteBaggage(talvovio_msg_pt opaqueMsg);

/* ==== Structured data (SDT) ====
   A container is a map (named fields) or a stream (unnamed fields in order). Each container
   handle has a read cursor (SDTRewindContainer, SDTContainerHasNext, SDTGetNextField, and the
   stream reads). `name` is the field name for maps and NULL for streams.
   Handles: a container created with SDTCreateMap/SDTCreateStream is independent and lives until
   SDTCloseContainer. Every other handle (user property map, binary attachment container, nested
   containers from SDTOpenSub*, SDTGetSub*, or a MAP/STREAM field) is a view into its message or
   parent container: valid while that lives; writes through it land there; SDTCloseContainer
   releases only the view. Calls on a stale handle FAIL, never crash.
   Reads: map = by name, NOT_FOUND when absent; stream (name NULL) = the field at the cursor, which
   then advances; EOS at the end of the stream. A field of another type: FAIL, subcode
   INVALID_STRUCTURED_DATA_CONVERSION (the cursor stays). Pointers handed out point into the
   container and stay valid while it lives unchanged.
   Adds: copy the value; a map add with a name that exists replaces that field; a stream add
   appends. OK. */

/* Message user property map: OK with a view handle, or NOT_FOUND when the message has none. */
TALVOVIO_API talvovio_returnCode_t MessageGetUserPropertyMap(talvovio_msg_pt opaqueMsg, talvovio_container_pt *opaqueMap);
/* Gives the message a new empty user property map (replacing any) and returns a view of it.
   expectedSize (C# passes 1000) is a size hint. OK. */
TALVOVIO_API talvovio_returnCode_t MessageCreateUserPropertyMap(talvovio_msg_pt opaqueMsg, talvovio_container_pt *opaqueMap,
                                                                uint32_t expectedSize);
/* Copies the map's content into the message as its user property map. OK. */
TALVOVIO_API talvovio_returnCode_t MessageSetUserPropertyMap(talvovio_msg_pt opaqueMsg, talvovio_container_pt opaqueMap);

/* Describes the binary attachment as one field: MAP/STREAM (ptr = a view handle) when it is a
   container, STRING when it is text, BYTEARRAY when raw bytes. NOT_FOUND when there is none.
   fieldSize = sizeof(talvovio_sdtField_t). */
TALVOVIO_API talvovio_returnCode_t MessageGetBinaryAttachmentField(talvovio_msg_pt opaqueMsg, talvovio_sdtField_t *field,
                                                                   uint32_t fieldSize);
/* OK with the text when the binary attachment is text (SDTUtils.GetText; its doc also allows
   rendering a container attachment as XML text, which no C# caller relies on). Any other code:
   C# returns null. */
TALVOVIO_API talvovio_returnCode_t MessageGetBinaryAttachmentString(talvovio_msg_pt opaqueMsg, const char **text);
/* Makes the binary attachment the text `text` (replacing any). OK. */
TALVOVIO_API talvovio_returnCode_t MessageSetBinaryAttachmentString(talvovio_msg_pt opaqueMsg, const char *text);
/* Makes the binary attachment a new empty map / stream (replacing any) and returns a view of it.
   expectedSize is a size hint. OK. */
TALVOVIO_API talvovio_returnCode_t SDTCreateBinaryAttachmentMapInMessage(talvovio_msg_pt opaqueMsg, talvovio_container_pt *opaqueMap,
                                                                         uint32_t expectedSize);
TALVOVIO_API talvovio_returnCode_t SDTCreateBinaryAttachmentStreamInMessage(talvovio_msg_pt opaqueMsg,
                                                                            talvovio_container_pt *opaqueStream,
                                                                            uint32_t expectedSize);
/* Copies the container's content into the message as its binary attachment. OK. */
TALVOVIO_API talvovio_returnCode_t SDTSetBinaryAttachmentContainer(talvovio_msg_pt opaqueMsg, talvovio_container_pt opaqueContainer);

/* New independent map / stream. buffer (bufferSize bytes, > 0) is unmanaged memory C# allocated
   and frees only after SDTCloseContainer returned OK: the container may use it as its storage or
   ignore it (if it enforces the size, an add that does not fit is FAIL INSUFFICIENT_SPACE). */
TALVOVIO_API talvovio_returnCode_t SDTCreateMap(talvovio_container_pt *opaqueMap, void *buffer, uint32_t bufferSize);
TALVOVIO_API talvovio_returnCode_t SDTCreateStream(talvovio_container_pt *opaqueStream, void *buffer, uint32_t bufferSize);
/* Adds a new empty nested map / stream field (under `name`, or appended for a stream) and returns a
   view of it. OK. */
TALVOVIO_API talvovio_returnCode_t SDTOpenSubMap(talvovio_container_pt opaqueContainer, talvovio_container_pt *opaqueSubMap,
                                                 const char *name);
TALVOVIO_API talvovio_returnCode_t SDTOpenSubStream(talvovio_container_pt opaqueContainer, talvovio_container_pt *opaqueSubStream,
                                                    const char *name);
/* Reads a nested map / stream field (by name, or at the stream cursor) as a view. */
TALVOVIO_API talvovio_returnCode_t SDTGetSubMap(talvovio_container_pt opaqueContainer, talvovio_container_pt *opaqueSubMap,
                                                const char *name);
TALVOVIO_API talvovio_returnCode_t SDTGetSubStream(talvovio_container_pt opaqueContainer, talvovio_container_pt *opaqueSubStream,
                                                   const char *name);
/* Releases the handle (an independent container is freed with it) and writes NULL into
   *opaqueContainer on OK. */
TALVOVIO_API talvovio_returnCode_t SDTCloseContainer(talvovio_container_pt *opaqueContainer);
/* Moves the cursor back to the first field. OK. */
TALVOVIO_API talvovio_returnCode_t SDTRewindContainer(talvovio_container_pt opaqueContainer);
/* 1 while the cursor is before the end, else 0. */
TALVOVIO_API int32_t SDTContainerHasNext(talvovio_container_pt opaqueContainer);
/* The field at the cursor and, for a map, its name (*name; NULL for a stream); the cursor
   advances. EOS at the end. fieldSize = sizeof(talvovio_sdtField_t). */
TALVOVIO_API talvovio_returnCode_t SDTGetNextField(talvovio_container_pt opaqueContainer, talvovio_sdtField_t *field,
                                                   uint32_t fieldSize, const char **name);
/* Map: the field named `name` (NOT_FOUND when absent). Stream (name NULL): the field at the cursor,
   which advances (EOS at the end). */
TALVOVIO_API talvovio_returnCode_t SDTGetFieldByName(talvovio_container_pt opaqueContainer, talvovio_sdtField_t *field,
                                                     uint32_t fieldSize, const char *name);
/* Deletes the map field `name`. Returns OK also when there is no such field: the serializer
   (MessageSerializationExtensions.Serialize) deletes every header name before adding it. */
TALVOVIO_API talvovio_returnCode_t SDTDeleteField(talvovio_container_pt opaqueContainer, const char *name);

/* Typed reads (see the SDT rules above). WCHAR comes as an int32 UTF-16 code unit; BOOL as 0/1. */
TALVOVIO_API talvovio_returnCode_t SDTGetBoolean(talvovio_container_pt opaqueContainer, uint8_t *value, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTGetUint8(talvovio_container_pt opaqueContainer, uint8_t *value, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTGetInt8(talvovio_container_pt opaqueContainer, int8_t *value, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTGetUint16(talvovio_container_pt opaqueContainer, uint16_t *value, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTGetInt16(talvovio_container_pt opaqueContainer, int16_t *value, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTGetUint32(talvovio_container_pt opaqueContainer, uint32_t *value, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTGetInt32(talvovio_container_pt opaqueContainer, int32_t *value, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTGetUint64(talvovio_container_pt opaqueContainer, uint64_t *value, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTGetInt64(talvovio_container_pt opaqueContainer, int64_t *value, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTGetIntWChar(talvovio_container_pt opaqueContainer, int32_t *value, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTGetFloat(talvovio_container_pt opaqueContainer, float *value, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTGetDouble(talvovio_container_pt opaqueContainer, double *value, const char *name);
/* NUL-terminated UTF-8 in container storage. */
TALVOVIO_API talvovio_returnCode_t SDTGetStringPtr(talvovio_container_pt opaqueContainer, const char **value, const char *name);
/* Bytes in container storage (the pointer may be NULL only for length 0). */
TALVOVIO_API talvovio_returnCode_t SDTGetByteArrayPtr(talvovio_container_pt opaqueContainer, const void **value, uint32_t *length,
                                                      const char *name);
/* Embedded message bytes; the pointer is never NULL on OK. */
TALVOVIO_API talvovio_returnCode_t SDTGetSmfPtr(talvovio_container_pt opaqueContainer, const void **value, uint32_t *length,
                                                const char *name);
/* destinationSize = sizeof(talvovio_destination_t); name in container storage. */
TALVOVIO_API talvovio_returnCode_t SDTGetDestination(talvovio_container_pt opaqueContainer, talvovio_destination_t *destination,
                                                     uint32_t destinationSize, const char *name);
/* OK when the field is a NULL field. */
TALVOVIO_API talvovio_returnCode_t SDTGetNull(talvovio_container_pt opaqueContainer, const char *name);

/* Typed adds (see the SDT rules above). */
TALVOVIO_API talvovio_returnCode_t SDTAddBoolean(talvovio_container_pt opaqueContainer, uint8_t value, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTAddUint8(talvovio_container_pt opaqueContainer, uint8_t value, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTAddInt8(talvovio_container_pt opaqueContainer, int8_t value, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTAddUint16(talvovio_container_pt opaqueContainer, uint16_t value, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTAddInt16(talvovio_container_pt opaqueContainer, int16_t value, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTAddUint32(talvovio_container_pt opaqueContainer, uint32_t value, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTAddInt32(talvovio_container_pt opaqueContainer, int32_t value, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTAddUint64(talvovio_container_pt opaqueContainer, uint64_t value, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTAddInt64(talvovio_container_pt opaqueContainer, int64_t value, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTAddWChar(talvovio_container_pt opaqueContainer, int32_t value, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTAddFloat(talvovio_container_pt opaqueContainer, float value, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTAddDouble(talvovio_container_pt opaqueContainer, double value, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTAddString(talvovio_container_pt opaqueContainer, const char *value, const char *name);
/* (NULL, 0) adds an empty byte array. */
TALVOVIO_API talvovio_returnCode_t SDTAddByteArray(talvovio_container_pt opaqueContainer, const void *value, uint32_t length,
                                                   const char *name);
/* Bytes as read by SDTGetSmfPtr / a SMF_MESSAGE or UNKNOWN field, copied back in. */
TALVOVIO_API talvovio_returnCode_t SDTAddSmfMessage(talvovio_container_pt opaqueContainer, const void *value, uint32_t length,
                                                    const char *name);
TALVOVIO_API talvovio_returnCode_t SDTAddUnknownField(talvovio_container_pt opaqueContainer, const void *value, uint32_t length,
                                                      const char *name);
TALVOVIO_API talvovio_returnCode_t SDTAddDestination(talvovio_container_pt opaqueContainer, const talvovio_destination_t *destination,
                                                     uint32_t destinationSize, const char *name);
TALVOVIO_API talvovio_returnCode_t SDTAddNull(talvovio_container_pt opaqueContainer, const char *name);
/* Adds a copy of the content of container opaqueSubContainer (any handle) as a nested field. */
TALVOVIO_API talvovio_returnCode_t SDTAddContainer(talvovio_container_pt opaqueContainer, talvovio_container_pt opaqueSubContainer,
                                                   const char *name);

/* ==== Cache ==== */

/* Cache session on the session (CACHESESSION_CACHE_NAME, CACHESESSION_MAX_MSGS (most recent
   messages per topic returned, 0 = all), CACHESESSION_MAX_AGE (seconds, 0 = no limit),
   CACHESESSION_RR_TIMEOUT_MS). The router keeps the recent direct messages of every topic. OK with
   *opaqueCacheSession. */
TALVOVIO_API talvovio_returnCode_t SolcacheCreateSession(talvovio_propertyArray_pt props, talvovio_session_pt opaqueSession,
                                                         talvovio_cacheSession_pt *opaqueCacheSession);

/* Cancels its outstanding requests (no callback after it returns), writes NULL into
   *opaqueCacheSession on OK. Also called from the finalizer thread. */
TALVOVIO_API talvovio_returnCode_t SolcacheDestroySession(talvovio_cacheSession_pt *opaqueCacheSession);

/* Cache request for topic `topic` (the topic name, UTF-8): the cached messages of the topic
   (within MAX_MSGS / MAX_AGE) are delivered like received messages through the session's rx path
   (dispatch targets / rx callback), with cache status CACHED and cache request id cacheRequestId.
   Unless flags has NO_SUBSCRIBE the session is also subscribed to the topic. flags also carries
   the CacheLiveDataAction bits (how live messages arriving during the request are handled: live
   messages always come after the cached ones; with FULFILL one completes the request, OK with
   subcode CACHE_LIVE_DATA_FULFILL, see cache.c) and flags2 RETURN_TO_ALL_DELIVER_TO_ONE.
   callback NULL: blocks until done, then returns OK (messages delivered) or INCOMPLETE (subcode
   CACHE_NO_DATA: nothing cached); C# throws only on FAIL and NOT_READY. Called on the context
   thread, it returns OK at once and the messages are delivered right after the running callback.
   callback not NULL (flags has RETURN_EVERYTHING): returns IN_PROGRESS, delivers the messages, then
   calls callback(cacheSession, &info, user) exactly once on the context thread (info.rc OK or
   INCOMPLETE as above). C# drops the callback after that first call. */
TALVOVIO_API talvovio_returnCode_t SolcacheSendCacheRequest(talvovio_cacheSession_pt opaqueCacheSession, const char *topic,
                                                            uint64_t cacheRequestId, talvovio_cacheEventCallback_ft callback,
                                                            void *user, uint32_t flags, uint32_t flags2);

/* Same, limited to the cached messages whose topic sequence number is within
   [startSequenceNumber, endSequenceNumber]. */
TALVOVIO_API talvovio_returnCode_t SolcacheSendCacheRequestSequence(talvovio_cacheSession_pt opaqueCacheSession, const char *topic,
                                                                    uint64_t cacheRequestId, talvovio_cacheEventCallback_ft callback,
                                                                    void *user, uint32_t flags, uint32_t flags2,
                                                                    int64_t startSequenceNumber, int64_t endSequenceNumber);

/* Cancels the outstanding requests: each asynchronous one gets its callback with rc INCOMPLETE,
   subcode CACHE_REQUEST_CANCELLED; a blocked one returns INCOMPLETE with that subcode. OK. */
TALVOVIO_API talvovio_returnCode_t SolcacheCancelCacheRequests(talvovio_cacheSession_pt opaqueCacheSession);

/* ---------------------------------------------------------------------------------------------
 * Layout checks (C# Marshal.SizeOf / OffsetOf on 64-bit give the same numbers)
 * ------------------------------------------------------------------------------------------- */
#if !defined(__cplusplus) && defined(__STDC_VERSION__) && __STDC_VERSION__ >= 201112L
_Static_assert(sizeof(talvovio_returnCode_t) == 4, "enums must be 32-bit");
_Static_assert(sizeof(void *) == 8, "64-bit layouts");
_Static_assert(sizeof(talvovio_destination_t) == 16, "DestinationStruct");
_Static_assert(offsetof(talvovio_sdtField_t, length) == 4, "SDTField_Struct.length");
_Static_assert(offsetof(talvovio_sdtField_t, value) == 8, "SDTField_Struct union");
_Static_assert(sizeof(talvovio_sdtField_t) == 24, "SDTField_Struct");
_Static_assert(sizeof(talvovio_rmid_t) == 16, "ReplicationGroupMessageId_Struct");
_Static_assert(sizeof(talvovio_errorInfo_t) == 16, "SDKErrorInfoStruct");
_Static_assert(sizeof(talvovio_version_t) == 24, "VersionInfoStruct");
_Static_assert(sizeof(talvovio_logCallbackInfo_t) == 16, "LogCallbackInfo");
_Static_assert(offsetof(talvovio_cacheEventInfo_t, topic) == 8, "CacheEventCallbackInfo.topic");
_Static_assert(offsetof(talvovio_cacheEventInfo_t, rc) == 16, "CacheEventCallbackInfo.rc");
_Static_assert(offsetof(talvovio_cacheEventInfo_t, cacheRequestId) == 24, "CacheEventCallbackInfo.cacheRequestId");
_Static_assert(sizeof(talvovio_cacheEventInfo_t) == 32, "CacheEventCallbackInfo");
_Static_assert(sizeof(talvovio_session_eventCallbackInfo_t) == 24, "Session_EventCallbackInfo");
_Static_assert(sizeof(talvovio_flow_eventCallbackInfo_t) == 16, "Flow_EventCallbackInfo");
_Static_assert(sizeof(talvovio_context_createFuncInfo_t) == 24, "ContextCreateFuncInfo");
_Static_assert(sizeof(talvovio_session_createFuncInfo_t) == 32, "Session_CreateFuncInfoV2");
_Static_assert(sizeof(talvovio_flow_createFuncInfo_t) == 32, "Flow_CreateFuncInfoV2");
_Static_assert(offsetof(talvovio_session_rxMsgDispatchFuncInfo_t, callback_p) == 8, "Session_rxMsgDispatchFuncInfo");
_Static_assert(sizeof(talvovio_session_rxMsgDispatchFuncInfo_t) == 32, "Session_rxMsgDispatchFuncInfo");
_Static_assert(sizeof(talvovio_flow_rxMsgDispatchFuncInfo_t) == 32, "Flow_rxMsgDispatchFuncInfo");
#endif

#ifdef __cplusplus
}
#endif

#endif /* TALVOVIO_H */
