using System;
using System.Collections.Generic;
using BrireRen.Talvovio.Messaging.Native;
using BrireRen.Serdes;
using BrireRen.Talvovio.Messaging.SDT;
using BrireRen.Talvovio.Utils.Logger;


namespace BrireRen.Talvovio.Messaging.Serialization
{
    /// <summary>
    /// Extensions to <see cref="IMessage"/>
    /// </summary>
    /// <remarks>
    /// Because .NET does not have a central 'IMessage' class (unlike Java), these methods
    /// cannot be implemented as intended via extending an existing class.
    /// </remarks>
    public static class MessageSerializationExtensions
    {
        static readonly ISolLogger logger = SolLogManager.GetCurrentClassSolLogger(typeof(MessageSerializationExtensions));


        /// <summary>
        /// Like in the Java API, the generics type will provide the 'T' type for the object being serialized to the message.
        /// For the binary data form, this must represent the payload type. For frameworks with well-defined top-level class structures,
        /// this may only be the payload type. Headers produced by the serializer are written to the message's user property map.
        /// </summary>
        /// <typeparam name="T">the type of the object being serialized</typeparam>
        /// <param name="msg">the message</param>
        /// <param name="serializer">serializer to use when performing operation</param>
        /// <param name="data">object to be serialized</param>
        /// <param name="destination">the destination to be used when serializing the object. May be null or default, in which case
        /// the message destination is used.</param>
        public static void Serialize<T>(this IMessage msg, ISerializer<T> serializer, T data, IDestination destination = null)
        {
            // An explicit destination wins; otherwise the message's own destination is used, which
            // may itself be null.
            if (destination == null)
            {
                destination = msg.Destination;
            }

            // The serializer fills this during the call. Only what it adds is copied into the user
            // property map below.
            IDictionary<string, object> headers = new Dictionary<string, object>();
            // SPECIAL CASE!
            // If you rely on the messageType as part of this serializer, assert a compatible message type instead and ignore this header.

            if (!(msg is BasicMessageImpl))
            {
                // Only messages backed by BasicMessageImpl can be serialized. Any other
                // implementation is logged and rejected before the serializer runs, so its payload
                // and headers stay unchanged.
                string errorMessage = string.Format("Caller requested message of type {0} be serialized, but the provided message type did not have the required backing.", msg.GetType().FullName);
                if (logger.IsWarnEnabled)
                {
                    logger.Warn(errorMessage);
                }
                throw new SerializationException(errorMessage);
            }

            // When neither the argument nor the message has a destination, the serializer receives
            // an empty string as the name rather than null.
            string payloadDestination = destination?.Name ?? string.Empty;
            // The payload is written before any header is converted. If a later header fails, the
            // message keeps the new payload and any headers already added.
            msg.BinaryAttachment = serializer.Serialize(payloadDestination, data, headers);

            // With no headers, the user property map is neither created nor rewound.
            if (headers.Count > 0)
            {
                IMapContainer msgProperties = msg.UserPropertyMap;
                if (msgProperties == null)
                {
                    msgProperties = msg.CreateUserPropertyMap();
                }

                // Each branch matches one exact boxed type. A value of any other type, such as
                // decimal or a nested collection, falls through to the final else and aborts
                // serialization.
                foreach (KeyValuePair<string, object> header in headers)
                {
                    // Avoid mixing types when setting headers. If they happen to pass through the serialization mechanism, that's fine.
                    msgProperties.DeleteField(header.Key);

                    if (header.Value is string stringValue)
                    {
                        msgProperties.AddString(header.Key, stringValue);
                    }
                    else if (header.Value is long longValue)
                    {
                        msgProperties.AddInt64(header.Key, longValue);
                    }
                    else if (header.Value == null)
                    {
                        // Null reaches this branch because the type patterns above never match
                        // null. Handling it here also keeps header.Value.GetType() in the final
                        // branch from seeing null.
                        msgProperties.AddNull(header.Key);
                    }
                    else if (header.Value is bool boolValue)
                    {
                        msgProperties.AddBool(header.Key, boolValue);
                    }
                    else if (header.Value is byte[] byteArrayValue)
                    {
                        msgProperties.AddByteArray(header.Key, byteArrayValue);
                    }
                    else if (header.Value is byte byteValue)
                    {
                        msgProperties.AddUInt8(header.Key, byteValue);
                    }
                    else if (header.Value is sbyte sbyteValue)
                    {
                        msgProperties.AddInt8(header.Key, sbyteValue);
                    }
                    else if (header.Value is ushort ushortValue)
                    {
                        msgProperties.AddUInt16(header.Key, ushortValue);
                    }
                    else if (header.Value is short shortValue)
                    {
                        msgProperties.AddInt16(header.Key, shortValue);
                    }
                    else if (header.Value is uint uintValue)
                    {
                        msgProperties.AddUInt32(header.Key, uintValue);
                    }
                    else if (header.Value is int intValue)
                    {
                        msgProperties.AddInt32(header.Key, intValue);
                    }
                    else if (header.Value is ulong ulongValue)
                    {
                        // AddUInt64 takes a long. In an unchecked context, a value above
                        // long.MaxValue wraps, so 18446744073709551615 is stored as -1.
                        msgProperties.AddUInt64(header.Key, (long)ulongValue);
                    }
                    else if (header.Value is char charValue)
                    {
                        msgProperties.AddChar(header.Key, charValue);
                    }
                    else if (header.Value is float floatValue)
                    {
                        msgProperties.AddFloat(header.Key, floatValue);
                    }
                    else if (header.Value is double doubleValue)
                    {
                        msgProperties.AddDouble(header.Key, doubleValue);
                    }
                    else
                    {
                        string errorMessage = string.Format("Caller requested header value {0} be assigned to header key {1}, but the value's type {2} is not supported", header.Value, header.Key, header.Value.GetType().FullName);
                        if (logger.IsWarnEnabled)
                        {
                            logger.Warn(errorMessage);
                        }
                        throw new SerializationException(errorMessage);
                    }
                }
                // Rewinds the map's cursor so a later HasNext/GetNext pass, such as the one in
                // Deserialize, starts from the first field.
                msg.UserPropertyMap.Rewind();
            }
        }


        /// <summary>
        /// Like in the Java API, the generics type will provide the 'T' type for the object being deserialized to from the message.
        /// For the binary data form, this must represent the payload type. For frameworks with well-defined top-level class structures,
        /// this may only be the payload type. Headers of supported types are read from the message's user property map
        /// and passed to the deserializer.
        /// </summary>
        /// <typeparam name="T">the type of the object being deserialized</typeparam>
        /// <param name="msg">the message</param>
        /// <param name="deserializer">deserializer to use when performing operation</param>
        /// <param name="destination">the destination to be used when deserializing the object. May be null or default, in which case
        /// the message destination is used.</param>
        /// <returns>T the defined type from the internal representation</returns>
        public static T Deserialize<T>(this IMessage msg, IDeserializer<T> deserializer, IDestination destination = null)
        {
            ReadOnlySpan<byte> serializedPayload = null;

            BasicMessageImpl msgExt = msg as BasicMessageImpl;
            if (msgExt == null)
            {
                // Same backing requirement as Serialize, checked before any payload is read.
                string errorMessage = string.Format("Caller requested message of type {0} be deserialized, but the provided message type did not have the required backing.", msg.GetType().FullName);
                if (logger.IsWarnEnabled)
                {
                    logger.Warn(errorMessage);
                }
                throw new SerializationException(errorMessage);
            }

            // Container payloads are not supported. 'ISDTContainer' is the root class type.
            ISDTContainer container = SDTUtils.GetContainer(msg);
            // This check must come before GetText, which would otherwise import a container
            // payload as an XML string and pass it to the deserializer. The container is closed
            // before throwing, and this path throws ArgumentException, not SerializationException.
            if (container != null)
            {
                container.Close();
                string errorMessage = "Caller requested message with container payload be deserialized. This payload is not supported for deserialization.";
                if (logger.IsWarnEnabled)
                {
                    logger.Warn(errorMessage);
                }
                throw new ArgumentException(errorMessage);
            }

            // Prefer the text content; otherwise use the binary attachment.
            serializedPayload = null;
            string msgText = SDTUtils.GetText(msg);
            if (msgText != null)
            {
                // Text is handed over as UTF-8 bytes, so "é" becomes the two bytes 0xC3 0xA9.
                serializedPayload = System.Text.Encoding.UTF8.GetBytes(msgText);
            }
            else
            {
                // A null attachment converts to an empty span, so the deserializer receives zero
                // bytes rather than null.
                serializedPayload = msg.BinaryAttachment;
            }

            if (destination == null)
            {
                destination = msg.Destination;
            }

            // Same empty-name fallback as Serialize when no destination is available.
            string payloadDestination = destination?.Name ?? string.Empty;
            IDictionary<string, object> headers = new Dictionary<string, object>();
            // SPECIAL CASE!
            // If you rely on the messageType as part of this serializer, assert a compatible message type instead and ignore this header.
            IMapContainer messageDictionary = msg.UserPropertyMap;
            // Without a user property map, the deserializer gets an empty header dictionary.
            if (messageDictionary != null)
            {
                while (messageDictionary.HasNext())
                {
                    // GetNext advances the map's cursor, so each field is read once per pass.
                    KeyValuePair<string, ISDTField> dictionaryPair = messageDictionary.GetNext();
                    // For details on the dictionary container type keys, see Message.cs UserPropertyMap (specifically GetNext())
                    if (dictionaryPair.Value.Type == SDTFieldType.STRING)
                    {
                        headers.Add(dictionaryPair.Key, dictionaryPair.Value.Value); // Obtain the internal value.
                    }
                    else if (dictionaryPair.Value.Type == SDTFieldType.INT64)
                    {
                        headers.Add(dictionaryPair.Key, dictionaryPair.Value.Value); // Obtain the internal value.
                    }
                    else if (dictionaryPair.Value.Type == SDTFieldType.NULL)
                    {
                        headers.Add(dictionaryPair.Key, dictionaryPair.Value.Value); // Obtain the internal value.
                    }
                    else if (dictionaryPair.Value.Type == SDTFieldType.BOOL)
                    {
                        headers.Add(dictionaryPair.Key, dictionaryPair.Value.Value); // Obtain the internal value.
                    }
                    else if (dictionaryPair.Value.Type == SDTFieldType.BYTEARRAY)
                    {
                        headers.Add(dictionaryPair.Key, dictionaryPair.Value.Value); // Obtain the internal value.
                    }
                    else if (dictionaryPair.Value.Type == SDTFieldType.UINT8)
                    {
                        headers.Add(dictionaryPair.Key, dictionaryPair.Value.Value); // Obtain the internal value.
                    }
                    else if (dictionaryPair.Value.Type == SDTFieldType.INT8)
                    {
                        headers.Add(dictionaryPair.Key, dictionaryPair.Value.Value); // Obtain the internal value.
                    }
                    else if (dictionaryPair.Value.Type == SDTFieldType.UINT16)
                    {
                        headers.Add(dictionaryPair.Key, dictionaryPair.Value.Value); // Obtain the internal value.
                    }
                    else if (dictionaryPair.Value.Type == SDTFieldType.INT16)
                    {
                        headers.Add(dictionaryPair.Key, dictionaryPair.Value.Value); // Obtain the internal value.
                    }
                    else if (dictionaryPair.Value.Type == SDTFieldType.UINT32)
                    {
                        headers.Add(dictionaryPair.Key, dictionaryPair.Value.Value); // Obtain the internal value.
                    }
                    else if (dictionaryPair.Value.Type == SDTFieldType.INT32)
                    {
                        headers.Add(dictionaryPair.Key, dictionaryPair.Value.Value); // Obtain the internal value.
                    }
                    else if (dictionaryPair.Value.Type == SDTFieldType.UINT64)
                    {
                        headers.Add(dictionaryPair.Key, dictionaryPair.Value.Value); // Obtain the internal value.
                    }
                    else if (dictionaryPair.Value.Type == SDTFieldType.WCHAR)
                    {
                        headers.Add(dictionaryPair.Key, dictionaryPair.Value.Value); // Obtain the internal value.
                    }
                    else if (dictionaryPair.Value.Type == SDTFieldType.FLOAT)
                    {
                        headers.Add(dictionaryPair.Key, dictionaryPair.Value.Value); // Obtain the internal value.
                    }
                    else if (dictionaryPair.Value.Type == SDTFieldType.DOUBLE)
                    {
                        headers.Add(dictionaryPair.Key, dictionaryPair.Value.Value); // Obtain the internal value.
                    }
                    else
                    {
                        // Field types with no branch above are dropped with only a debug log, so
                        // the deserializer never sees them. Serialize throws on unsupported types
                        // instead.
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug($"Caller requested message header with key {dictionaryPair.Key} and value {dictionaryPair.Value.Value} be deserialized. This header could not be deserialized because its value type {dictionaryPair.Value.Type} is not supported.");
                        }
                    }
                }
                // Resets the cursor so later readers of UserPropertyMap see every field again.
                // This only runs when the loop completes.
                messageDictionary.Rewind();
            }

            // Header values are passed as the stored field values, boxed in their stored types.
            return deserializer.Deserialize(payloadDestination, serializedPayload, headers);
        }
    };
}
