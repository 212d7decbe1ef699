/*
 * Pairs one ISubscription with the MessageEventArgs handler that serves it.
 */
using System;

namespace BrireRen.Talvovio.Messaging
{
    public interface IDispatchTarget
    {
        ISubscription Subscription { get; }

        EventHandler<MessageEventArgs> MessageHandler { get; }
    }
}
