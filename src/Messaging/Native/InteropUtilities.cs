using System;
using System.Runtime.InteropServices;
using BrireRen.Talvovio.Messaging.Impl;
using BrireRen.Talvovio.Messaging.Native.Interop;
using BrireRen.Talvovio.Messaging.SDT;
using BrireRen.Talvovio.Utils.Logger;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging.Native
{
    /// <summary>
    /// Builds managed objects from native structs and handles, and drives the structured-data calls
    /// that create containers or read a message's text or container payload.
    /// </summary>
    internal static class InteropUtilities
    {
        private static ISolLogger logger = SolLogManager.GetCurrentClassSolLogger(typeof(InteropUtilities));

        /// <summary>
        /// The destination's kind and its unmanaged name. A null destination gives NullDestination,
        /// which clears the field it is set into. The name pointer belongs to the destination
        /// object, so the struct is only valid while that object is alive.
        /// </summary>
        internal static DestinationStruct CreateStructFromIDestination(IDestination destination)
        {
            DestinationStruct result = new DestinationStruct();
            if (destination == null)
            {
                result.destType = DestType.NullDestination;
                result.dest = IntPtr.Zero;
                return result;
            }

            if (destination is ITopic)
            {
                result.destType = destination.Temporary ? DestType.TopicTemp : DestType.Topic;
            }
            else
            {
                result.destType = destination.Temporary ? DestType.QueueTemp : DestType.Queue;
            }
            // Destinations come from this library, which keeps their names in unmanaged memory.
            result.dest = ((AbstractEntity)destination).GetUnmanagedHandle();
            return result;
        }

        /// <summary>
        /// A new destination object of the struct's kind with a copy of its name, or null for
        /// NullDestination.
        /// </summary>
        internal static IDestination CreateIDestinationFromStruct(DestinationStruct destinationStruct)
        {
            string name = Utilities.PtrToStringUTF8(destinationStruct.dest);
            switch (destinationStruct.destType)
            {
                case DestType.Topic:
                    return new NonTemporaryTopicImpl(name, true, false);
                case DestType.TopicTemp:
                    return new TemporaryTopicImpl(name, true, false);
                case DestType.Queue:
                    return new NonTemporaryQueueImpl(name, true);
                case DestType.QueueTemp:
                    return new TemporaryQueueImpl(name, true);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The managed value of a field, typed as the matching container getter returns it. Nested
        /// containers, SMF messages and unknown fields wrap the native handle or bytes, which stay
        /// valid while the parent container or message is alive.
        /// </summary>
        internal static object GetSDTFieldValue(SDTField_Struct field)
        {
            switch (field.type)
            {
                case SDTFieldType.BOOL:
                    return field.boolean != 0;
                case SDTFieldType.UINT8:
                    return field.uint8;
                case SDTFieldType.INT8:
                    return (Int16)field.int8;
                case SDTFieldType.UINT16:
                    return (Int32)field.uint16;
                case SDTFieldType.INT16:
                    return field.int16;
                case SDTFieldType.UINT32:
                    return (Int64)field.uint32;
                case SDTFieldType.INT32:
                    return field.int32;
                case SDTFieldType.UINT64:
                    // Same rule as MAdapter.MSDTGetUInt64: values beyond Int64 are refused.
                    if (field.uint64 > Int64.MaxValue)
                    {
                        throw new OverflowException("Unable to safely cast a UInt64 of value: " + field.uint64.ToString() + " to Int64");
                    }
                    return (Int64)field.uint64;
                case SDTFieldType.INT64:
                    return field.int64;
                case SDTFieldType.WCHAR:
                    return Convert.ToChar(field.wchar);
                case SDTFieldType.FLOAT:
                    return field.float32;
                case SDTFieldType.DOUBLE:
                    return field.float64;
                case SDTFieldType.STRING:
                    return Utilities.PtrToStringUTF8(field.ptr);
                case SDTFieldType.BYTEARRAY:
                    {
                        byte[] bytes = new byte[field.length];
                        if (field.length != 0 && field.ptr != IntPtr.Zero)
                        {
                            Marshal.Copy(field.ptr, bytes, 0, bytes.Length);
                        }
                        return bytes;
                    }
                case SDTFieldType.DESTINATION:
                    return CreateIDestinationFromStruct(field.dest);
                case SDTFieldType.MAP:
                    return new SDTMapContainerImpl(field.ptr);
                case SDTFieldType.STREAM:
                    return new SDTStreamContainerImpl(field.ptr);
                case SDTFieldType.SMF_MESSAGE:
                    return new SMFMessageImpl(field.ptr, field.length);
                case SDTFieldType.UNKNOWN:
                    return new UnknownSDTFieldImpl(field.ptr, field.length);
                default:
                    // NULL and any type without a managed value.
                    return null;
            }
        }

        /// <summary>
        /// Adds a new map under the name (null in a stream) and returns it.
        /// </summary>
        internal static IMapContainer SDTCreateMapInContainer(IntPtr container, string name)
        {
            IntPtr subContainer;
            ReturnCode rc = MAdapter.MSDTCreateSubMap(container, out subContainer, name);
            Utilities.GuardAgainstNotOk(rc, "Failed to create a map in container", true, logger);
            return new SDTMapContainerImpl(subContainer);
        }

        /// <summary>
        /// Adds a new stream under the name (null in a stream) and returns it.
        /// </summary>
        internal static IStreamContainer SDTCreateStreamInContainer(IntPtr container, string name)
        {
            IntPtr subContainer;
            ReturnCode rc = MAdapter.MSDTCreateSubStream(container, out subContainer, name);
            Utilities.GuardAgainstNotOk(rc, "Failed to create a stream in container", true, logger);
            return new SDTStreamContainerImpl(subContainer);
        }

        /// <summary>
        /// Makes a new map the message's binary attachment and returns it. The map belongs to the
        /// message.
        /// </summary>
        internal static IMapContainer SDTCreateMap(IntPtr msg, int initialSize)
        {
            IntPtr container;
            ReturnCode rc = MAdapter.MSDTCreateMapContainerInMessage(msg, out container, initialSize);
            Utilities.GuardAgainstNotOk(rc, "Failed to create a map in message", true, logger);
            return new SDTMapContainerImpl(container);
        }

        /// <summary>
        /// A message-independent map over a new unmanaged buffer of bufferSize bytes, which the
        /// container frees when it is closed.
        /// </summary>
        internal static IMapContainer SDTCreateMap(int bufferSize)
        {
            IntPtr buffer = Marshal.AllocHGlobal(bufferSize);
            IntPtr container;
            ReturnCode rc = MAdapter.MSDTCreateMapContainer(out container, buffer, bufferSize);
            if (rc != ReturnCode.TALVOVIO_OK)
            {
                Marshal.FreeHGlobal(buffer);
                Utilities.GuardAgainstNotOk(rc, "Failed to create a map", true, logger);
            }
            return new SDTMapContainerImpl(container, buffer, bufferSize);
        }

        /// <summary>
        /// Makes a new stream the message's binary attachment and returns it. The stream belongs to
        /// the message.
        /// </summary>
        internal static IStreamContainer SDTCreateStream(IntPtr msg, int initialSize)
        {
            IntPtr container;
            ReturnCode rc = MAdapter.MSDTCreateStreamContainerInMessage(msg, out container, initialSize);
            Utilities.GuardAgainstNotOk(rc, "Failed to create a stream in message", true, logger);
            return new SDTStreamContainerImpl(container);
        }

        /// <summary>
        /// A message-independent stream over a new unmanaged buffer of bufferSize bytes, which the
        /// container frees when it is closed.
        /// </summary>
        internal static IStreamContainer SDTCreateStream(int bufferSize)
        {
            IntPtr buffer = Marshal.AllocHGlobal(bufferSize);
            IntPtr container;
            ReturnCode rc = MAdapter.MSDTCreateStreamContainer(out container, buffer, bufferSize);
            if (rc != ReturnCode.TALVOVIO_OK)
            {
                Marshal.FreeHGlobal(buffer);
                Utilities.GuardAgainstNotOk(rc, "Failed to create a stream", true, logger);
            }
            return new SDTStreamContainerImpl(container, buffer, bufferSize);
        }

        /// <summary>
        /// The map or stream held in the message's binary attachment, or null when the attachment
        /// is absent or is not a container.
        /// </summary>
        internal static ISDTContainer SDTGetContainer(IntPtr msg)
        {
            ISDTField field;
            ReturnCode rc = MAdapter.MSDTGetFieldFromBinaryAttachment(msg, out field);
            if (rc != ReturnCode.TALVOVIO_OK)
            {
                Utilities.GuardAgainstFail(rc, "Failed to get the container of a message", true, logger);
                return null;
            }
            if (field.Type == SDTFieldType.MAP || field.Type == SDTFieldType.STREAM)
            {
                return (ISDTContainer)field.Value;
            }
            return null;
        }

        internal static void SDTSetContainerInMsgBinaryAttachment(IntPtr msg, IntPtr container)
        {
            ReturnCode rc = MAdapter.MSDTSetBinaryAttachmentContainer(msg, container);
            Utilities.GuardAgainstNotOk(rc, "Failed to set the container of a message", true, logger);
        }

        /// <summary>
        /// The message's text content, or null when it has none or it cannot be read.
        /// </summary>
        internal static string SDTGetText(IntPtr msg)
        {
            IntPtr text = IntPtr.Zero;
            ReturnCode rc = MAdapter.MSDTGetTextFromBinaryAttachment(msg, ref text);
            if (rc != ReturnCode.TALVOVIO_OK)
            {
                return null;
            }
            return Utilities.PtrToStringUTF8(text);
        }

        internal static void SDTSetText(IntPtr msg, string text)
        {
            ReturnCode rc = MAdapter.MSDTSetTextToBinaryAttachment(msg, text);
            Utilities.GuardAgainstNotOk(rc, "Failed to set the text of a message", true, logger);
        }
    }
}
