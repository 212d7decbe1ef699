/*
 * Wraps a native pointer to an SDT field of unknown type and its length, both fixed at
 * construction and readable through internal properties.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using BrireRen.Talvovio.Messaging;
using BrireRen.Talvovio.Messaging.SDT;

namespace BrireRen.Talvovio.Messaging.Native
{
    internal class UnknownSDTFieldImpl : IUnknownSDTField
    {
        private IntPtr m_sdtFieldPtr;
        private uint m_length;

        /// <summary>
        /// Constructor.
        /// </summary>
        internal UnknownSDTFieldImpl(IntPtr fieldPtr, uint length)
        {
            // A zero pointer throws, but the length is stored unchecked, so 0 is allowed.
            if (fieldPtr == IntPtr.Zero)
            {
                throw new ArgumentNullException(nameof(fieldPtr));
            }

            this.m_sdtFieldPtr = fieldPtr;
            this.m_length = length;
        }

        /// <remarks>Read only</remarks>
        internal IntPtr SDTFieldPtr => this.m_sdtFieldPtr;

        internal uint SDTFieldLength => this.m_length;
    }
}
