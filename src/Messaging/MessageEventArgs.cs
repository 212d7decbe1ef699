using System;

namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// Inherited from EventArgs, this event args object is
    /// used when the message is received asynchronously.
    /// </summary>
    public sealed class MessageEventArgs : System.EventArgs
    {
        private readonly BaseProperties m_properties;
        private readonly IMessage m_message;

        /// <summary>
        /// Callers currently pass null for eventProperties, so handlers must not assume
        /// EventProperties is set.
        /// </summary>
        internal MessageEventArgs(IMessage message, BaseProperties eventProperties)
        {
            m_message = message;
            m_properties = eventProperties;
        }

        /// <summary>
        ///  The received IMessage.
        /// </summary>
        public IMessage Message
        {
            get
            {
                return m_message;
            }
        }

        /// <summary>
        /// Event information wrapper. Currently not used
        /// null will be passed in.
        /// </summary>
        public BaseProperties EventProperties
        {
            get
            {
                return m_properties;
            }
        }

    }

}
