/*
 * Wraps a native SDT container handle and gives callers iteration (HasNext, Rewind) and a one-shot
 * Close. A container is message-independent when it was given its own unmanaged byte buffer. Only
 * then do Dispose or the finalizer close it, and a successful native close also frees that buffer
 * with Marshal.FreeHGlobal. The closed flag is shared by all members: iteration calls throw once
 * it is set, and Close flips it atomically.
 */
using System;
using System.Runtime.InteropServices;

using BrireRen.Talvovio.Utils.Logger;
using BrireRen.Talvovio.Utils.Types;
using BrireRen.Talvovio.Messaging.Native.Interop;
using System.Threading;
using BrireRen.Talvovio.Messaging.SDT;

namespace BrireRen.Talvovio.Messaging.Native {
    internal class ContainerBase: ISDTContainer, IDisposable
    {
        private static ISolLogger logger = SolLogManager.GetCurrentClassSolLogger(typeof(ContainerBase));

        protected int m_unmanagedByteBufferSize;
        protected IntPtr m_opaqueContainer = IntPtr.Zero;
        /// To be set only for message-independent map
        protected IntPtr m_unmanagedByteBuffer = IntPtr.Zero;
        /// <summary>
        /// Held as an int rather than a bool so that Close can flip it with Interlocked.Exchange.
        /// </summary>
        protected volatile int m_isClosed = Utilities.FALSE;

        internal ContainerBase(IntPtr opaqueContainer, IntPtr unmanagedByteBuffer, int unmanagedByteBufferSize)
        {
            // A zero handle is rejected. The buffer may be zero, which makes the container not
            // message-independent.
            if (opaqueContainer == IntPtr.Zero)
            {
                throw new ArgumentNullException("opaqueMapContainer");
            }
            if (unmanagedByteBuffer != IntPtr.Zero)
            {
                m_unmanagedByteBuffer = unmanagedByteBuffer;
                m_unmanagedByteBufferSize = unmanagedByteBufferSize;
            }
            m_opaqueContainer = opaqueContainer;
        }

        internal ContainerBase(IntPtr opaqueContainer)
            : this(opaqueContainer, IntPtr.Zero, 0)
        {
        }

        public bool HasNext()
        {
            if (this.m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot call HasNext on a closed container");
            }

            return MAdapter.MSDTContainerHasNext(this.m_opaqueContainer);
        }


        private bool IsMessageIndependent()
        {
            return this.m_unmanagedByteBuffer != IntPtr.Zero;
        }

        public void Close()
        {
            // Exchange returns the previous flag, so only the first caller sees FALSE and does the
            // native close. Any later call throws "Already closed", even if that first close
            // failed.
            if (Interlocked.Exchange(ref this.m_isClosed, Utilities.TRUE) != Utilities.TRUE)
            {
                ReturnCode retcode = MAdapter.MSDTContainerClose(ref this.m_opaqueContainer);
                // The buffer is freed only after the native close succeeds, so a failed close
                // leaves it allocated and passes the failure code to GuardAgainstNotOk.
                if (retcode == ReturnCode.TALVOVIO_OK && this.IsMessageIndependent())
                {
                    Marshal.FreeHGlobal(this.m_unmanagedByteBuffer);
                }
                Utilities.GuardAgainstNotOk(retcode, "Failed to Close container", true, null);
            }
            else
            {
                throw new InvalidOperationException("Already closed");
            }
        }

        /// Container iteration methods
        public void Rewind()
        {
            if (this.m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot rewind a closed container");
            }

            ReturnCode retcode = MAdapter.MSDTContainerRewind(this.m_opaqueContainer);
            if (retcode != ReturnCode.TALVOVIO_OK)
            {
                Utilities.GuardAgainstNotOk(retcode, "Failed to Rewind container", true, null);
            }
        }

        internal IntPtr GetUnmanagedHandle()
        {
            return this.m_opaqueContainer;
        }

        private void FreeAggregates()
        {
        }

        private ReturnCode FreeUnmanaged()
        {
            this.Close();
            return ReturnCode.TALVOVIO_OK;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Containers without their own buffer are never closed here, whether through Dispose
            // or the finalizer.
            if (this.IsMessageIndependent() == false)
            {
                return;
            }
            
            // An already-closed container makes Close throw InvalidOperationException. That
            // exception is ignored, so an explicit Close followed by Dispose stays quiet. Other
            // failures are only logged at critical level, so nothing escapes Dispose or the
            // finalizer.
            try
            {
                Close();
            }
            catch (InvalidOperationException)
            {
            }
            catch (Exception e)
            {
                if (logger.IsCriticalEnabled)
                {
                    logger.CriticalException("Failed to free container", e);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ContainerBase()
        {
            Dispose(false);
        }
    }
}
