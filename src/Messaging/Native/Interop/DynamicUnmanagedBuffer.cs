using System;
using System.Runtime.InteropServices;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging.Native.Interop
{
    /// <summary>
    /// One growable HGlobal buffer that native calls write NUL-terminated UTF-8 text into (message
    /// dumps). Callers lock INSTANCE around the write, the fit check, the growth and the read. The
    /// native side truncates text that does not fit and always writes the terminator, so text that
    /// fills the buffer up to its last byte counts as not fitting.
    /// </summary>
    internal sealed class DynamicUnmanagedBuffer
    {
        private const int INITIAL_SIZE = 16384;

        internal static readonly DynamicUnmanagedBuffer INSTANCE = new DynamicUnmanagedBuffer(INITIAL_SIZE);

        private IntPtr m_buffer;
        private int m_size;

        private DynamicUnmanagedBuffer(int size)
        {
            m_buffer = Marshal.AllocHGlobal(size);
            m_size = size;
            Marshal.WriteByte(m_buffer, 0, 0x00);
        }

        internal IntPtr GetUnmanagedHandle()
        {
            return m_buffer;
        }

        internal int GetUnmanagedBufferSize()
        {
            return m_size;
        }

        /// <summary>
        /// True when the text in the buffer is shorter than size - 1 bytes, that is, it was not
        /// truncated. textLength receives the text's length in bytes, without the terminator.
        /// </summary>
        internal bool DidItFit(ref int textLength)
        {
            int len = 0;
            while (len < m_size && Marshal.ReadByte(m_buffer, len) != 0)
            {
                len++;
            }
            textLength = len;
            return len < m_size - 1;
        }

        internal string GetAsString()
        {
            int len = 0;
            DidItFit(ref len);
            return Utilities.PtrToStringUTF8(m_buffer, len);
        }

        /// <summary>
        /// Doubles the buffer, up to maxBytes. Returns false, leaving the buffer as it is, when it is
        /// already maxBytes or larger. The old content is not kept.
        /// </summary>
        internal bool GrowIt(int maxBytes)
        {
            if (m_size >= maxBytes)
            {
                return false;
            }
            int newSize = (m_size > maxBytes / 2) ? maxBytes : m_size * 2;
            IntPtr newBuffer = Marshal.AllocHGlobal(newSize);
            Marshal.FreeHGlobal(m_buffer);
            m_buffer = newBuffer;
            m_size = newSize;
            Marshal.WriteByte(m_buffer, 0, 0x00);
            return true;
        }
    }
}
