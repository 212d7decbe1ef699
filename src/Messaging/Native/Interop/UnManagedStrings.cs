using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging.Native.Interop
{
    /// <summary>
    /// A list of strings copied to HGlobal memory as NUL-terminated UTF-8, exposed as an array of
    /// pointers whose last element is IntPtr.Zero. The copies are freed at most once, by Dispose or
    /// the finalizer.
    /// </summary>
    internal sealed class UnManagedStrings : IDisposable
    {
        private readonly IntPtr[] m_marshalledData;
        private volatile int m_isDisposed = Utilities.FALSE;

        internal UnManagedStrings(IList<string> strings)
        {
            m_marshalledData = new IntPtr[strings.Count + 1];
            for (int i = 0; i < strings.Count; i++)
            {
                m_marshalledData[i] = Utilities.StringToHGlobalUTF8(strings[i]);
            }
            m_marshalledData[strings.Count] = IntPtr.Zero;
        }

        /// <summary>
        /// The pointer array handed to the native call. Valid until Dispose.
        /// </summary>
        internal IntPtr[] MarshalledData
        {
            get { return m_marshalledData; }
        }

        ~UnManagedStrings()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Only the first caller frees, whether Dispose and the finalizer race or Dispose is
            // called repeatedly.
            if (Interlocked.Exchange(ref m_isDisposed, Utilities.TRUE) != Utilities.TRUE)
            {
                for (int i = 0; i < m_marshalledData.Length; i++)
                {
                    if (m_marshalledData[i] != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(m_marshalledData[i]);
                        m_marshalledData[i] = IntPtr.Zero;
                    }
                }
            }
        }
    }
}
