/*
 * Both a destination and a subscription, so it works as either one.
 */
using System;

namespace BrireRen.Talvovio.Messaging
{
    public interface ITopic : IDestination , ISubscription
    {
        [Obsolete("Replaced by Shared Subscriptions")]
        bool IsReceiveAllDeliverToOne { get; }
    }
}
