/*
 * Disposable named target for messages, flagged when it is temporary.
 */
using System;

namespace BrireRen.Talvovio.Messaging
{
    public interface IDestination : IDisposable
    {
        string Name { get; }

        bool Temporary { get; }
    }
}
