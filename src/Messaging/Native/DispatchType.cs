/*
 * Holds the dispatch type code that DispatchTargetImpl writes into both of its callback records.
 */
namespace BrireRen.Talvovio.Messaging.Native
{
    internal class DispatchType
    {
        public const int TALVOVIO_DISPATCH_TYPE_CALLBACK = 1;
    }
}
