/* Stand-in for the native libtalvovio library: the helpers of core.h (last error, logging, the
   registry of live handles, global statistics, properties) and the exported functions of the
   header section "Library, log, errors, version, statistics". */
#define _GNU_SOURCE
#include "core.h"
#include "ctx.h"

#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

/* ---- last error (per thread) ---- */

static __thread talvovio_errorInfo_t tl_error;
static __thread char tl_errorText[512];

talvovio_returnCode_t tv_fail(talvovio_returnCode_t rc, talvovio_subCode_t subCode,
                              int32_t responseCode, const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(tl_errorText, sizeof tl_errorText, fmt, ap);
    va_end(ap);
    tl_error.subCode = subCode;
    tl_error.responseCode = responseCode;
    tl_error.errorStr = tl_errorText;
    return rc;
}

talvovio_errorInfo_t *GetLastError(void)
{
    tl_error.errorStr = tl_errorText;
    return &tl_error;
}

void ResetLastError(void)
{
    tl_error.subCode = TALVOVIO_SUBCODE_OK;
    tl_error.responseCode = 0;
    tl_errorText[0] = '\0';
    tl_error.errorStr = tl_errorText;
}

/* ---- logging ---- */

/* The callback is called with no lock held. g_logMutex guards the callback, its user pointer and
   the number of calls in progress, so that LogSetCallback can wait until no other thread is still
   inside the callback it replaces (C# lets the old delegate be collected right after). */
static pthread_mutex_t g_logMutex = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t g_logIdle = PTHREAD_COND_INITIALIZER;
static talvovio_logCallback_ft g_logCallback;
static void *g_logUser;
static int g_logCalls;                   /* callbacks in progress, all threads */
static __thread int tl_logCalls;         /* callbacks in progress on this thread */
static int g_logFilter[3] = { TALVOVIO_LOG_NOTICE, TALVOVIO_LOG_NOTICE, TALVOVIO_LOG_NOTICE };

static void tv_log_emit(talvovio_logCategory_t category, talvovio_logLevel_t level, const char *text)
{
    pthread_mutex_lock(&g_logMutex);
    talvovio_logCallback_ft cb = g_logCallback;
    void *user = g_logUser;
    if (cb == NULL || (int)level > g_logFilter[category]) {
        pthread_mutex_unlock(&g_logMutex);
        return;
    }
    g_logCalls++;
    pthread_mutex_unlock(&g_logMutex);

    talvovio_logCallbackInfo_t info = { text, level, category };
    tl_logCalls++;
    cb(&info, user);
    tl_logCalls--;

    pthread_mutex_lock(&g_logMutex);
    if (--g_logCalls == 0)
        pthread_cond_broadcast(&g_logIdle);
    pthread_mutex_unlock(&g_logMutex);
}

static int tv_valid_level(int level)
{
    return level >= TALVOVIO_LOG_EMERGENCY && level <= TALVOVIO_LOG_DEBUG;
}

void tv_log(talvovio_logLevel_t level, const char *fmt, ...)
{
    if (!tv_valid_level(level))
        return;
    pthread_mutex_lock(&g_logMutex);
    int wanted = g_logCallback != NULL && (int)level <= g_logFilter[TALVOVIO_LOG_CATEGORY_SDK];
    pthread_mutex_unlock(&g_logMutex);
    if (!wanted)
        return;

    char buf[1024];
    va_list ap;
    va_start(ap, fmt);
    int n = vsnprintf(buf, sizeof buf, fmt, ap);
    va_end(ap);
    if (n >= (int)sizeof buf) {
        char *big = tv_malloc((size_t)n + 1);
        va_start(ap, fmt);
        vsnprintf(big, (size_t)n + 1, fmt, ap);
        va_end(ap);
        tv_log_emit(TALVOVIO_LOG_CATEGORY_SDK, level, big);
        free(big);
    } else if (n >= 0) {
        tv_log_emit(TALVOVIO_LOG_CATEGORY_SDK, level, buf);
    }
}

talvovio_returnCode_t LogSetCallback(talvovio_logCallback_ft callback, void *user)
{
    pthread_mutex_lock(&g_logMutex);
    g_logCallback = callback;
    g_logUser = user;
    /* Wait for the other threads' calls of the previous callback (not for our own, when the
       callback itself changes the callback). */
    while (g_logCalls > tl_logCalls)
        pthread_cond_wait(&g_logIdle, &g_logMutex);
    pthread_mutex_unlock(&g_logMutex);
    return TALVOVIO_OK;
}

talvovio_returnCode_t LogSetFilterLevel(talvovio_logCategory_t category, talvovio_logLevel_t level)
{
    if (!tv_valid_level(level))
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0,
                       "LogSetFilterLevel: invalid log level %d", (int)level);
    if (category < TALVOVIO_LOG_CATEGORY_ALL || category > TALVOVIO_LOG_CATEGORY_APP)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0,
                       "LogSetFilterLevel: invalid log category %d", (int)category);
    pthread_mutex_lock(&g_logMutex);
    if (category == TALVOVIO_LOG_CATEGORY_ALL) {
        for (int i = 0; i < 3; i++)
            g_logFilter[i] = level;
    } else {
        g_logFilter[category] = level;
    }
    pthread_mutex_unlock(&g_logMutex);
    return TALVOVIO_OK;
}

/* ---- registry of live handles: open addressing, linear probing, backward-shift delete ---- */

typedef struct tv_slot {
    const void *p;
    tv_kind_t kind;
} tv_slot_t;

static pthread_mutex_t g_handleMutex = PTHREAD_MUTEX_INITIALIZER;
static tv_slot_t *g_slots;
static size_t g_slotCount;   /* power of two */
static size_t g_slotUsed;

static size_t tv_slot_hash(const void *p, size_t mask)
{
    uint64_t h = (uint64_t)(uintptr_t)p;
    h ^= h >> 33;
    h *= 0xff51afd7ed558ccdULL;
    h ^= h >> 33;
    return (size_t)h & mask;
}

static tv_slot_t *tv_slot_find(const void *p)
{
    if (g_slotCount == 0)
        return NULL;
    size_t mask = g_slotCount - 1;
    for (size_t i = tv_slot_hash(p, mask);; i = (i + 1) & mask) {
        if (g_slots[i].p == NULL)
            return NULL;
        if (g_slots[i].p == p)
            return &g_slots[i];
    }
}

static void tv_slot_insert(tv_slot_t *slots, size_t count, const void *p, tv_kind_t kind)
{
    size_t mask = count - 1;
    size_t i = tv_slot_hash(p, mask);
    while (slots[i].p != NULL && slots[i].p != p)
        i = (i + 1) & mask;
    slots[i].p = p;
    slots[i].kind = kind;
}

void tv_handle_add(const void *p, tv_kind_t kind)
{
    if (p == NULL)
        return;
    pthread_mutex_lock(&g_handleMutex);
    if ((g_slotUsed + 1) * 2 > g_slotCount) {
        size_t count = g_slotCount ? g_slotCount * 2 : 256;
        tv_slot_t *slots = tv_calloc(count, sizeof *slots);
        for (size_t i = 0; i < g_slotCount; i++)
            if (g_slots[i].p != NULL)
                tv_slot_insert(slots, count, g_slots[i].p, g_slots[i].kind);
        free(g_slots);
        g_slots = slots;
        g_slotCount = count;
    }
    if (tv_slot_find(p) == NULL)
        g_slotUsed++;
    tv_slot_insert(g_slots, g_slotCount, p, kind);
    pthread_mutex_unlock(&g_handleMutex);
}

int tv_handle_is(const void *p, tv_kind_t kind)
{
    if (p == NULL)
        return 0;
    pthread_mutex_lock(&g_handleMutex);
    tv_slot_t *s = tv_slot_find(p);
    int is = s != NULL && s->kind == kind;
    pthread_mutex_unlock(&g_handleMutex);
    return is;
}

int tv_handle_remove(const void *p, tv_kind_t kind)
{
    if (p == NULL)
        return 0;
    pthread_mutex_lock(&g_handleMutex);
    tv_slot_t *s = tv_slot_find(p);
    if (s == NULL || s->kind != kind) {
        pthread_mutex_unlock(&g_handleMutex);
        return 0;
    }
    /* backward-shift deletion keeps every probe chain unbroken */
    size_t mask = g_slotCount - 1;
    size_t hole = (size_t)(s - g_slots);
    for (size_t i = (hole + 1) & mask; g_slots[i].p != NULL; i = (i + 1) & mask) {
        size_t home = tv_slot_hash(g_slots[i].p, mask);
        /* the entry at i may move into the hole when its home is not in (hole, i] */
        if (((i - home) & mask) >= ((i - hole) & mask)) {
            g_slots[hole] = g_slots[i];
            hole = i;
        }
    }
    g_slots[hole].p = NULL;
    g_slotUsed--;
    pthread_mutex_unlock(&g_handleMutex);
    return 1;
}

talvovio_returnCode_t tv_bad_handle(const char *what)
{
    return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0,
                   "Bad %s pointer (NULL, unknown or already destroyed)", what);
}

/* ---- global statistics ---- */

#define TV_QUANTA 5
static int64_t g_stats[TALVOVIO_STAT_CURRENT_NUM_OF_CONTAINERS_ALLOCATED + 1];
static int64_t g_blocksAllocated[TV_QUANTA];
/* Upper size of the data blocks of quanta classes 0..3 (GLOBAL_DBQUANTA_SIZE_0..3, read at the
   first ClientInitialize; the C# defaults). Larger blocks are class 4. */
static int64_t g_quantaSize[TV_QUANTA] = { 10240, 32768, 65536, 262144, 1048576 };
static int g_quantaSet;

void tv_stat_add(talvovio_msgStat_t stat, int64_t delta)
{
    if (stat >= TALVOVIO_STAT_CURRENT_TOTAL_MEMORY_IN_BYTES && stat <= TALVOVIO_STAT_CURRENT_NUM_OF_CONTAINERS_ALLOCATED)
        __atomic_add_fetch(&g_stats[stat], delta, __ATOMIC_RELAXED);
}

static int tv_quanta_class(size_t bytes)
{
    for (int i = 0; i < TV_QUANTA - 1; i++)
        if ((int64_t)bytes <= __atomic_load_n(&g_quantaSize[i], __ATOMIC_RELAXED))
            return i;
    return TV_QUANTA - 1;
}

/* A data block also counts its bytes as memory allocated and in use (no free lists here). */
void tv_block_alloc(size_t bytes)
{
    __atomic_add_fetch(&g_blocksAllocated[tv_quanta_class(bytes)], 1, __ATOMIC_RELAXED);
    tv_stat_add(TALVOVIO_STAT_CURRENT_TOTAL_MEMORY_IN_BYTES, (int64_t)bytes);
    tv_stat_add(TALVOVIO_STAT_CURRENT_TOTAL_MEMORY_IN_USE, (int64_t)bytes);
}

void tv_block_free(size_t bytes)
{
    __atomic_sub_fetch(&g_blocksAllocated[tv_quanta_class(bytes)], 1, __ATOMIC_RELAXED);
    tv_stat_add(TALVOVIO_STAT_CURRENT_TOTAL_MEMORY_IN_BYTES, -(int64_t)bytes);
    tv_stat_add(TALVOVIO_STAT_CURRENT_TOTAL_MEMORY_IN_USE, -(int64_t)bytes);
}

talvovio_returnCode_t GetMessgeLevelStat(int32_t statistic, uint32_t index, uint64_t *value)
{
    int64_t v;
    if (value == NULL)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0, "GetMessgeLevelStat: NULL value pointer");
    if (statistic >= TALVOVIO_STAT_CURRENT_TOTAL_MEMORY_IN_BYTES && statistic <= TALVOVIO_STAT_CURRENT_NUM_OF_CONTAINERS_ALLOCATED) {
        if (index != 0)
            return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0,
                           "GetMessgeLevelStat: index %u given for message-level statistic %d", index, statistic);
        v = __atomic_load_n(&g_stats[statistic], __ATOMIC_RELAXED);
    } else if (statistic == TALVOVIO_STAT_CURRENT_NUM_OF_FREE_DATA_BLOCKS
               || statistic == TALVOVIO_STAT_CURENT_NUM_OF_ALLOCATED_DATA_BLOCKS) {
        if (index >= TV_QUANTA)
            return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0,
                           "GetMessgeLevelStat: quanta index %u out of range 0..%d", index, TV_QUANTA - 1);
        /* freed blocks go back to the heap, never to a free list */
        v = statistic == TALVOVIO_STAT_CURRENT_NUM_OF_FREE_DATA_BLOCKS
                ? 0 : __atomic_load_n(&g_blocksAllocated[index], __ATOMIC_RELAXED);
    } else {
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0,
                       "GetMessgeLevelStat: unknown statistic %d", statistic);
    }
    *value = v < 0 ? 0 : (uint64_t)v;
    return TALVOVIO_OK;
}

/* ---- properties ---- */

const char *tv_prop(talvovio_propertyArray_pt props, const char *name)
{
    const char *found = NULL;
    if (props == NULL || name == NULL)
        return NULL;
    for (size_t i = 0; props[i] != NULL && props[i + 1] != NULL; i += 2)
        if (strcmp(props[i], name) == 0)
            found = props[i + 1];   /* the last one wins */
    return found;
}

const char *tv_prop_str(talvovio_propertyArray_pt props, const char *name, const char *dflt)
{
    const char *v = tv_prop(props, name);
    return v != NULL ? v : dflt;
}

long long tv_prop_int(talvovio_propertyArray_pt props, const char *name, long long dflt)
{
    const char *v = tv_prop(props, name);
    if (v == NULL || *v == '\0')
        return dflt;
    char *end;
    long long n = strtoll(v, &end, 10);
    return *end == '\0' ? n : dflt;
}

int tv_prop_bool(talvovio_propertyArray_pt props, const char *name, int dflt)
{
    const char *v = tv_prop(props, name);
    if (v == NULL)
        return dflt;
    return strcmp(v, "1") == 0;
}

talvovio_returnCode_t tv_copy_out(const char *value, char *buffer, uint32_t bufferSize)
{
    if (value == NULL)
        value = "";
    size_t n = strlen(value);
    if (buffer == NULL || n + 1 > bufferSize)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_INSUFFICIENT_SPACE, 0,
                       "Buffer of %u bytes too small for a value of %zu bytes", bufferSize, n + 1);
    memcpy(buffer, value, n + 1);
    return TALVOVIO_OK;
}

/* ---- memory and time ---- */

void *tv_malloc(size_t n)
{
    void *p = malloc(n ? n : 1);
    if (p == NULL)
        abort();
    return p;
}

void *tv_calloc(size_t count, size_t n)
{
    void *p = calloc(count ? count : 1, n ? n : 1);
    if (p == NULL)
        abort();
    return p;
}

char *tv_strdup(const char *s)
{
    if (s == NULL)
        return NULL;
    char *d = strdup(s);
    if (d == NULL)
        abort();
    return d;
}

int64_t tv_now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (int64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

int64_t tv_wallclock_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    return (int64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

void tv_cond_init(pthread_cond_t *cond)
{
    pthread_condattr_t ca;
    pthread_condattr_init(&ca);
    pthread_condattr_setclock(&ca, CLOCK_MONOTONIC);
    pthread_cond_init(cond, &ca);
    pthread_condattr_destroy(&ca);
}

int tv_cond_wait_until(pthread_cond_t *cond, pthread_mutex_t *mutex, int64_t deadlineMs)
{
    if (tv_now_ms() >= deadlineMs)
        return 0;
    struct timespec ts = { deadlineMs / 1000, (deadlineMs % 1000) * 1000000 };
    pthread_cond_timedwait(cond, mutex, &ts);
    return 1;
}

/* ---- version ---- */

static pthread_mutex_t g_versionMutex = PTHREAD_MUTEX_INITIALIZER;
#define TV_VERSION_RECORD { "1.0.0", __DATE__ " " __TIME__, "talvovio C stand-in, in-process router" }
static const talvovio_version_t k_builtinVersion = TV_VERSION_RECORD;
static talvovio_version_t g_version = TV_VERSION_RECORD;

const talvovio_version_t *tv_version_builtin(void)
{
    return &k_builtinVersion;
}

talvovio_returnCode_t GetVersion(talvovio_version_t **versionInfo)
{
    if (versionInfo == NULL)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0, "GetVersion: NULL versionInfo");
    *versionInfo = &g_version;
    return TALVOVIO_OK;
}

talvovio_returnCode_t SetVersion(const talvovio_version_t *versionInfo)
{
    if (versionInfo == NULL || versionInfo->version == NULL || versionInfo->dateTime == NULL
        || versionInfo->variant == NULL)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0, "SetVersion: NULL version text");
    /* the strings are C#'s and never freed: keep the pointers */
    pthread_mutex_lock(&g_versionMutex);
    g_version = *versionInfo;
    pthread_mutex_unlock(&g_versionMutex);
    tv_log(TALVOVIO_LOG_INFO, "Version: %s, built %s, variant %s", versionInfo->version,
           versionInfo->dateTime, versionInfo->variant);
    return TALVOVIO_OK;
}

/* ---- library init / cleanup ---- */

static pthread_mutex_t g_initMutex = PTHREAD_MUTEX_INITIALIZER;
static int g_initCount;

int tv_initialized(void)
{
    return __atomic_load_n(&g_initCount, __ATOMIC_ACQUIRE) > 0;
}

talvovio_returnCode_t ClientInitialize(talvovio_logLevel_t initialLogLevel, talvovio_propertyArray_pt props)
{
    if (!tv_valid_level(initialLogLevel))
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0,
                       "ClientInitialize: invalid log level %d", (int)initialLogLevel);
    long long sizes[TV_QUANTA];
    for (int i = 0; i < TV_QUANTA; i++) {
        char name[32];
        snprintf(name, sizeof name, "GLOBAL_DBQUANTA_SIZE_%d", i);
        sizes[i] = tv_prop_int(props, name, g_quantaSize[i]);
        if (sizes[i] <= 0 || (i > 0 && sizes[i] <= sizes[i - 1]))
            return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0,
                           "ClientInitialize: %s must be > 0 and above the previous quanta size", name);
    }
    LogSetFilterLevel(TALVOVIO_LOG_CATEGORY_ALL, initialLogLevel);

    pthread_mutex_lock(&g_initMutex);
    int count = ++g_initCount;
    /* blocks already counted keep their class: the quanta sizes are taken once per process */
    if (!g_quantaSet) {
        for (int i = 0; i < TV_QUANTA; i++)
            __atomic_store_n(&g_quantaSize[i], sizes[i], __ATOMIC_RELAXED);
        g_quantaSet = 1;
    }
    pthread_mutex_unlock(&g_initMutex);

    pthread_mutex_lock(&g_versionMutex);
    talvovio_version_t v = g_version;
    pthread_mutex_unlock(&g_versionMutex);
    if (count == 1)
        tv_log(TALVOVIO_LOG_NOTICE, "Library initialized: version %s, built %s, variant %s",
               v.version, v.dateTime, v.variant);
    else
        tv_log(TALVOVIO_LOG_DEBUG, "ClientInitialize: %d initializations outstanding", count);
    return TALVOVIO_OK;
}

talvovio_returnCode_t ClientCleanup(void)
{
    pthread_mutex_lock(&g_initMutex);
    if (g_initCount == 0) {
        pthread_mutex_unlock(&g_initMutex);
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_FACTORY_INIT_NOT_CALLED, 0,
                       "ClientCleanup without a ClientInitialize");
    }
    int count = --g_initCount;
    pthread_mutex_unlock(&g_initMutex);
    /* Objects still alive are left as they are: contexts keep running until destroyed, and every
       handle stays in the registry until it is freed (finalizers may do so later). Only new
       contexts are refused until the next ClientInitialize. */
    if (count == 0)
        tv_log(TALVOVIO_LOG_NOTICE, "Library cleaned up");
    else
        tv_log(TALVOVIO_LOG_DEBUG, "ClientCleanup: %d initializations outstanding", count);
    return TALVOVIO_OK;
}
