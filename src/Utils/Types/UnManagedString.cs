using System;
using System.Runtime.InteropServices;
using System.Threading;
using BrireRen.Talvovio.Messaging;

namespace BrireRen.Talvovio.Utils.Types
{
    /// <summary>
    /// Holds a managed string and, optionally, a UTF-8 copy in HGlobal memory, which is freed at
    /// most once by Dispose or the finalizer.
    /// </summary>
    internal sealed class UnManagedString
    {
        public UnManagedString(string name, bool allocateUnmanaged)
        {
            // Null is rejected up front, since both the unmanaged copy and ToString rely on
            // m_name.
            if(name == null)
            {
                throw new ArgumentNullException("name");
            }
            m_name = name;
            // When false, the handle stays IntPtr.Zero and freeing is skipped.
            if(allocateUnmanaged)
            {
                int unmanagedLength = 0;
                m_unmanaged = Utilities.StringToHGlobalUTF8(m_name, out unmanagedLength);
                m_unmanagedLength = (uint)unmanagedLength;
            }
        }

        /// <summary>
        /// Finalize the string.  This will be called by the garbage collector.  Do not call it directly.
        /// </summary>
        ~UnManagedString()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose of the string resources.
        /// </summary>
        public void Dispose()
        {
            //NOTE: This is a dispose from managed code with "disposing" true 
            //      (it distinguishes it from dispose from the finalizer).
            Dispose(true);

            // Tell the garbage collector not to call the finalizer as we've done everything we need to.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Free up any managed objects in the string.  This was (hopefully) called by the user's code from
        /// <see cref="Dispose()"/>, which is called by the user's code.
        /// </summary>
        private void FreeAggregates()
        {
        }

        /// <summary>
        /// Free up any unmanaged resources in the string.  This was (hopefully) called by the user's code from
        /// <see cref="Dispose()"/>, which is called by the user's code.
        /// </summary>
        private ReturnCode FreeUnmanaged()
        {
            // A zero handle means nothing was allocated, so there is nothing to free.
            if (m_unmanaged != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(m_unmanaged);
            }
            return ReturnCode.TALVOVIO_OK;
        }

        /// <summary>
        /// Do the object dispose processing.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> if the call is from <see cref="Dispose()"/> (i.e. from managed code) or 
        /// <c>false</c> if the call is called from the garbage collector (i.e. from the finalizer).
        /// </param>
        private void Dispose(bool disposing)
        {
            // The atomic exchange lets only the first caller free memory, even if Dispose and the
            // finalizer race or Dispose is called repeatedly. Later callers see TRUE and do
            // nothing.
            if (Interlocked.Exchange(ref m_isDisposed, Utilities.TRUE) != Utilities.TRUE)
            {
                // If the call is from Dispose() we can free up managed (.NET) aggregates and resources as well as 
                // free the unmanaged (libtalvovio) resources.  
                // If the call if from the finalizer, we can only free up the unmanaged resources and cannot rely on the 
                // aggregates, which may have already been finalized.
                if (disposing)
                {
                    FreeAggregates();
                }
                FreeUnmanaged();
            }
        }

        /// <summary>
        /// Get the unmanaged handle for the string.
        /// </summary>
        /// <returns></returns>
        internal IntPtr GetUnmanagedHandle()
        {
            return m_unmanaged;
        }

        /// <summary>
        /// Get the length of the string.
        /// </summary>
        /// <returns></returns>
        internal uint GetLength()
        {
            return m_unmanagedLength;
        }

        public override string ToString()
        {
            return m_name;
        }

        private string m_name;
        private IntPtr m_unmanaged = IntPtr.Zero;
        private uint m_unmanagedLength;
        private volatile int m_isDisposed = Utilities.FALSE;

    }
}
