using BrireRen.Talvovio.Utils.Types;
using System;
using System.Collections.Generic;

namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    ///  This class is used to wrap properties associated with XPath Expression.
    /// </summary>
    [Serializable]
    public class XpeProperties
    {
        /// <summary>
        ///  This can be passed to the ConsumerId property to
        ///  indicate that no consumer id is set.
        /// </summary>
        public static readonly long NULL_CONSUMERID = 0xFFFFFFFF;

        private string m_expression;

        private bool m_isFilter;

        /// <summary>
        /// A new instance starts with no consumer id, marked by the sentinel 0xFFFFFFFF, which is
        /// 4294967295 when held as a long.
        /// </summary>
        private long m_consumerId = NULL_CONSUMERID;

        /// <summary>
        /// Null by default; ToString leaves out the Namespaces section whenever this is null.
        /// </summary>
        private IDictionary<string, string> m_nameSpaces;

        /// <summary>
        ///  Define or get the xpath expression.
        /// </summary>
        public string Expression
        {
            get
            {
                return m_expression;
            }
            set
            {
                m_expression = value;
            }
        }

        /// <summary>
        ///  Define if the xpath expression is a filter.
        /// </summary>
        public bool IsFilter
        {
            get
            {
                return m_isFilter;
            }
            set
            {
                m_isFilter = value;
            }
        }

        /// <summary>
        ///  Define the consumer id.
        /// </summary>
        public long ConsumerId
        {
            get
            {
                return m_consumerId;
            }
            set
            {
                m_consumerId = value;
            }
        }

        /// <summary>
        ///  Define a collection of namespace mappings.
        /// </summary>
        public IDictionary<string, string> Namespaces
        {
            get
            {
                return m_nameSpaces;
            }
            set
            {
                m_nameSpaces = value;
            }
        }

        /// <summary>
        ///  Make a deep copy of this object.
        /// </summary>
        public object Clone() => Utilities.DeepCopy(this);

        /// <summary>
        ///  Prints out pertinent information about this object to a string.
        /// </summary>
        public override string ToString()
        {
            Utilities.SafeStringBuilder builder = new Utilities.SafeStringBuilder(new System.Text.StringBuilder());
            builder.Append("XpeProperties=[ ");
            builder.Append("Expression: ").Append(Expression);
            builder.Append(" , isFilter: ").Append(IsFilter).Append(" , ConsumerId: ").Append(ConsumerId);
            // Each mapping is written as "(prefix,uri)" with no separator between entries; an
            // empty dictionary still prints "Namespaces=[]".
            if (m_nameSpaces != null)
            {
                builder.Append(", Namespaces=[");
                foreach (KeyValuePair<string, string> entry in m_nameSpaces)
                {
                    builder.Append("(").Append(entry.Key).Append(",").Append(entry.Value).Append(")");
                }
                builder.Append("]");
            }
            builder.Append(" ]");
            return builder.ToString();
        }
    }
}
