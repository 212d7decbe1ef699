/* Stand-in for the native libtalvovio library: the router's hand-over to the cache (see
   router.h). Nothing is kept yet; the cache code replaces this file. */
#include "router.h"

void tv_cachestore_put(tv_session_t *s, tv_msg_t *m)
{
    (void)s;
    (void)m;
}
