/*
 * Exposes a native structured-data stream container to managed code as an IStreamContainer by
 * forwarding each add and get to a matching MAdapter call on the opaque handle held by
 * ContainerBase. Every public member first refuses to work once m_isClosed equals Utilities.TRUE.
 * It then validates its arguments and makes one native call, returning at once when that call
 * reports TALVOVIO_OK. Non-OK codes are handed to Utilities guard helpers along with a descriptive
 * message. Unsigned wire types are carried in the next wider signed .NET type, so several adders
 * range-check the value before it crosses into native code, and the matching getters return that
 * same wider type.
 */
using System;

using BrireRen.Talvovio.Messaging.SDT;
using BrireRen.Talvovio.Messaging.Impl;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging.Native
{
    /// <summary>
    /// This class implements the BrireRen.Talvovio.Messaging.SDT.IStreamContainer interface.
    /// </summary>
    internal class SDTStreamContainerImpl : ContainerBase, IStreamContainer
    {
        /// <summary>
        /// Wraps an existing native stream handle that has no unmanaged byte buffer, so the base
        /// receives IntPtr.Zero and a buffer size of 0.
        /// </summary>
        internal SDTStreamContainerImpl(IntPtr opaqueStreamContainer)
            : base(opaqueStreamContainer, IntPtr.Zero, 0)
        {
        }

        /// <summary>
        /// Wraps a native stream handle together with an unmanaged byte buffer and its size; all
        /// three are handed unchanged to ContainerBase.
        /// </summary>
        internal SDTStreamContainerImpl(IntPtr opaqueStreamContainer, IntPtr unmanagedByteBuffer, int unmanagedByteBufferSize)
            : base(opaqueStreamContainer, unmanagedByteBuffer, unmanagedByteBufferSize)
        {
        }            
        #region IStreamContainer

        /// <summary>
        /// The closed check comes first here and in every other member, so a closed container
        /// throws InvalidOperationException before any argument is inspected or native code is
        /// reached.
        /// </summary>
        public void AddBool(bool value)
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot add boolean within a closed IStreamContainer");
            }

            // Passes null as the second argument, as every MAdapter call in this class does, so
            // only the handle and the value differ between adders.
            ReturnCode rc = MAdapter.MSDTAddBool(m_opaqueContainer, null, value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return;
            }

            // Reached only on a non-OK code. The message embeds the value so the rejected input
            // appears in the diagnostic. The third argument is true here and in every guard call
            // in this class.
            Utilities.GuardAgainstNotOk(rc, "Failed to add boolean field in IStreamContainer with value: " + value, true);
        }

        /// <summary>
        /// A byte already spans 0 to 255, so there is no range check before the native add.
        /// </summary>
        public void AddUInt8(byte value)
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot add uint8 within a closed IStreamContainer");
            }

            ReturnCode rc = MAdapter.MSDTAddUInt8(m_opaqueContainer, null, value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return;
            }

            Utilities.GuardAgainstNotOk(rc, "Failed to add uint8 field in IStreamContainer with value: " + value, true);
        }

        /// <summary>
        /// The int8 type is carried in a short, so this method must itself enforce the signed byte
        /// range of -128 to 127.
        /// </summary>
        public void AddInt8(short value)
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot add int8 within a closed IStreamContainer");
            }

            // For example, 127 and -128 pass, while 128 or -129 throw ArgumentOutOfRangeException,
            // which carries the rejected value both as ActualValue and in its message.
            if ((value < SByte.MinValue) || (value > SByte.MaxValue))
            {
                throw new ArgumentOutOfRangeException("value", value, value + " is out of range");
            }

            ReturnCode rc = MAdapter.MSDTAddInt8(m_opaqueContainer, null, value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return;
            }

            Utilities.GuardAgainstNotOk(rc, "Failed to add int8 field in IStreamContainer with value: " + value, true);
        }

        /// <summary>
        /// The uint16 type is carried in an int. Negative values and anything above 65535 are
        /// rejected here: 65535 passes, and 65536 or -1 throws ArgumentOutOfRangeException.
        /// </summary>
        public void AddUInt16(int value)
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot add uint16 within a closed IStreamContainer");
            }

            if ((value < 0) || (value > UInt16.MaxValue))
            {
                throw new ArgumentOutOfRangeException("value", value, value + " is out of range");
            }

            ReturnCode rc = MAdapter.MSDTAddUInt16(m_opaqueContainer, null, value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return;
            }

            Utilities.GuardAgainstNotOk(rc, "Failed to add uint16 field in IStreamContainer with value: " + value, true);
        }

        /// <summary>
        /// There is no range check because a short already matches the int16 range of -32768 to
        /// 32767.
        /// </summary>
        public void AddInt16(short value)
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot add int16 within a closed IStreamContainer");
            }

            ReturnCode rc = MAdapter.MSDTAddInt16(m_opaqueContainer, null, value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return;
            }

            Utilities.GuardAgainstNotOk(rc, "Failed to add int16 field in IStreamContainer with value: " + value, true);
        }

        /// <summary>
        /// The uint32 type is carried in a long, so the accepted range is 0 to 4294967295. For
        /// example, 4294967295 passes, and 4294967296 or -1 throws before the native call.
        /// </summary>
        public void AddUInt32(long value)
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot add uint32 within a closed IStreamContainer");
            }

            if ((value < 0) || (value > UInt32.MaxValue))
            {
                throw new ArgumentOutOfRangeException("value", value, value + " is out of range");
            }

            ReturnCode rc = MAdapter.MSDTAddUInt32(m_opaqueContainer, null, value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return;
            }

            Utilities.GuardAgainstNotOk(rc, "Failed to add uint32 field in IStreamContainer with value: " + value, true);
        }

        /// <summary>
        /// Any int is a valid int32, so only the closed check stands before the native call.
        /// </summary>
        public void AddInt32(int value)
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot add int32 within a closed IStreamContainer");
            }

            ReturnCode rc = MAdapter.MSDTAddInt32(m_opaqueContainer, null, value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return;
            }

            Utilities.GuardAgainstNotOk(rc, "Failed to add int32 field in IStreamContainer with value: " + value, true);
        }

        /// <summary>
        /// Any long is a valid int64, so there is no range check.
        /// </summary>
        public void AddInt64(long value)
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot add int64 within a closed IStreamContainer");
            }

            ReturnCode rc = MAdapter.MSDTAddInt64(m_opaqueContainer, null, value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return;
            }

            Utilities.GuardAgainstNotOk(rc, "Failed to add int64 field in IStreamContainer with value: " + value, true);
        }

        /// <summary>
        /// The uint64 type is carried in a signed long, so only negative values can be rejected
        /// here. Values above long.MaxValue (9223372036854775807) cannot be passed in through this
        /// signature at all.
        /// </summary>
        public void AddUInt64(long value)
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot add uint64 within a closed IStreamContainer");
            }

            // For example, -1 throws ArgumentOutOfRangeException, while 0 and long.MaxValue both
            // reach the native add.
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException("value", value, value + " is out of range");
            }

            ReturnCode rc = MAdapter.MSDTAddUInt64(m_opaqueContainer, null, value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return;
            }

            Utilities.GuardAgainstNotOk(rc, "Failed to add uint64 field in IStreamContainer with value: " + value, true);
        }

        /// <summary>
        /// The char is passed through as-is, with no range check.
        /// </summary>
        public void AddChar(char value)
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot add char within a closed IStreamContainer");
            }

            ReturnCode rc = MAdapter.MSDTAddChar(m_opaqueContainer, null, value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return;
            }

            Utilities.GuardAgainstNotOk(rc, "Failed to add char field in IStreamContainer with value: " + value, true);
        }

        /// <summary>
        /// Any float, including NaN and the infinities, passes straight to the native add because
        /// nothing filters it.
        /// </summary>
        public void AddFloat(float value)
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot add float within a closed IStreamContainer");
            }

            ReturnCode rc = MAdapter.MSDTAddFloat(m_opaqueContainer, null, value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return;
            }

            Utilities.GuardAgainstNotOk(rc, "Failed to add float field in IStreamContainer with value: " + value, true);
        }

        /// <summary>
        /// As with AddFloat, no double value is filtered before the native call.
        /// </summary>
        public void AddDouble(Double value)
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot add double within a closed IStreamContainer");
            }

            ReturnCode rc = MAdapter.MSDTAddDouble(m_opaqueContainer, null, value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return;
            }

            Utilities.GuardAgainstNotOk(rc, "Failed to add double field in IStreamContainer with value: " + value, true);
        }

        /// <summary>
        /// A null string is rejected before the native call. An empty string passes the check and
        /// is forwarded.
        /// </summary>
        public void AddString(String value)
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot add string within a closed IStreamContainer");
            }

            // Checked after the closed check, so a closed container reports
            // InvalidOperationException even when value is also null.
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            ReturnCode rc = MAdapter.MSDTAddString(m_opaqueContainer, null, value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return;
            }

            Utilities.GuardAgainstNotOk(rc, "Failed to add string field in IStreamContainer with value: " + value, true);
        }

        /// <summary>
        /// A null destination is rejected. On failure, the destination is concatenated into the
        /// message through its string form.
        /// </summary>
        public void AddDestination(IDestination destination)
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot add destination within a closed IStreamContainer");
            }

            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }
                 
            ReturnCode rc = MAdapter.MSDTAddDestination(m_opaqueContainer, null, destination);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return;
            }

            Utilities.GuardAgainstNotOk(rc, "Failed to add detstination field in IStreamContainer with value: " + destination, true);
        }

        /// <summary>
        /// A null array throws ArgumentNullException, while an empty array passes through. On
        /// failure, the message reports only the array's length and not its bytes.
        /// </summary>
        public void AddByteArray(byte[] values)
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot add byte array within a closed IStreamContainer");
            }

            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            ReturnCode rc = MAdapter.MSDTAddByteArray(m_opaqueContainer, null, values);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return;
            }

            // values is known to be non-null here because of the earlier check, so reading Length
            // cannot throw.
            Utilities.GuardAgainstNotOk(rc, "Failed to add byte array field in IStreamContainer with length: " + values.Length, true);
        }

        /// <summary>
        /// Adds a field that carries no value. There is no argument, so only the closed check runs
        /// before the native call.
        /// </summary>
        public void AddNull()
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot add null field within a closed IStreamContainer");
            }

            ReturnCode rc = MAdapter.MSDTAddNull(m_opaqueContainer, null);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return;
            }

            Utilities.GuardAgainstNotOk(rc, "Failed to add null field in IStreamContainer", true);
        }

        /// <summary>
        /// A null message is rejected. The failure message names no content from the message.
        /// </summary>
        public void AddSmfMsg(ISmfMessage message)
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot add smf message within a closed IStreamContainer");
            }

            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            ReturnCode rc = MAdapter.MSDTAddSmfMsg(m_opaqueContainer, null, message);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return;
            }

            Utilities.GuardAgainstNotOk(rc, "Failed to add smf message field in IStreamContainer", true);
        }

        /// <summary>
        /// A null unknown field is rejected, and the object itself goes to the native call.
        /// </summary>
        public void AddUnknownField(IUnknownSDTField unknownField)
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot add unknown field to a closed IStreamContainer");
            }

            if (unknownField == null)
            {
                throw new ArgumentNullException("unknownField");
            }

            ReturnCode rc = MAdapter.MSDTAddUnknownField(m_opaqueContainer, null, unknownField);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return;
            }

            Utilities.GuardAgainstNotOk(rc, "Failed to add unknown field to IStreamContainer", true);
        }

        /// <summary>
        /// The container must be a ContainerBase, because its native handle comes from
        /// GetUnmanagedHandle. Any other ISDTContainer implementation fails the cast with
        /// InvalidCastException before the native call.
        /// </summary>
        public void AddSDTContainer(ISDTContainer container)
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot add SDTContainer to a closed IStreamContainer");
            }

            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            // Only the nested container's unmanaged handle crosses into native code, not the
            // managed wrapper.
            ReturnCode rc = MAdapter.MSDTAddSDTContainer(m_opaqueContainer, null, ((ContainerBase)container).GetUnmanagedHandle());
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return;
            }

            Utilities.GuardAgainstNotOk(rc, "Failed to add SDTContainer to IStreamContainer", true);
        }

        /// <summary>
        /// Reads the next value into an out variable and returns it directly on TALVOVIO_OK. The
        /// other typed getters, plus GetNull, follow the same closed check, end-of-stream guard,
        /// and not-OK guard sequence.
        /// </summary>
        public bool GetBool()
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot get bool field from a closed IStreamContainer");
            }

            bool value;
            ReturnCode rc = MAdapter.MSDTGetBool(m_opaqueContainer, null, out value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return value;
            }

            // The end-of-stream guard runs before the generic one, so an end-of-stream code is
            // handled by its own helper before it can be treated as a general failure. Both of its
            // extra arguments are null in every getter.
            Utilities.GuardAgainstEndOfStream(rc, null, null);
            Utilities.GuardAgainstNotOk(rc, "Failed to get bool field in IStreamContainer", true);

            // Reached only if both guards let a non-OK code through. The out parameter guarantees
            // value is assigned, so whatever the native call left there is returned.
            return value;
        }

        /// <summary>
        /// Returns uint8 in a byte, which matches the type that AddUInt8 accepts.
        /// </summary>
        public byte GetUInt8()
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot get uint8 field from a closed IStreamContainer");
            }

            byte value;
            ReturnCode rc = MAdapter.MSDTGetUInt8(m_opaqueContainer, null, out value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return value;
            }

            Utilities.GuardAgainstEndOfStream(rc, null, null);
            Utilities.GuardAgainstNotOk(rc, "Failed to get uint8 field in IStreamContainer", true);

            return value;
        }

        /// <summary>
        /// Returns int8 widened to a short, which matches the type that AddInt8 accepts.
        /// </summary>
        public short GetInt8()
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot get int8 field from a closed IStreamContainer");
            }

            short value;
            ReturnCode rc = MAdapter.MSDTGetInt8(m_opaqueContainer, null, out value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return value;
            }

            Utilities.GuardAgainstEndOfStream(rc, null, null);
            Utilities.GuardAgainstNotOk(rc, "Failed to get int8 field in IStreamContainer", true);

            return value;            
        }

        /// <summary>
        /// Returns uint16 in an int, which mirrors AddUInt16.
        /// </summary>
        public int GetUInt16()
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot get uint16 field from a closed IStreamContainer");
            }

            int value;
            ReturnCode rc = MAdapter.MSDTGetUInt16(m_opaqueContainer, null, out value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return value;
            }

            Utilities.GuardAgainstEndOfStream(rc, null, null);
            Utilities.GuardAgainstNotOk(rc, "Failed to get uint16 field in IStreamContainer", true);

            return value;            
        }

        /// <summary>
        /// Returns int16 directly as a short.
        /// </summary>
        public short GetInt16()
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot get int16 field from a closed IStreamContainer");
            }

            short value;
            ReturnCode rc = MAdapter.MSDTGetInt16(m_opaqueContainer, null, out value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return value;
            }

            Utilities.GuardAgainstEndOfStream(rc, null, null);
            Utilities.GuardAgainstNotOk(rc, "Failed to get int16 field in IStreamContainer", true);

            return value;
        }

        /// <summary>
        /// Returns uint32 in a long, which mirrors AddUInt32.
        /// </summary>
        public long GetUInt32()
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot get uint32 field from a closed IStreamContainer");
            }

            long value;
            ReturnCode rc = MAdapter.MSDTGetUInt32(m_opaqueContainer, null, out value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return value;
            }

            Utilities.GuardAgainstEndOfStream(rc, null, null);
            Utilities.GuardAgainstNotOk(rc, "Failed to get uint32 field in IStreamContainer", true);

            return value;
        }
        
        /// <summary>
        /// Returns int32 directly as an int.
        /// </summary>
        public int GetInt32()
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot get int32 field from a closed IStreamContainer");
            }

            int value;
            ReturnCode rc = MAdapter.MSDTGetInt32(m_opaqueContainer, null, out value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return value;
            }

            Utilities.GuardAgainstEndOfStream(rc, null, null);
            Utilities.GuardAgainstNotOk(rc, "Failed to get int32 field in IStreamContainer", true);

            return value;            
        }

        /// <summary>
        /// Returns int64 directly as a long.
        /// </summary>
        public long GetInt64()
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot get int64 field from a closed IStreamContainer");
            }

            long value;
            ReturnCode rc = MAdapter.MSDTGetInt64(m_opaqueContainer, null, out value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return value;
            }

            Utilities.GuardAgainstEndOfStream(rc, null, null);
            Utilities.GuardAgainstNotOk(rc, "Failed to get int64 field in IStreamContainer", true);

            return value;
        }

        /// <summary>
        /// Returns uint64 in a signed long, the same type that AddUInt64 accepts.
        /// </summary>
        public long GetUInt64()
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot get uint64 field from a closed IStreamContainer");
            }

            long value;
            ReturnCode rc = MAdapter.MSDTGetUInt64(m_opaqueContainer, null, out value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return value;
            }

            Utilities.GuardAgainstEndOfStream(rc, null, null);
            Utilities.GuardAgainstNotOk(rc, "Failed to get uint64 field in IStreamContainer", true);

            return value;
        }

        /// <summary>
        /// Returns the char with no conversion in managed code.
        /// </summary>
        public char GetChar()
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot get char field from a closed IStreamContainer");
            }

            char value;
            ReturnCode rc = MAdapter.MSDTGetChar(m_opaqueContainer, null, out value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return value;
            }

            Utilities.GuardAgainstEndOfStream(rc, null, null);
            Utilities.GuardAgainstNotOk(rc, "Failed to get char field in IStreamContainer", true);

            return value;
        }
        
        /// <summary>
        /// Returns the float as produced by the native call.
        /// </summary>
        public float GetFloat()
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot get float field from a closed IStreamContainer");
            }

            float value;
            ReturnCode rc = MAdapter.MSDTGetFloat(m_opaqueContainer, null, out value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return value;
            }

            Utilities.GuardAgainstEndOfStream(rc, null, null);
            Utilities.GuardAgainstNotOk(rc, "Failed to get float field in IStreamContainer", true);

            return value;      
        }

        /// <summary>
        /// Returns the double as produced by the native call.
        /// </summary>
        public double GetDouble()
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot get double field from a closed IStreamContainer");
            }

            double value;
            ReturnCode rc = MAdapter.MSDTGetDouble(m_opaqueContainer, null, out value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return value;
            }

            Utilities.GuardAgainstEndOfStream(rc, null, null);
            Utilities.GuardAgainstNotOk(rc, "Failed to get double field in IStreamContainer", true);

            return value;            
        }

        /// <summary>
        /// Returns the string from the out argument. Nothing here checks it for null or empty.
        /// </summary>
        public String GetString()
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot get string field from a closed IStreamContainer");
            }

            String value;
            ReturnCode rc = MAdapter.MSDTGetString(m_opaqueContainer, null, out value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return value;
            }

            Utilities.GuardAgainstEndOfStream(rc, null, null);
            Utilities.GuardAgainstNotOk(rc, "Failed to get string field in IStreamContainer", true);

            return value;
        }

        /// <summary>
        /// Returns the destination from the out argument, using the same closed, end-of-stream, and
        /// not-OK sequence as the other getters.
        /// </summary>
        public IDestination GetDestination()
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot get destination field from a closed IStreamContainer");
            }

            IDestination value;
            ReturnCode rc = MAdapter.MSDTGetDestination(m_opaqueContainer, null, out value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return value;
            }

            Utilities.GuardAgainstEndOfStream(rc, null, null);
            Utilities.GuardAgainstNotOk(rc, "Failed to get string field in IStreamContainer", true);

            return value;
        }

        /// <summary>
        /// Returns the byte array from the out argument. It is not copied or checked in this
        /// method.
        /// </summary>
        public byte[] GetByteArray()
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot get byte array field from a closed IStreamContainer");
            }

            byte[] value;
            ReturnCode rc = MAdapter.MSDTGetByteArray(m_opaqueContainer, null, out value);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return value;
            }

            Utilities.GuardAgainstEndOfStream(rc, null, null);
            Utilities.GuardAgainstNotOk(rc, "Failed to get byte array field in IStreamContainer", true);

            return value;
        }

        /// <summary>
        /// Has no value to return: a successful call only steps past a null field. Failure codes
        /// still go through the same two guards as the typed getters.
        /// </summary>
        public void GetNull()
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot get null field from a closed IStreamContainer");
            }

            ReturnCode rc = MAdapter.MSDTGetNull(m_opaqueContainer, null);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return;
            }

            Utilities.GuardAgainstEndOfStream(rc, null, null);
            Utilities.GuardAgainstNotOk(rc, "Failed to get(skip over) null field in IStreamContainer", true);
        }

        /// <summary>
        /// Returns the message from the out argument, using the same guard order as the other typed
        /// getters.
        /// </summary>
        public ISmfMessage GetSmfMsg()
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot get SmfMsg field from a closed IStreamContainer");
            }


            ISmfMessage message;
            ReturnCode rc = MAdapter.MSDTGetSmfMsg(m_opaqueContainer, null, out message);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return message;
            }

            Utilities.GuardAgainstEndOfStream(rc, null, null);
            Utilities.GuardAgainstNotOk(rc, "Failed to get SmfMsg field in IStreamContainer", true);

            return message;
        }

        /// <summary>
        /// Reads whatever field comes next without naming a type. Unlike the typed getters, it has
        /// no end-of-stream guard and calls Utilities.GuardAgainstFail instead of
        /// GuardAgainstNotOk, so its handling of non-OK codes differs from theirs.
        /// </summary>
        public ISDTField GetNext()
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot get next within a closed IStreamContainer");
            }

            // Set to null before the call, so the variable has a known value going into the native
            // read.
            ISDTField sdtField = null;
            ReturnCode rc = MAdapter.MSDTGetField(m_opaqueContainer, null, out sdtField);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return sdtField;
            }

            Utilities.GuardAgainstFail(rc, "Failed to get next field from IStreamContainer", true);
            // Returned in place of sdtField for every non-OK code that GuardAgainstFail does not
            // stop, so callers of GetNext must be prepared to receive null.
            return null;
        }

        /// <summary>
        /// Returns a nested map field. On failure only GuardAgainstNotOk is consulted; unlike the
        /// scalar getters, there is no end-of-stream guard.
        /// </summary>
        public IMapContainer GetMap()
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot get map field from a closed IStreamContainer");
            }

            IMapContainer container;
            ReturnCode rc = MAdapter.MSDTGetMap(m_opaqueContainer, null, out container);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return container;
            }

            // If the guard lets the code through, the out value from the failed native call is
            // returned unchanged.
            Utilities.GuardAgainstNotOk(rc, "Failed to get sub map field in IStreamContainer", true);
            return container;
        }

        /// <summary>
        /// Returns a nested stream field, with the same single-guard failure handling as GetMap.
        /// </summary>
        public IStreamContainer GetStream()
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot get stream field from a closed IStreamContainer");
            }

            IStreamContainer container;
            ReturnCode rc = MAdapter.MSDTGetStream(m_opaqueContainer, null, out container);
            if (rc == ReturnCode.TALVOVIO_OK)
            {
                return container;
            }

            // As in GetMap, a non-OK code that the guard does not stop still returns the out
            // value.
            Utilities.GuardAgainstNotOk(rc, "Failed to get sub stream field in IStreamContainer", true);
            return container;
        }

        /// <summary>
        /// Builds a new map inside this stream through InteropUtilities. It passes
        /// GetUnmanagedHandle() rather than m_opaqueContainer, with null as the second argument.
        /// This method checks no return code itself.
        /// </summary>
        public IMapContainer CreateMap()
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot create a map within a closed IStreamContainer");
            }

            return InteropUtilities.SDTCreateMapInContainer(GetUnmanagedHandle(), null);
        }

        /// <summary>
        /// Builds a new nested stream the same way CreateMap builds a map, with the same handle,
        /// the same null second argument, and no return-code check in this method.
        /// </summary>
        public IStreamContainer CreateStream()
        {
            if (m_isClosed == Utilities.TRUE)
            {
                throw new InvalidOperationException("Cannot create a stream within a closed IStreamContainer");
            }

            return InteropUtilities.SDTCreateStreamInContainer(GetUnmanagedHandle(), null);
        }

        #endregion
    }
}
