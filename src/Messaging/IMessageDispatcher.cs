/*
 * Registers and removes IDispatchTarget objects, with integer flags and a correlation key;
 * CreateDispatchTarget builds each target from a subscription and a callback.
 */
using System;

namespace BrireRen.Talvovio.Messaging
{
    public interface IMessageDispatcher
    {
        ReturnCode Subscribe(IDispatchTarget dispatchTarget, int flags, object correlationKey);
        ReturnCode Unsubscribe(IDispatchTarget dispatchTarget, int flags, object correlationKey);
        IDispatchTarget CreateDispatchTarget(ISubscription subscription, EventHandler<MessageEventArgs> messageCallback);
    }
}
