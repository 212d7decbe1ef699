/* Stand-in for the native libtalvovio library: the internal API between the router's cache store
   (cachestore.c, standing in for the cache server) and the cache sessions (cache.c). */
#ifndef TV_CACHE_H
#define TV_CACHE_H

#include "router.h"

/* What one cache request asks of the store. */
typedef struct tv_cache_query {
    const char *topic;           /* wildcards as in subscriptions */
    long long maxMsgs;           /* the most recent ones per topic; <= 0: all kept */
    int64_t maxAgeMs;            /* <= 0: any age */
    int ranged;                  /* a sequence request: topic sequence numbers first..last only */
    int64_t first, last;
} tv_cache_query_t;

/* The store's own copies of the messages of partition vpn that answer q, oldest first (*count of
   them, in a malloc'ed array; copy what is delivered before releasing the router lock). Router
   lock held. */
tv_msg_t **tv_cachestore_get(tv_vpn_t *vpn, const tv_cache_query_t *q, size_t *count);

/* cache.c: live message m of sender (a cached topic, already stamped) is about to be delivered;
   the outstanding Fulfill requests of the sessions it reaches are complete. Router lock held. */
void tv_cache_live(tv_session_t *sender, const tv_msg_t *m);

#endif
