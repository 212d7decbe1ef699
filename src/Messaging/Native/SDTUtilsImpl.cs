/*
 * Implements the structured-data helper interface as a thin bridge to native code. Every method
 * that takes a message casts it to BasicMessageImpl and passes its unmanaged handle to an
 * InteropUtilities call, and SetSDTContainer also casts the container to ContainerBase for its
 * handle. Arguments are checked before any native call. After the call the handle is read again,
 * and a debug line is written only when that handle is nonzero and debug logging is on. The two
 * size-only overloads create containers without any message, and error details come from MAdapter
 * rather than from any state in this class.
 */
using System;

using System.Diagnostics.CodeAnalysis;
using BrireRen.Talvovio.Messaging;
using BrireRen.Talvovio.Messaging.Adapter;
using BrireRen.Talvovio.Messaging.SDT;

namespace BrireRen.Talvovio.Messaging.Native
{
    internal class SDTUtilsImpl : ISDTUtils
    {
        /// <summary>
        /// Shared by all instances; IsDebugEnabled is checked before each Debug call, so the log
        /// string is only built when it will be written.
        /// </summary>
        private static Talvovio.Utils.Logger.ISolLogger Logger = Talvovio.Utils.Logger.SolLogManager.GetCurrentClassSolLogger(typeof(SDTUtilsImpl));

        public string GetText(IMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // A message of any other IMessage type fails this cast with InvalidCastException; the
            // null check above runs first.
            string result = InteropUtilities.SDTGetText(((BasicMessageImpl)message).GetUnmanagedHandle());
            // The handle is checked only after the native call, so a zero handle skips the log
            // line, not the call itself.
            if (IntPtr.Zero != ((BasicMessageImpl)message).GetUnmanagedHandle() && Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format($"Finished native sdt call for get sdt text with message pointer[{((BasicMessageImpl)message).GetUnmanagedHandle()}]"));
            }

            return result;
        }

        public void SetText(IMessage message, string text)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            InteropUtilities.SDTSetText(((BasicMessageImpl)message).GetUnmanagedHandle(), text);
            if (IntPtr.Zero != ((BasicMessageImpl)message).GetUnmanagedHandle() && Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format($"Finished native sdt call for set sdt text with message pointer[{((BasicMessageImpl)message).GetUnmanagedHandle()}]"));
            }
        }

        public ISDTContainer GetContainer(IMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            ISDTContainer result = InteropUtilities.SDTGetContainer(((BasicMessageImpl)message).GetUnmanagedHandle());
            if (IntPtr.Zero != ((BasicMessageImpl)message).GetUnmanagedHandle() && Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format($"Finished native sdt call for get sdt container with message pointer[{((BasicMessageImpl)message).GetUnmanagedHandle()}]"));
            }

            return result;
        }

        public IMapContainer CreateMap(IMessage message, int initialSize)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // Zero is accepted here, unlike the message-less overload: CreateMap(msg, 0) passes
            // this check and reaches the native call, while CreateMap(0) throws.
            if (initialSize < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(initialSize), "initialSize must greater or equal to zero");
            }

            IMapContainer map = InteropUtilities.SDTCreateMap(((BasicMessageImpl)message).GetUnmanagedHandle(), initialSize);
            if (IntPtr.Zero != ((BasicMessageImpl)message).GetUnmanagedHandle() && Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format($"Finished native sdt call for create sdt map with message pointer[{((BasicMessageImpl)message).GetUnmanagedHandle().ToString()}]"));
            }

            return map;
        }

        public IStreamContainer CreateStream(IMessage message, int initialSize)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // Same rule as CreateMap with a message: negative sizes throw, and 0 is passed through
            // to the native call.
            if (initialSize < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(initialSize), "initialSize must greater or equal to zero");
            }

            IStreamContainer result = InteropUtilities.SDTCreateStream(((BasicMessageImpl)message).GetUnmanagedHandle(), initialSize);
            if (IntPtr.Zero != ((BasicMessageImpl)message).GetUnmanagedHandle() && Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format($"Finished native sdt call for create sdt stream with message pointer[{((BasicMessageImpl)message).GetUnmanagedHandle()}]"));
            }

            return result;
        }

        public IStreamContainer CreateStream(int bufferSize)
        {
            // Zero is rejected here, whereas the overload that takes a message accepts an
            // initialSize of 0.
            if (bufferSize <= 0)
            {
                throw new ArgumentOutOfRangeException("bufferSize must be > 0");
            }

            // The stream is created from the buffer size alone, without reference to any message
            // handle.
            return InteropUtilities.SDTCreateStream(bufferSize);
        }

        public IMapContainer CreateMap(int bufferSize)
        {
            if (bufferSize <= 0)
            {
                throw new ArgumentOutOfRangeException("bufferSize must be > 0");
            }

            return InteropUtilities.SDTCreateMap(bufferSize);
        }

        public void SetSDTContainer(IMessage msg, ISDTContainer container)
        {
            if (msg == null)
            {
                throw new ArgumentNullException(nameof(msg));
            }

            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            // The container must be a ContainerBase for this cast to succeed; the native call
            // receives the message handle and the container handle together.
            InteropUtilities.SDTSetContainerInMsgBinaryAttachment(((BasicMessageImpl)msg).GetUnmanagedHandle(), ((ContainerBase)container).GetUnmanagedHandle());
            // Logs only when both the message handle and the container handle are nonzero and
            // debug logging is enabled.
            if (IntPtr.Zero != ((BasicMessageImpl)msg).GetUnmanagedHandle() && IntPtr.Zero != ((ContainerBase)container).GetUnmanagedHandle() && Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format($"Finished native sdt call for set sdt container with message pointer[{((BasicMessageImpl)msg).GetUnmanagedHandle()}] and container pointer[{((ContainerBase)container).GetUnmanagedHandle()}]"));
            }
        }

        public SDKErrorInfo GetLastSDKErrorInfo()
        {
            // Takes no message and reads no state from this class; the error details come straight
            // from MAdapter.MGetLastError.
            return MAdapter.MGetLastError();
        }
    }
}
