/*
 * Thirty-one peer capabilities, valued 0 to 30 in declaration order, that ISession.GetCapability
 * and ISession.IsCapable take as their argument. No member has an explicit value, so inserting one
 * before the end renumbers every later member.
 */
namespace BrireRen.Talvovio.Messaging
{
    public enum CapabilityType
    {
        PEER_SOFTWARE_VERSION,
        PEER_SOFTWARE_DATE,
        PEER_PLATFORM,
        TEMP_ENDPOINT,
        SUB_FLOW_GUARANTEED,
        PUB_GUARANTEED,
        COMPRESSION,
        JNDI,
        PEER_PORT_SPEED,
        PEER_PORT_TYPE,
        MAX_GUARANTEED_MSG_SIZE,
        MAX_DIRECT_MSG_SIZE,
        SUPPORTS_XPE_SUBSCRIPTIONS,
        BROWSER,
        SELECTOR,
        ENDPOINT_MANAGEMENT,
        PEER_ROUTER_NAME,
        QUEUE_SUBSCRIPTIONS,
        ENDPOINT_MESSAGE_TTL,
        SUBSCRIPTION_MANAGER,
        MESSAGE_ELIDING,
        NO_LOCAL,
        PER_TOPIC_SEQUENCE_NUMBERING,
        ENDPOINT_DISCARD_BEHAVIOR,
        ACTIVE_FLOW_INDICATION,
        TRANSACTED_SESSION,
        MESSAGE_REPLAY,
        COMPRESSED_SSL,
        LONG_SELECTORS,
        SHARED_SUBSCRIPTIONS,
        AD_APP_ACK_FAILED
    }
}
