/*
 * Holds a nonzero native SMF message pointer together with its length, set once in the constructor
 * and exposed through internal read-only properties.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using BrireRen.Talvovio.Messaging;
using BrireRen.Talvovio.Messaging.SDT;

namespace BrireRen.Talvovio.Messaging.Native
{
    internal class SMFMessageImpl : ISmfMessage
    {
        private IntPtr m_smfMsgPtr;

        private uint m_length;

        /// <summary>
        /// Constructor.
        /// </summary>
        internal SMFMessageImpl(IntPtr smfMsgPtr, uint length)
        {
            // Only the pointer is validated; any length, including 0, is accepted.
            if (smfMsgPtr == IntPtr.Zero)
            {
                throw new ArgumentNullException("smfMsgPtr");
            }

            this.m_smfMsgPtr = smfMsgPtr;
            this.m_length = length;
        }

        /// <remarks>Read only</remarks>
        internal IntPtr SMFMessagePtr => this.m_smfMsgPtr;

        internal uint SMFMessageLength => this.m_length;
    }
}
