/*
 * ClienAck and ClientAck both equal 2, and AutoAck is 1.
 */
using System;

namespace BrireRen.Talvovio.Messaging
{
    public enum MessageAckMode
    {
        AutoAck = 1,
        [Obsolete("Use ClientAck instead")]
        ClienAck = 2,
        ClientAck = 2
    }
}
