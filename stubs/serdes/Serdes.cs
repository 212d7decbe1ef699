// Stand-in for an outside serializer package that no registry here serves: only the members that
// src/Messaging/Serialization/MessageSerializationExtensions.cs calls.
using System;
using System.Collections.Generic;

namespace BrireRen.Serdes
{
    /// <summary>
    /// Turns a value of type T into the bytes of a message payload. Headers the serializer adds to
    /// <paramref name="headers"/> are written to the message's user property map by the caller.
    /// </summary>
    public interface ISerializer<T>
    {
        byte[] Serialize(string destinationName, T data, IDictionary<string, object> headers);
    }

    /// <summary>
    /// Turns the bytes of a message payload, with the message's headers, back into a value of type T.
    /// </summary>
    public interface IDeserializer<T>
    {
        T Deserialize(string destinationName, ReadOnlySpan<byte> data, IDictionary<string, object> headers);
    }

    /// <summary>
    /// Thrown when a message cannot be serialized or deserialized.
    /// </summary>
    public class SerializationException : Exception
    {
        public SerializationException(string message) : base(message)
        {
        }
    }
}
