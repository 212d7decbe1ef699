using BrireRen.Talvovio.Messaging.Adapter;

namespace BrireRen.Talvovio.Messaging.SDT
{
    /// <summary>
    /// Provides static utility methods for Structured Data Type (SDT) objects.
    /// </summary>
    public class SDTUtils
    {
        /// <summary>
        /// This is resolved once, when the class is first used. Every method below forwards to it,
        /// so handling of null arguments and failures comes from the adapter, not from this class.
        /// </summary>
        private static readonly ISDTUtils ADAPTER = SDTUtilsAdapter.Instance;

        /// <summary>
        /// Returns the message text content as a String, or null if the
        /// message does not contain text or text could not be retrieved.
        /// Use of this method will not define the messages text content - use
        /// <see cref="IMessage.BinaryAttachment" /> or <see cref="IMessage.XmlContent" /> .
        /// If only an SDT container payload is present, the container will be imported
        /// into an XML string, which is returned by this method. If there are non-printable
        /// ASCII characters in any <code>String</code> fields, they may appear in an incompatible
        /// form. For example, if a UTF-8-encoded <code>String</code> with non-ASCII characters
        /// is encountered, it will remain UTF-8 encoded in the resulting XML.
        /// </summary>
        public static string GetText(IMessage message)
        {
            // Deserialize relies on a null result for messages without text so it can fall back to
            // the binary attachment.
            return ADAPTER.GetText(message);
        }

        /// <summary>
        /// Set text content to this message. This is a convenient method to set text
        /// content instead of using <see cref="IMessage.BinaryAttachment" /> or
        /// <see cref="IMessage.XmlContent" /> setter.
        /// </summary>
        public static void SetText(IMessage message, string text)
        {
            ADAPTER.SetText(message, text);
        }

        /// <summary>
        /// Gets the Structured Data Type (SDT) container that holds the message payload.
        /// If the message does not contain an SDT container, this method returns null.
        /// </summary>
        public static ISDTContainer GetContainer(IMessage message)
        {
            // Deserialize treats a non-null result as a container payload to reject, and it closes
            // the returned container itself.
            return ADAPTER.GetContainer(message);
        }

        /// <summary>
        /// Create a new SDT map container with the specified initial buffer size.
        /// </summary>
        public static IMapContainer CreateMap(IMessage message, int initialSize)
        {
            // This overload is given the message as well as the initial size. The overload further
            // down takes only a buffer size.
            return ADAPTER.CreateMap(message, initialSize);
        }

        /// <summary>
        /// Create a new SDT stream container with the specified initial buffer size.
        /// </summary>
        public static IStreamContainer CreateStream(IMessage message, int initialSize)
        {
            return ADAPTER.CreateStream(message, initialSize);
        }

        /// <summary>
        /// Create a new SDT stream container with the specified initial buffer size.
        /// </summary>
        public static IStreamContainer CreateStream(int bufferSize)
        {
            // This overload takes no message, only the buffer size.
            return ADAPTER.CreateStream(bufferSize);
        }

        /// <summary>
        /// Create a new SDT map container with the specified initial buffer size.
        /// </summary>
        public static IMapContainer CreateMap(int bufferSize)
        {
            return ADAPTER.CreateMap(bufferSize);
        }

        /// <summary>
        /// Sets the SDT container that holds the message payload.
        /// </summary>
        public static void SetSDTContainer(IMessage msg, ISDTContainer container)
        {
            ADAPTER.SetSDTContainer(msg, container);
        }
    };
}
