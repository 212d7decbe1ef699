/* Stand-in for the native libtalvovio library: the router's cache store, standing in for the cache
   server (see router.h and cache.h; the cache sessions that ask it are in cache.c).

   What is kept. For each VPN partition and topic, copies of the last TV_CACHE_KEEP direct messages
   sent to the topic, for the life of the process, with no age limit: a cache instance configured
   with TV_CACHE_KEEP messages per topic and no maximum age. Topics starting with "#P2P/" (P2P
   inboxes, temporary topics) are not cached. The bounds of each cache session are applied when
   answering: a request gets, per topic, the most recent CACHESESSION_MAX_MSGS (0: every one kept)
   of the kept messages no older than CACHESESSION_MAX_AGE seconds (0: any age) and, for a
   sequence request, with a topic sequence number in its range. So MaxMessages is honoured up to
   TV_CACHE_KEEP and MaxAge fully, whatever the other cache sessions ask.

   Topic sequence numbers. Each cached topic of a partition numbers its messages from 1; the
   number is set on the message before it is delivered, so live receivers see it too.

   Lookup: a hash table on (partition, topic); a request with a wildcard walks every topic of the
   partition. Everything here runs with the router lock held. */
#include "cache.h"

#include <stdlib.h>
#include <string.h>

#define TV_CACHE_KEEP 1000
#define TV_CACHE_BUCKETS 1024

typedef struct entry {
    struct entry *next;
    tv_msg_t *msg;               /* the store's copy */
    int64_t at;                  /* tv_now_ms() when stored */
    uint64_t order;              /* arrival order across topics */
} entry_t;

typedef struct cached_topic {
    struct cached_topic *next;   /* bucket chain */
    tv_vpn_t *vpn;
    char *name;
    uint64_t lastSeq;
    entry_t *head, *tail;        /* oldest first */
    size_t count;
} cached_topic_t;

static cached_topic_t *g_buckets[TV_CACHE_BUCKETS];
static uint64_t g_order;

static cached_topic_t **bucket(const tv_vpn_t *vpn, const char *name)
{
    uint64_t h = 1469598103934665603ull ^ (uintptr_t)vpn;
    for (const unsigned char *p = (const unsigned char *)name; *p != '\0'; p++)
        h = (h ^ *p) * 1099511628211ull;
    return &g_buckets[h % TV_CACHE_BUCKETS];
}

static cached_topic_t *find(tv_vpn_t *vpn, const char *name, int create)
{
    cached_topic_t **b = bucket(vpn, name);
    for (cached_topic_t *t = *b; t != NULL; t = t->next)
        if (t->vpn == vpn && strcmp(t->name, name) == 0)
            return t;
    if (!create)
        return NULL;
    cached_topic_t *t = tv_calloc(1, sizeof *t);
    t->vpn = vpn;
    t->name = tv_strdup(name);
    t->next = *b;
    *b = t;
    return t;
}

void tv_cachestore_put(tv_session_t *s, tv_msg_t *m)
{
    if (strncmp(m->dest, "#P2P/", 5) == 0)
        return;
    cached_topic_t *t = find(s->vpn, m->dest, 1);
    m->hasTopicSeq = 1;
    m->topicSeq = ++t->lastSeq;
    entry_t *e = tv_calloc(1, sizeof *e);
    e->msg = tv_msg_dup(m);
    e->at = tv_now_ms();
    e->order = ++g_order;
    if (t->tail != NULL)
        t->tail->next = e;
    else
        t->head = e;
    t->tail = e;
    if (++t->count > TV_CACHE_KEEP) {
        entry_t *old = t->head;
        t->head = old->next;
        t->count--;
        tv_msg_free(old->msg);
        free(old);
    }
    tv_cache_live(s, m);
}

static int fits(const entry_t *e, const tv_cache_query_t *q, int64_t now)
{
    int64_t seq = (int64_t)e->msg->topicSeq;
    return (q->maxAgeMs <= 0 || now - e->at <= q->maxAgeMs) && (!q->ranged || (seq >= q->first && seq <= q->last));
}

typedef struct found {
    entry_t **list;
    size_t n, cap;
} found_t;

/* Adds the most recent q->maxMsgs entries of t that fit q. */
static void select_from(const cached_topic_t *t, const tv_cache_query_t *q, int64_t now, found_t *f)
{
    size_t fit = 0;
    for (entry_t *e = t->head; e != NULL; e = e->next)
        fit += fits(e, q, now);
    size_t skip = q->maxMsgs > 0 && fit > (size_t)q->maxMsgs ? fit - (size_t)q->maxMsgs : 0;
    for (entry_t *e = t->head; e != NULL; e = e->next) {
        if (!fits(e, q, now) || (skip > 0 && skip--))
            continue;
        if (f->n == f->cap) {
            f->cap = f->cap ? f->cap * 2 : 16;
            f->list = realloc(f->list, f->cap * sizeof *f->list);
            if (f->list == NULL)
                abort();
        }
        f->list[f->n++] = e;
    }
}

static int by_order(const void *a, const void *b)
{
    uint64_t x = (*(entry_t *const *)a)->order, y = (*(entry_t *const *)b)->order;
    return x < y ? -1 : x > y;
}

tv_msg_t **tv_cachestore_get(tv_vpn_t *vpn, const tv_cache_query_t *q, size_t *count)
{
    found_t f = { NULL, 0, 0 };
    int64_t now = tv_now_ms();
    if (strpbrk(q->topic, "*>") == NULL) {
        cached_topic_t *t = find(vpn, q->topic, 0);
        if (t != NULL)
            select_from(t, q, now, &f);
    } else {
        for (size_t i = 0; i < TV_CACHE_BUCKETS; i++)
            for (cached_topic_t *t = g_buckets[i]; t != NULL; t = t->next)
                if (t->vpn == vpn && tv_topic_match(q->topic, t->name))
                    select_from(t, q, now, &f);
        if (f.n > 1)
            qsort(f.list, f.n, sizeof *f.list, by_order);
    }
    tv_msg_t **msgs = tv_calloc(f.n + 1, sizeof *msgs);
    for (size_t i = 0; i < f.n; i++)
        msgs[i] = f.list[i]->msg;
    free(f.list);
    *count = f.n;
    return msgs;
}
