/*
 * Cloneable property collection that can be cleared and reports its Count.
 */
using System;

namespace BrireRen.Talvovio.Messaging
{
    public interface IProperties : ICloneable
    {
        void Clear();

        int Count { get; }
    }
}
