/*
 * Four authentication schemes, valued 0 to 3 in declaration order.
 */
namespace BrireRen.Talvovio.Messaging
{
    public enum AuthenticationSchemes
    {
        BASIC,
        CLIENT_CERTIFICATE,
        GSS_KRB,
        OAUTH2
    }
}
