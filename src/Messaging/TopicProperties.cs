using System;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    ///  This class is wraps the properties associated with a topic.
    /// </summary>
    [Serializable]
    public class TopicProperties
    {
        private string m_topic;

        /// <summary>
        /// Defaults to false, so a topic receives from all matching publishers unless this is set.
        /// </summary>
        private bool m_isRxAllDeliverToOne = false;

        /// <summary>
        ///  Define or get the topic.
        /// </summary>
        public string Topic
        {
            get
            {
                return m_topic;
            }
            set
            {
                m_topic = value;
            }
        }

        /// <summary>
        ///  Define or change whether a client application receives all messages from a publisher only.
        ///  Basically, if a publisher published on topic ‘a/b/c’, consumers that set isRxAllDeliverToOne to be true would only get messages from 
        ///  that dedicated publisher while consumers that set isRxAllDeliverToOne to be false would get messages from all publishers that were 
        ///  publishing on topic ‘a/b/c’ including one topic that matched ‘a/b/c’.
        /// </summary>
        [Obsolete("Replaced by Shared Subscriptions")]
        public bool IsReceiveAllDeliverToOne
        {
            get
            {
                return m_isRxAllDeliverToOne;
            }
            set
            {
                m_isRxAllDeliverToOne = value;
            }
        }

        /// <summary>
        ///  Make a deep copy of this object.
        /// </summary>
        public object Clone() => Utilities.DeepCopy(this);

        /// <summary>
        ///  Print out all pertinent information about this object to a string.
        /// </summary>
        public override string ToString()
        {
            Utilities.SafeStringBuilder builder = new Utilities.SafeStringBuilder(new System.Text.StringBuilder());
            builder.Append("TopicProperties=[ ");
            builder.Append("Topic: ").Append(Topic);
            builder.Append(" , IsReceiveAllDeliverToOne: ");
            // Reading the obsolete property here is what makes it appear in the output; it raises
            // a compiler warning, which is expected.
            builder.Append(IsReceiveAllDeliverToOne).Append(" ]");
            return builder.ToString();
        }
    }
}
