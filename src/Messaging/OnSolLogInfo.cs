/*
 * Callback signature that receives one SolLogInfo entry and returns nothing.
 */
namespace BrireRen.Talvovio.Messaging
{
    public delegate void OnSolLogInfo(SolLogInfo logInfo);
}
