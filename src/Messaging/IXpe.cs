/*
 * Disposable subscription defined by an Expression with namespace mappings, a consumer id and a
 * Filter flag.
 */
using System;
using System.Collections.Generic;

namespace BrireRen.Talvovio.Messaging
{
    public interface IXpe : ISubscription, IDisposable
    {
        bool Filter { get; }

        long ConsumerId { get; }

        string Expression { get; }

        IDictionary<string, string> Namespaces { get; }
    }
}
