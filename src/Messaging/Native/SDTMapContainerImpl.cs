/*
 * Exposes a map of named, typed fields that lives in native memory behind an opaque handle, so
 * managed code can add, read, delete and iterate those fields. Each public method follows the same
 * path: it rejects use after the container is closed, rejects a null name or value, calls the
 * matching MAdapter function with the inherited handle, and turns any ReturnCode other than
 * TALVOVIO_OK into an exception through the Utilities guards. Several unsigned or narrow native
 * types travel in wider signed .NET types, so the matching Add methods check the range before
 * calling into native code. Nested maps and streams are created through InteropUtilities from the
 * same handle.
 */
using System;
using System.Collections.Generic;

using BrireRen.Talvovio.Messaging.SDT;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging.Native
{
    /// <summary>
    /// Declares no instance fields. The handle, the closed flag and the optional unmanaged byte
    /// buffer all come from ContainerBase, and AddSDTContainer also casts other containers to
    /// ContainerBase to reach their handles.
    /// </summary>
    internal class SDTMapContainerImpl : ContainerBase, IMapContainer
    {
        /// <summary>
        /// Wraps an existing handle with no byte buffer by passing IntPtr.Zero and a size of 0 to
        /// the three-argument constructor.
        /// </summary>
        internal SDTMapContainerImpl(IntPtr opaqueMapContainer)
            : this(opaqueMapContainer, IntPtr.Zero, 0)
        {
        }

        /// <summary>
        /// Passes the handle, the buffer pointer and the buffer size straight to ContainerBase and
        /// adds nothing of its own.
        /// </summary>
        internal SDTMapContainerImpl(IntPtr opaqueMapContainer,
                       IntPtr unmanagedByteBuffer,
                       Int32 unmanagedByteBufferSize)
            : base(opaqueMapContainer, unmanagedByteBuffer, unmanagedByteBufferSize)
        {
        }

        /// <summary>
        /// Removes one named field. It tests for NOT_FOUND before calling the general guard, so a
        /// missing name always ends as a FieldNotFoundException that carries the name.
        /// </summary>
        public void DeleteField(string name)
        {
            // The closed check runs before the null check, so a closed container reports
            // InvalidOperationException even when the name is null.
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot delete within a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name));
       
            // m_opaqueContainer is the handle inherited from ContainerBase, and every adapter call
            // in this class passes it as its first argument.
            ReturnCode rc = MAdapter.MSDTDeleteField(m_opaqueContainer, name);
            if (rc == ReturnCode.TALVOVIO_OK)
                return;
     
            if (rc == ReturnCode.TALVOVIO_NOT_FOUND)
            {
                throw new FieldNotFoundException(name, name + " not found in IMapContainer");
            }
            // Reached only for codes that are neither TALVOVIO_OK nor TALVOVIO_NOT_FOUND.
            Utilities.GuardAgainstFail(rc, "Failed to delete from IMapContainer with name: " + name);
        }

        /// <summary>
        /// Returns the field stored under name as a generic ISDTField, so the caller does not need
        /// to know its type in advance.
        /// </summary>
        public ISDTField GetField(string name)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot get field within a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name));
       
            // Stays null unless the native call fills it. The value is returned only on
            // TALVOVIO_OK, or as the final fallback at the end of the method.
            ISDTField field = null;
            ReturnCode rc = MAdapter.MSDTGetField(m_opaqueContainer, name, out field);
            if (rc == ReturnCode.TALVOVIO_OK)
                return field;
     
            // The general guard runs before the NOT_FOUND test, which is the reverse of
            // DeleteField. A missing name reaches the FieldNotFoundException below only if
            // GuardAgainstFail returns for TALVOVIO_NOT_FOUND.
            Utilities.GuardAgainstFail(rc, "Failed to get field from IMapContainer with name: " + name);
            if (rc == ReturnCode.TALVOVIO_NOT_FOUND)
            {
                throw new FieldNotFoundException(name, name + " not found in IMapContainer");
            }
            // Reached only when GuardAgainstFail returns for a code that is neither OK nor
            // NOT_FOUND. In that case the caller gets null instead of an exception.
            return null;
        }

        /// <summary>
        /// Shared sentinel that GetNext returns when no field was produced; its Key and Value are
        /// both null. KeyValuePair is a struct, so each return gives the caller its own copy, and
        /// the shared instance cannot be changed through it.
        /// </summary>
        private static readonly
        KeyValuePair<string, ISDTField> NULL_KEY_VALUE =
                        new KeyValuePair<string, ISDTField>(null, null);

        /// <summary>
        /// Walks the map one field per call using a cursor held in the native container. On
        /// TALVOVIO_OK it returns the next key and field. Any other code either throws in
        /// GuardAgainstFail or returns NULL_KEY_VALUE, so callers can test Key for null to see that
        /// no field was produced.
        /// </summary>
        public KeyValuePair<string, ISDTField> GetNext()
        {
            // GetNext takes no name, so the closed flag is its only precondition.
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot get next within a closed IMapContainer");

            ISDTField field = null;
            string key = null;
            // Both out values start as null and are used only when the call returns TALVOVIO_OK.
            ReturnCode rc = MAdapter.MSDTGetNextField(m_opaqueContainer, out key, out field);
            // The key is the name of the field the native cursor has just moved onto, and field is
            // that field's value.
            if (rc == ReturnCode.TALVOVIO_OK)
                return new KeyValuePair<string, ISDTField>(key, field);

            Utilities.GuardAgainstFail(rc, "Failed to get next field from IMapContainer");
            return NULL_KEY_VALUE;
        }

        /// <summary>
        /// Adds a boolean field. On failure the message includes the value as the text True or
        /// False.
        /// </summary>
        public void AddBool(string name, bool value)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot add boolean within a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name), "field's name cannot be null");

            ReturnCode rc = MAdapter.MSDTAddBool(m_opaqueContainer, name, value);
            if (rc == ReturnCode.TALVOVIO_OK)
                return;
     
            // Every code other than OK, including a not-found code, goes to GuardAgainstNotOk.
            // Unlike DeleteField and the getters, the Add methods do not handle any code
            // separately.
            Utilities.GuardAgainstNotOk(rc,
                "Failed to add boolean field in IMapContainer with name: " + name + "  value: " + value);
        }

        /// <summary>
        /// A byte already covers the whole uint8 range of 0 to 255, so this method has no range
        /// check.
        /// </summary>
        public void AddUInt8(string name, byte value)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot add uint8 within a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name), "field's name cannot be null");

            ReturnCode rc = MAdapter.MSDTAddUInt8(m_opaqueContainer, name, value);
            if (rc == ReturnCode.TALVOVIO_OK)
                return;

            Utilities.GuardAgainstNotOk(rc,
                "Failed to add uint8 field in IMapContainer with name: " + name + "  value: " + value);
        }



        /// <summary>
        /// An int8 value is carried in an Int16, so any value outside the SByte range must be
        /// rejected here, before the handle is used.
        /// </summary>
        public void AddInt8(string name, Int16 value)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot add int8 within a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name), "field's name cannot be null");
            // Accepts -128 through 127 inclusive. For example, 127 passes, while 128 and -129 both
            // throw.
            if (value < SByte.MinValue || value > SByte.MaxValue)
            {
                // The message starts with the value, for example "200 is out of range".
                // ArgumentOutOfRangeException also keeps the value as ActualValue.
                throw new ArgumentOutOfRangeException(nameof(value), value, "" + value + " is out of range");
            }

            ReturnCode rc = MAdapter.MSDTAddInt8(m_opaqueContainer, name, value);
            if (rc == ReturnCode.TALVOVIO_OK)
                return;

            Utilities.GuardAgainstNotOk(rc,
                "Failed to add int8 field in IMapContainer with name: " + name + "  value: " + value);
        }

        /// <summary>
        /// A uint16 value is carried in an Int32, so its full range of 0 to 65535 fits in a signed
        /// type.
        /// </summary>
        public void AddUInt16(string name, Int32 value)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot add uint16 within a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name), "field's name cannot be null");
            // 0 and 65535 pass, while -1 and 65536 throw.
            if (value < 0 || value > UInt16.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "" + value + " is out of range");
            }

            ReturnCode rc = MAdapter.MSDTAddUInt16(m_opaqueContainer, name, value);
            if (rc == ReturnCode.TALVOVIO_OK)
                return;

            Utilities.GuardAgainstNotOk(rc,
                "Failed to add uint16 field in IMapContainer with name: " + name + "  value: " + value);
        }

        /// <summary>
        /// Int16 matches int16 exactly, so only the closed flag and the name are checked.
        /// </summary>
        public void AddInt16(string name, Int16 value)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot add int16 within a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name), "field's name cannot be null");

            ReturnCode rc = MAdapter.MSDTAddInt16(m_opaqueContainer, name, value);
            if (rc == ReturnCode.TALVOVIO_OK)
                return;

            Utilities.GuardAgainstNotOk(rc,
                "Failed to add int16 field in IMapContainer with name: " + name + "  value: " + value);
        }

        /// <summary>
        /// A uint32 value is carried in an Int64 so that values above Int32.MaxValue can be passed.
        /// </summary>
        public void AddUInt32(string name, Int64 value)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot add uint32 within a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name), "field's name cannot be null");
            // UInt32.MaxValue is 4294967295 and widens to Int64 with no loss, so the upper bound
            // compares exactly. 4294967295 passes and 4294967296 throws.
            if (value < 0 || value > UInt32.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "" + value + " is out of range");
            }

            ReturnCode rc = MAdapter.MSDTAddUInt32(m_opaqueContainer, name, value);
            if (rc == ReturnCode.TALVOVIO_OK)
                return;

            Utilities.GuardAgainstNotOk(rc,
                "Failed to add uint32 field in IMapContainer with name: " + name + "  value: " + value);
        }

        /// <summary>
        /// Int32 covers the whole int32 range, so this method has no range check.
        /// </summary>
        public void AddInt32(string name, Int32 value)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot add int32 within a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name), "field's name cannot be null");

            ReturnCode rc = MAdapter.MSDTAddInt32(m_opaqueContainer, name, value);
            if (rc == ReturnCode.TALVOVIO_OK)
                return;

            Utilities.GuardAgainstNotOk(rc,
                "Failed to add int32 field in IMapContainer with name: " + name + " value: " + value);
        }

        /// <summary>
        /// Int64 covers the whole int64 range, so only the closed flag and the name are checked.
        /// </summary>
        public void AddInt64(string name, Int64 value)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot add int64 within a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name), "field's name cannot be null");

            ReturnCode rc = MAdapter.MSDTAddInt64(m_opaqueContainer, name, value);
            if (rc == ReturnCode.TALVOVIO_OK)
                return;

            Utilities.GuardAgainstNotOk(rc,
                "Failed to add int64 field in IMapContainer with name: " + name + " value: " + value);
        }

        /// <summary>
        /// A uint64 value is carried in an Int64, so only values from 0 to Int64.MaxValue
        /// (9223372036854775807) can be passed through this signature.
        /// </summary>
        public void AddUInt64(string name, Int64 value)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot add uint64 within a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name), "field's name cannot be null");
            // Only negative values are rejected. For example, -1 throws, while 0 and
            // Int64.MaxValue pass.
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "" + value + " is out of range");
            }

            ReturnCode rc = MAdapter.MSDTAddUInt64(m_opaqueContainer, name, value);
            if (rc == ReturnCode.TALVOVIO_OK)
                return;

            Utilities.GuardAgainstNotOk(rc,
                "Failed to add uint64 field in IMapContainer with name: " + name + " value: " + value);
        }

        /// <summary>
        /// A .NET char is one UTF-16 code unit, and this method makes no range check on it before
        /// the adapter call.
        /// </summary>
        public void AddChar(string name, char value)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot add char within a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name), "field's name cannot be null");

            ReturnCode rc = MAdapter.MSDTAddChar(m_opaqueContainer, name, value);
            if (rc == ReturnCode.TALVOVIO_OK)
                return;

            Utilities.GuardAgainstNotOk(rc,
                "Failed to add char field in IMapContainer with name: " + name + " value: " + value);
        }

        /// <summary>
        /// NaN and infinity are not checked here; the value goes to the adapter exactly as given.
        /// </summary>
        public void AddFloat(string name, float value)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot add float within a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name), "field's name cannot be null");

            ReturnCode rc = MAdapter.MSDTAddFloat(m_opaqueContainer, name, value);
            if (rc == ReturnCode.TALVOVIO_OK)
                return;

            Utilities.GuardAgainstNotOk(rc,
                "Failed to add float field in IMapContainer with name: " + name + " value: " + value);
        }

        public void AddDouble(string name, double value)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot add double within a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name), "field's name cannot be null");

            ReturnCode rc = MAdapter.MSDTAddDouble(m_opaqueContainer, name, value);
            if (rc == ReturnCode.TALVOVIO_OK)
                return;

            Utilities.GuardAgainstNotOk(rc,
                "Failed to add double field in IMapContainer with name: " + name + " value: " + value);
        }

        /// <summary>
        /// Both the name and the value must be non-null, but an empty string is not rejected here.
        /// </summary>
        public void AddString(string name, string value)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot add string within a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name), "field's name cannot be null");
            if (value == null) throw new ArgumentNullException(nameof(value));

            ReturnCode rc = MAdapter.MSDTAddString(m_opaqueContainer, name, value);
            if (rc == ReturnCode.TALVOVIO_OK)
                return;

            // The whole string value is placed in the failure message, so a long value produces a
            // long exception message.
            Utilities.GuardAgainstNotOk(rc,
                "Failed to add string field in IMapContainer with name: " + name + " value: " + value);
        }

        /// <summary>
        /// The destination must be non-null. It is passed to the adapter as the interface object,
        /// not as a handle.
        /// </summary>
        public void AddDestination(string name, IDestination destination)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot add destination within a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name), "field's name cannot be null");
            if (destination == null)
                throw new ArgumentNullException(nameof(destination), "field's value cannot be null");

            ReturnCode rc = MAdapter.MSDTAddDestination(m_opaqueContainer, name, destination);
            if (rc == ReturnCode.TALVOVIO_OK)
                return;

            // String concatenation calls the destination's ToString to build this message.
            Utilities.GuardAgainstNotOk(rc,
                "Failed to add detstination field in IMapContainer with name: " + name
                        + " value: " + destination);
        }

        /// <summary>
        /// The array must be non-null, but an empty array is not rejected here.
        /// </summary>
        public void AddByteArray(string name, byte[] values)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot add byte array within a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name), "field's name cannot be null");
            if (values == null) throw new ArgumentNullException(nameof(values), "field's values cannot be null");

            ReturnCode rc = MAdapter.MSDTAddByteArray(m_opaqueContainer, name, values);
            if (rc == ReturnCode.TALVOVIO_OK)
                return;

            // The message reports only the length, not the contents. For example, a 1024-byte
            // array is reported as "length: 1024".
            Utilities.GuardAgainstNotOk(rc,
                "Failed to add byte array field in IMapContainer with name: " + name
                + " length: " + values.Length);
        }

        /// <summary>
        /// Adds a field that has a name but no value. GetNull is the matching reader.
        /// </summary>
        public void AddNull(string name)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot add null field within a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name), "field's name cannot be null");

            ReturnCode rc = MAdapter.MSDTAddNull(m_opaqueContainer, name);
            if (rc == ReturnCode.TALVOVIO_OK)
                return;

            Utilities.GuardAgainstNotOk(rc,
                "Failed to add null field in IMapContainer with name: " + name);
        }

        /// <summary>
        /// The message must be non-null. On failure only the field name appears in the exception
        /// text.
        /// </summary>
        public void AddSmfMsg(string name, ISmfMessage message)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot add smf message within a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name), "field's name cannot be null");
            if (message == null) throw new ArgumentNullException(nameof(message), "field's value cannot be null");

            ReturnCode rc = MAdapter.MSDTAddSmfMsg(m_opaqueContainer, name, message);
            if (rc == ReturnCode.TALVOVIO_OK)
                return;

            Utilities.GuardAgainstNotOk(rc,
                "Failed to add smf message field in IMapContainer with name: " + name);
        }

        /// <summary>
        /// The unknown field must be non-null and is passed to the adapter as the interface object.
        /// </summary>
        public void AddUnknownField(string name, IUnknownSDTField unknownField)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot add unknown field to a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name), "field's name cannot be null");
            if (unknownField == null) throw new ArgumentNullException(nameof(unknownField));

            ReturnCode rc = MAdapter.MSDTAddUnknownField(m_opaqueContainer, name, unknownField);
            if (rc == ReturnCode.TALVOVIO_OK)
                return;
            Utilities.GuardAgainstNotOk(rc,
                "Failed to add unknown field to IMapContainer with name: " + name);
        }

        /// <summary>
        /// Embeds another container as a field by passing that container's unmanaged handle, not a
        /// managed object.
        /// </summary>
        public void AddSDTContainer(string name, ISDTContainer container)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot add an ISDTContainer instance to a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name), "field's name cannot be null");
            if (container == null) throw new ArgumentNullException(nameof(container));

            // The cast requires the container to derive from ContainerBase; any other
            // ISDTContainer throws InvalidCastException here, after the null check.
            // GetUnmanagedHandle then supplies that container's native handle.
            ReturnCode rc = MAdapter.MSDTAddSDTContainer(m_opaqueContainer, name,
                                        ((ContainerBase)container).GetUnmanagedHandle());
            if (rc == ReturnCode.TALVOVIO_OK)
                return;

            Utilities.GuardAgainstNotOk(rc,
                "Failed to add an ISDTContainer field to IMapContainer with name: "
                        + name);
        }

        /// <summary>
        /// Every typed getter has this shape: OK returns the out value, a missing field becomes
        /// FieldNotFoundException through the first guard, and any other code goes to
        /// GuardAgainstNotOk.
        /// </summary>
        public bool GetBool(string name)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot get bool field from a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name));
        
            bool result;
            ReturnCode rc = MAdapter.MSDTGetBool(m_opaqueContainer, name, out result);
            if (rc == ReturnCode.TALVOVIO_OK)
                return result;

            // Runs before the general guard so that a missing name is reported as not found rather
            // than as a general failure.
            Utilities.GuardAgainstFieldNotFound(rc, name, name + " not found in IMapContainer");
            Utilities.GuardAgainstNotOk(rc,
                "Failed to get bool field in IMapContainer with name: " + name);
            // Reached only if both guards return. C# requires the adapter to assign the out
            // parameter, so this returns whatever the adapter wrote.
            return result;
        }

        /// <summary>
        /// Returns the field as a byte, the same type AddUInt8 accepts.
        /// </summary>
        public byte GetUInt8(string name)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot get uint8 field from a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name));
        
            byte result;
            ReturnCode rc = MAdapter.MSDTGetUInt8(m_opaqueContainer, name, out result);
            if (rc == ReturnCode.TALVOVIO_OK)
                return result;
     
            Utilities.GuardAgainstFieldNotFound(rc, name, name + " not found in IMapContainer");
            Utilities.GuardAgainstNotOk(rc,
                "Failed to get uint8 field in IMapContainer with name: " + name);
            return result;
        }

        /// <summary>
        /// Returns Int16, the same wider type that AddInt8 accepts for int8 values.
        /// </summary>
        public Int16 GetInt8(string name)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot get int8 field from a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name));

            Int16 result;
            ReturnCode rc = MAdapter.MSDTGetInt8(m_opaqueContainer, name, out result);
            if (rc == ReturnCode.TALVOVIO_OK)
                return result;
    
            Utilities.GuardAgainstFieldNotFound(rc, name, name + " not found in IMapContainer");
            Utilities.GuardAgainstNotOk(rc,
                "Failed to get int8 field in IMapContainer with name: " + name);
            return result;
        }

        /// <summary>
        /// Returns Int32, the same type AddUInt16 accepts for uint16 values.
        /// </summary>
        public Int32 GetUInt16(string name)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot get uint16 field from a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name));

            Int32 result;
            ReturnCode rc = MAdapter.MSDTGetUInt16(m_opaqueContainer, name, out result);
            if (rc == ReturnCode.TALVOVIO_OK)
                return result;
     
            Utilities.GuardAgainstFieldNotFound(rc, name, name + " not found in IMapContainer");
            Utilities.GuardAgainstNotOk(rc,
                "Failed to get uint16 field in IMapContainer with name: " + name);
            return result;
        }

        /// <summary>
        /// Int16 matches the int16 field type directly.
        /// </summary>
        public Int16 GetInt16(string name)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot get int16 field from a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name));

            Int16 result;
            ReturnCode rc = MAdapter.MSDTGetInt16(m_opaqueContainer, name, out result);
            if (rc == ReturnCode.TALVOVIO_OK)
                return result;
     
            Utilities.GuardAgainstFieldNotFound(rc, name, name + " not found in IMapContainer");
            Utilities.GuardAgainstNotOk(rc,
                "Failed to get int16 field in IMapContainer with name: " + name);
            return result;
        }

        /// <summary>
        /// Returns Int64, the same type AddUInt32 accepts for uint32 values.
        /// </summary>
        public Int64 GetUInt32(string name)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot get uint32 field from a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name));

            Int64 result;
            ReturnCode rc = MAdapter.MSDTGetUInt32(m_opaqueContainer, name, out result);
            if (rc == ReturnCode.TALVOVIO_OK)
                return result;
     
            Utilities.GuardAgainstFieldNotFound(rc, name, name + " not found in IMapContainer");
            Utilities.GuardAgainstNotOk(rc,
                "Failed to get uint32 field in IMapContainer with name: " + name);
            return result;
        }

        /// <summary>
        /// Int32 matches the int32 field type directly.
        /// </summary>
        public Int32 GetInt32(string name)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot get int32 field from a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name));

            Int32 result;
            ReturnCode rc = MAdapter.MSDTGetInt32(m_opaqueContainer, name, out result);
            if (rc == ReturnCode.TALVOVIO_OK)
                return result;
      
            Utilities.GuardAgainstFieldNotFound(rc, name, name + " not found in IMapContainer");
            Utilities.GuardAgainstNotOk(rc,
                "Failed to get int32 field in IMapContainer with name: " + name);
            return result;
        }

        /// <summary>
        /// Int64 matches the int64 field type directly.
        /// </summary>
        public Int64 GetInt64(string name)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot get int64 field from a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name));

            Int64 result;
            ReturnCode rc = MAdapter.MSDTGetInt64(m_opaqueContainer, name, out result);
            if (rc == ReturnCode.TALVOVIO_OK)
                return result;
     
            Utilities.GuardAgainstFieldNotFound(rc, name, name + " not found in IMapContainer");
            Utilities.GuardAgainstNotOk(rc,
                "Failed to get int64 field in IMapContainer with name: " + name);
            return result;
        }

        /// <summary>
        /// Returns Int64, the same type AddUInt64 accepts for uint64 values.
        /// </summary>
        public Int64 GetUInt64(string name)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot get uint64 field from a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name));

            Int64 result;
            ReturnCode rc = MAdapter.MSDTGetUInt64(m_opaqueContainer, name, out result);
            if (rc == ReturnCode.TALVOVIO_OK)
                return result;
     
            Utilities.GuardAgainstFieldNotFound(rc, name, name + " not found in IMapContainer");
            Utilities.GuardAgainstNotOk(rc,
                "Failed to get uint64 field in IMapContainer with name: " + name);
            return result;
        }

        /// <summary>
        /// Returns the field as one UTF-16 char, the type AddChar accepts.
        /// </summary>
        public char GetChar(string name)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot get char field from a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name));

            Char result;
            ReturnCode rc = MAdapter.MSDTGetChar(m_opaqueContainer, name, out result);
            if (rc == ReturnCode.TALVOVIO_OK)
                return result;
     
            Utilities.GuardAgainstFieldNotFound(rc, name, name + " not found in IMapContainer");
            Utilities.GuardAgainstNotOk(rc,
                "Failed to get char field in IMapContainer with name: "
                        + name);
            return result;
        }

        /// <summary>
        /// The float comes back through the out parameter and is not checked for NaN or infinity.
        /// </summary>
        public float GetFloat(string name)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot get float field from a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name));

            float result;
            ReturnCode rc = MAdapter.MSDTGetFloat(m_opaqueContainer, name, out result);
            if (rc == ReturnCode.TALVOVIO_OK)
                return result;
      
            Utilities.GuardAgainstFieldNotFound(rc, name, name + " not found in IMapContainer");
            Utilities.GuardAgainstNotOk(rc,
                "Failed to get float field in IMapContainer with name: " + name);
            return result;
        }

        /// <summary>
        /// The double comes back through the out parameter and is not checked for NaN or infinity.
        /// </summary>
        public double GetDouble(string name)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot get double field from a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name));

            double result;
            ReturnCode rc = MAdapter.MSDTGetDouble(m_opaqueContainer, name, out result);
            if (rc == ReturnCode.TALVOVIO_OK)
                return result;
    
            Utilities.GuardAgainstFieldNotFound(rc, name, name + " not found in IMapContainer");
            Utilities.GuardAgainstNotOk(rc,
                "Failed to get double field in IMapContainer with name: " + name);
            return result;
        }

        /// <summary>
        /// Follows the same guard order as the other getters; the string is whatever the adapter
        /// put in the out parameter.
        /// </summary>
        public string GetString(string name)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot get string field from a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name));

            string result;
            ReturnCode rc = MAdapter.MSDTGetString(m_opaqueContainer, name, out result);
            if (rc == ReturnCode.TALVOVIO_OK)
                return result;
     
            Utilities.GuardAgainstFieldNotFound(rc, name, name + " not found in IMapContainer");
            Utilities.GuardAgainstNotOk(rc,
                "Failed to get string field in IMapContainer with name: " + name);
            return result;
        }

        /// <summary>
        /// Returns the destination object that the adapter put in the out parameter.
        /// </summary>
        public IDestination GetDestination(string name)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot get destination field from a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name));

            IDestination result;
            ReturnCode rc = MAdapter.MSDTGetDestination(m_opaqueContainer, name, out result);
            if (rc == ReturnCode.TALVOVIO_OK)
                return result;
     
            Utilities.GuardAgainstFieldNotFound(rc, name, name + " not found in IMapContainer");
            Utilities.GuardAgainstNotOk(rc,
                "Failed to get destination field in IMapContainer with name: " + name);
            return result;
        }

        /// <summary>
        /// Returns the array that the adapter put in the out parameter. The caller gets the
        /// adapter's array reference, not a copy made here.
        /// </summary>
        public byte[] GetByteArray(string name)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot get byte array field from a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name));

            byte[] result;
            ReturnCode rc = MAdapter.MSDTGetByteArray(m_opaqueContainer, name, out result);
            if (rc == ReturnCode.TALVOVIO_OK)
                return result;
     
            Utilities.GuardAgainstFieldNotFound(rc, name, name + " not found in IMapContainer");
            Utilities.GuardAgainstNotOk(rc,
                "Failed to get byte array field in IMapContainer with name: " + name);
            return result;
        }

        /// <summary>
        /// Returns nothing. It completes quietly only when the adapter reports OK for the name, and
        /// otherwise throws through the same two guards as the other getters.
        /// </summary>
        public void GetNull(string name)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot get null field from a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name));

            ReturnCode rc = MAdapter.MSDTGetNull(m_opaqueContainer, name);
            if (rc == ReturnCode.TALVOVIO_OK)
                return;
     
            Utilities.GuardAgainstFieldNotFound(rc, name, name + " not found in IMapContainer");
            Utilities.GuardAgainstNotOk(rc,
                "Failed to get(skip over) null field in IMapContainer with name: " + name);
        }

        /// <summary>
        /// Returns the message object that the adapter put in the out parameter.
        /// </summary>
        public ISmfMessage GetSmfMsg(string name)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot get SmfMsg field from a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name));

            ISmfMessage result;
            ReturnCode rc = MAdapter.MSDTGetSmfMsg(m_opaqueContainer, name, out result);
            if (rc == ReturnCode.TALVOVIO_OK)
                return result;
      
            Utilities.GuardAgainstFieldNotFound(rc, name, name + " not found in IMapContainer");
            Utilities.GuardAgainstNotOk(rc,
                "Failed to get SmfMsg field in IMapContainer with name: " + name);
            return result;
        }

        /// <summary>
        /// Returns a nested map as the IMapContainer that the adapter put in the out parameter.
        /// </summary>
        public IMapContainer GetMap(string name)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot get map field from a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name));

            IMapContainer result;
            ReturnCode rc = MAdapter.MSDTGetMap(m_opaqueContainer, name, out result);
            if (rc == ReturnCode.TALVOVIO_OK)
                return result;

            Utilities.GuardAgainstFieldNotFound(rc, name, name + " not found in IMapContainer");
            Utilities.GuardAgainstNotOk(rc,
                "Failed to get sub map field in IMapContainer with name: " + name);
            return result;
        }

        /// <summary>
        /// Returns a nested stream as the IStreamContainer that the adapter put in the out
        /// parameter.
        /// </summary>
        public IStreamContainer GetStream(string name)
        {
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot get stream field from a closed IMapContainer");
            if (name == null) throw new ArgumentNullException(nameof(name));

            IStreamContainer result;
            ReturnCode rc = MAdapter.MSDTGetStream(m_opaqueContainer, name, out result);
            if (rc == ReturnCode.TALVOVIO_OK)
                return result;

            Utilities.GuardAgainstFieldNotFound(rc, name, name + " not found in IMapContainer");
            Utilities.GuardAgainstNotOk(rc,
                "Failed to get sub stream field in IMapContainer with name: " + name);
            return result;
        }

        /// <summary>
        /// The null check runs before the closed check here, unlike every other method in this
        /// class, so a null name on a closed container gives ArgumentNullException.
        /// </summary>
        public IMapContainer CreateMap(string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot create a map within a closed IMapContainer");
            // Uses GetUnmanagedHandle instead of m_opaqueContainer and returns whatever map
            // InteropUtilities creates under the name.
            return InteropUtilities.SDTCreateMapInContainer(GetUnmanagedHandle(), name);
        }

        /// <summary>
        /// Follows the same order as CreateMap: the name is checked for null before the closed
        /// flag.
        /// </summary>
        public IStreamContainer CreateStream(string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (m_isClosed == Utilities.TRUE)
                throw new InvalidOperationException("Cannot create a stream within a closed IMapContainer");
            // Returns the stream that InteropUtilities creates under the name inside this
            // container's handle.
            return InteropUtilities.SDTCreateStreamInContainer(GetUnmanagedHandle(), name);
        }
    }
}
