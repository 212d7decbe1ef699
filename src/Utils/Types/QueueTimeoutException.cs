/*
 * An exception type whose only constructor supplies a fixed message about a queue wait timing out.
 */
using System;
using System.Collections.Generic;

namespace BrireRen.Talvovio.Utils.Types
{
    internal class QueueTimeoutException : Exception
    {
        public QueueTimeoutException() : base("Queue method timed out on wait.")
        {
        }
    }
}
