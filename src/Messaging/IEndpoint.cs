/*
 * Disposable named endpoint that reports whether it is durable.
 */
using System;

namespace BrireRen.Talvovio.Messaging
{
    public interface IEndpoint : IDisposable
    {
        string Name { get; }
        bool Durable { get; }
    }
}
