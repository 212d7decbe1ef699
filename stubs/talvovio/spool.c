/* Stand-in for the native libtalvovio library: the router's hand-over to endpoints (see router.h).
   This is what a router does while no endpoint exists; the endpoint code replaces this file. */
#include "router.h"

#include <stdio.h>

/* A guaranteed message for a topic that no endpoint subscribes to is discarded and acknowledged;
   one for a queue is rejected, as the queue does not exist. A direct message for a queue is
   dropped. */
talvovio_returnCode_t tv_router_spool(tv_session_t *s, tv_msg_t *m)
{
    talvovio_destinationType_t type;
    const char *dest = tv_msg_destination(m, &type);
    int guaranteed = m->deliveryMode != TALVOVIO_DELIVERY_MODE_DIRECT;
    if (guaranteed && (type == TALVOVIO_QUEUE_DESTINATION || type == TALVOVIO_QUEUE_TEMP_DESTINATION)) {
        char info[300];
        snprintf(info, sizeof info, "Unknown queue '%s'", dest);
        tv_session_ack(s, m, 0, 503, info);
    } else if (guaranteed) {
        tv_session_ack(s, m, 1, 0, NULL);
    }
    tv_msg_free(m);
    return TALVOVIO_OK;
}

talvovio_returnCode_t tv_router_endpoint_subscription(tv_session_t *s, talvovio_propertyArray_pt endpointProps,
                                                      uint32_t flags, const char *topic, void *correlation, int add)
{
    (void)s;
    (void)flags;
    (void)topic;
    (void)correlation;
    (void)add;
    return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_UNKNOWN_QUEUE_NAME, 503, "Unknown endpoint '%s'",
                   tv_prop_str(endpointProps, "ENDPOINT_NAME", ""));
}
