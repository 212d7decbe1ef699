/* Stand-in for the native libtalvovio library: XML (XPE) subscriptions, XPath expressions evaluated
   with libxml2 on the XML content of the messages (see router.h). */
#include "router.h"

#include <libxml/parser.h>
#include <libxml/xpath.h>
#include <libxml/xpathInternals.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>

static pthread_once_t g_xmlOnce = PTHREAD_ONCE_INIT;

static void xml_init(void)
{
    xmlInitParser();
}

static void xml_quiet_generic(void *ctx, const char *msg, ...)
{
    (void)ctx;
    (void)msg;
}

static void xml_quiet_structured(void *ctx, xmlErrorPtr error)
{
    (void)ctx;
    (void)error;
}

/* libxml2 reports errors on stderr unless told otherwise, per thread. */
static void xml_quiet(void)
{
    pthread_once(&g_xmlOnce, xml_init);
    xmlSetGenericErrorFunc(NULL, xml_quiet_generic);
    xmlSetStructuredErrorFunc(NULL, xml_quiet_structured);
}

static size_t ns_len(const char *const *ns)
{
    size_t n = 0;
    while (ns != NULL && ns[n] != NULL && ns[n + 1] != NULL)
        n += 2;
    return n;
}

tv_xpe_t *tv_xpe_new(const char *expr, const char *const *ns, int isFilter, uint32_t consumerId)
{
    xml_quiet();
    xmlXPathCompExprPtr compiled = expr != NULL ? xmlXPathCompile((const xmlChar *)expr) : NULL;
    if (compiled == NULL) {
        tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_XML_PARSE_ERROR, 0, "Invalid XPath expression '%s'",
                expr != NULL ? expr : "(null)");
        return NULL;
    }
    tv_xpe_t *x = tv_calloc(1, sizeof *x);
    x->expr = tv_strdup(expr);
    size_t n = ns_len(ns);
    x->ns = tv_calloc(n + 1, sizeof *x->ns);
    for (size_t i = 0; i < n; i++)
        x->ns[i] = tv_strdup(ns[i]);
    x->isFilter = isFilter != 0;
    x->consumerId = consumerId;
    x->compiled = compiled;
    return x;
}

int tv_xpe_same(const tv_xpe_t *x, const char *expr, const char *const *ns, int isFilter, uint32_t consumerId)
{
    size_t n = ns_len(ns);
    if (expr == NULL || strcmp(x->expr, expr) != 0 || x->isFilter != (isFilter != 0) || x->consumerId != consumerId
        || ns_len((const char *const *)x->ns) != n)
        return 0;
    for (size_t i = 0; i < n; i++)
        if (strcmp(x->ns[i], ns[i]) != 0)
            return 0;
    return 1;
}

void tv_xpe_free(tv_xpe_t *x)
{
    if (x == NULL)
        return;
    xmlXPathFreeCompExpr(x->compiled);
    for (size_t i = 0; x->ns[i] != NULL; i++)
        free(x->ns[i]);
    free(x->ns);
    free(x->expr);
    free(x);
}

/* A document that does not parse matches nothing: *doc then holds this marker. */
static char g_unparsable;

static int eval(const tv_xpe_t *x, xmlDocPtr doc)
{
    xmlXPathContextPtr ctx = xmlXPathNewContext(doc);
    if (ctx == NULL)
        return 0;
    for (size_t i = 0; x->ns[i] != NULL; i += 2)
        xmlXPathRegisterNs(ctx, (const xmlChar *)x->ns[i], (const xmlChar *)x->ns[i + 1]);
    xmlXPathObjectPtr result = xmlXPathCompiledEval(x->compiled, ctx);
    int hit = result != NULL && xmlXPathCastToBoolean(result);
    xmlXPathFreeObject(result);
    xmlXPathFreeContext(ctx);
    return hit;
}

int tv_xpe_deliver(const tv_xpe_t *xpes, const tv_msg_t *m, void **doc, uint32_t **ids, uint32_t *count)
{
    *ids = NULL;
    *count = 0;
    xml_quiet();
    if (*doc == NULL) {
        xmlDocPtr d = xmlReadMemory((const char *)m->xml.data, (int)m->xml.len, NULL, NULL,
                                    XML_PARSE_NONET | XML_PARSE_NOERROR | XML_PARSE_NOWARNING);
        *doc = d != NULL ? (void *)d : (void *)&g_unparsable;
    }
    if (*doc == &g_unparsable)
        return 0;
    int matched = 0;
    uint32_t n = 0;
    for (const tv_xpe_t *x = xpes; x != NULL; x = x->next) {
        int hit = eval(x, *doc);
        if (x->isFilter && !hit) {
            free(*ids);
            *ids = NULL;
            return 0;
        }
        if (x->isFilter || !hit)
            continue;
        matched = 1;
        if (x->consumerId != TV_XPE_NO_CONSUMER_ID) {
            *ids = realloc(*ids, (n + 1) * sizeof **ids);
            if (*ids == NULL)
                abort();
            (*ids)[n++] = x->consumerId;
        }
    }
    *count = n;
    return matched;
}

void tv_xpe_doc_free(void *doc)
{
    if (doc != NULL && doc != &g_unparsable)
        xmlFreeDoc(doc);
}
