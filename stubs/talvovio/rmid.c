/* Stand-in for the native libtalvovio library: replication group message ids (the RMID functions
   of the header section "Message").

   Text form (RMIDToString, RMIDFromString, FLOW_REPLAY_START_LOCATION):
       rmid1:SSSSS-SSSSSSSSSSS-MMMMMMMM-MMMMMMMM
   41 characters: "rmid1:", then the 64-bit suid (the id of the router that spooled the message)
   as 16 hex digits split 5 + 11, then the 64-bit message id as 16 hex digits split 8 + 8; lower
   case when written, either case when read. An id is valid when it is not all zero. */
#include "msg.h"

#include <ctype.h>
#include <inttypes.h>
#include <stdio.h>
#include <string.h>

void tv_rmid_format(const talvovio_rmid_t *rmid, char *buf)
{
    snprintf(buf, 42, "rmid1:%05" PRIx64 "-%011" PRIx64 "-%08" PRIx64 "-%08" PRIx64, rmid->suid >> 44,
             rmid->suid & UINT64_C(0xfffffffffff), rmid->messageId >> 32, rmid->messageId & UINT64_C(0xffffffff));
}

static talvovio_returnCode_t bad_size(uint32_t size)
{
    return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0, "Replication group message id size %u, not %zu",
                   size, sizeof(talvovio_rmid_t));
}

talvovio_returnCode_t MessageGetReplicationGroupMessageId(talvovio_msg_pt h, talvovio_rmid_t *rmid, uint32_t rmidSize)
{
    if (rmid == NULL)
        return tv_null_arg("replication group message id pointer");
    if (rmidSize != sizeof *rmid)
        return bad_size(rmidSize);
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    if (!m->hasRmid)
        return tv_msg_unlock_rc(tv_not_found("replication group message id"));
    *rmid = m->rmid;
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t RMIDIsValid(const talvovio_rmid_t *rmid)
{
    if (rmid == NULL || (rmid->suid == 0 && rmid->messageId == 0))
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0, "Invalid replication group message id");
    return TALVOVIO_OK;
}

talvovio_returnCode_t RMIDToString(const talvovio_rmid_t *rmid, uint32_t rmidSize, char *buffer, uint32_t bufferSize)
{
    if (rmid == NULL)
        return tv_null_arg("replication group message id");
    if (rmidSize != sizeof *rmid)
        return bad_size(rmidSize);
    char text[42];
    tv_rmid_format(rmid, text);
    return tv_copy_out(text, buffer, bufferSize);
}

/* Parses `digits` hex digits at *p into *value (shifted in below what it holds). */
static int hex_part(const char **p, int digits, uint64_t *value)
{
    for (int i = 0; i < digits; i++, (*p)++) {
        int c = tolower((unsigned char)**p);
        if (!isxdigit(c))
            return 0;
        *value = *value << 4 | (uint64_t)(isdigit(c) ? c - '0' : c - 'a' + 10);
    }
    return 1;
}

talvovio_returnCode_t RMIDFromString(talvovio_rmid_t *rmid, uint32_t rmidSize, const char *rmidString)
{
    if (rmid == NULL || rmidString == NULL)
        return tv_null_arg("replication group message id or text");
    if (rmidSize != sizeof *rmid)
        return bad_size(rmidSize);
    static const int parts[] = { 5, 11, 8, 8 };
    uint64_t suid = 0, messageId = 0;
    const char *p = rmidString;
    int ok = strncmp(p, "rmid1:", 6) == 0;
    p += ok ? 6 : 0;
    for (int i = 0; ok && i < 4; i++) {
        ok = hex_part(&p, parts[i], i < 2 ? &suid : &messageId) && *p == (i < 3 ? '-' : '\0');
        p++;
    }
    if (!ok || (suid == 0 && messageId == 0))
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0,
                       "'%s' is not a replication group message id (rmid1:xxxxx-xxxxxxxxxxx-xxxxxxxx-xxxxxxxx)", rmidString);
    rmid->suid = suid;
    rmid->messageId = messageId;
    return TALVOVIO_OK;
}

talvovio_returnCode_t RMIDCompare(const talvovio_rmid_t *rmid, const talvovio_rmid_t *otherRmid, int32_t *compare)
{
    if (rmid == NULL || otherRmid == NULL || compare == NULL)
        return tv_null_arg("replication group message id or result pointer");
    if (rmid->suid != otherRmid->suid)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_MESSAGE_ID_NOT_COMPARABLE, 0,
                       "Replication group message ids of different routers are not comparable");
    *compare = rmid->messageId < otherRmid->messageId ? -1 : rmid->messageId > otherRmid->messageId;
    return TALVOVIO_OK;
}
