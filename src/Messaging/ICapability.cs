/*
 * Pairs a CapabilityType with its value, which is held as an ISDTField.
 */
using BrireRen.Talvovio.Messaging.SDT;

namespace BrireRen.Talvovio.Messaging
{
    public interface ICapability
    {
        ISDTField Value { get; }
        CapabilityType Type { get; }
    }
}
