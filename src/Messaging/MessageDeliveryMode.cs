/*
 * The values are 0, 16 and 32, which are not consecutive.
 */
namespace BrireRen.Talvovio.Messaging
{
    public enum MessageDeliveryMode
    {
        Direct = 0,
        Persistent = 0x10,
        NonPersistent = 0x20
    }
}
