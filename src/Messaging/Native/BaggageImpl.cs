/*
 * Exposes a message's baggage string as a read/write property by calling the native adapter with
 * the owning message's unmanaged handle. Each access first checks that the message hasn't been
 * disposed, so the handle passed down comes from a live message.
 */
using System;

using BrireRen.Talvovio.Utils.Types;
using BrireRen.Talvovio.Messaging.Trace.Propagation;


namespace BrireRen.Talvovio.Messaging.Native
{
    internal class BaggageImpl : IBaggage
    {
        static readonly string MESSAGE_DISPOSED_ERRMSG = "Cannot access a disposed message";
        BasicMessageImpl _messageImpl;

        internal BaggageImpl(BasicMessageImpl basicMessageImpl)
        {
            _messageImpl = basicMessageImpl;
        }


        public string Baggage
        {
            get
            {
                // The native getter also reports a size, which is discarded; only the string is
                // returned. A NOT_FOUND code means no baggage is set and gives null, while any
                // other non-OK code goes to GuardAgainstFail.
                Utilities.GuardAgainstAlreadyDisposed(_messageImpl._IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
                string baggage = null;
                UInt64 baggageSize = 0;
                ReturnCode retCode = MAdapter.MMessageGetBaggage(_messageImpl.GetUnmanagedHandle(), out baggage, out baggageSize);
                if (retCode == ReturnCode.TALVOVIO_OK)
                {
                    return baggage;

                }
                else if (retCode == ReturnCode.TALVOVIO_NOT_FOUND)
                {
                    return null;
                }
                else
                {
                    Utilities.GuardAgainstFail(retCode, "Failed to get BaggageData");
                    return null;
                }
            }
            set
            {
                Utilities.GuardAgainstAlreadyDisposed(_messageImpl._IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
                // The value goes to the native setter as given. On OK the setter returns at once;
                // any other code reaches GuardAgainstFail with the set error text.
                ReturnCode retCode = MAdapter.MMessageSetBaggage(_messageImpl.GetUnmanagedHandle(), value);
                if (retCode == ReturnCode.TALVOVIO_OK)
                {
                    return;
                }
                Utilities.GuardAgainstFail(retCode, "Failed to set BaggageData");
            }
        }
    }
}
