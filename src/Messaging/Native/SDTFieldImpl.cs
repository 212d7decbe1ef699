/*
 * Wraps one native SDT field struct. Its type is reported directly, while its value is converted
 * through InteropUtilities only on first read and then cached. Equality and hashing are based on
 * that converted value, and Equals also requires the same field type.
 */
using BrireRen.Talvovio.Messaging.Native.Interop;
using BrireRen.Talvovio.Messaging.SDT;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging.Native
{
    internal class SDTFieldImpl : ISDTField
    {
        // Corresponding obj is lazily cached.
        private SDTField_Struct m_field;
        private object m_value;

        internal SDTFieldImpl(SDTField_Struct fieldStruct)
        {
            m_field = fieldStruct;
        }

        public BrireRen.Talvovio.Messaging.SDT.SDTFieldType Type
        {
            get
            {
                return m_field.type;
            }
        }

        public object Value
        {
            get
            {
                // A null conversion result is not cached, so it is recomputed on every read.
                if (m_value == null)
                {
                    m_value = InteropUtilities.GetSDTFieldValue(m_field);
                }

                return m_value;
            }
        }

        public override int GetHashCode()
        {
            // Only the value is hashed, so fields of different types with equal values share a
            // hash; this still agrees with Equals.
            return this.Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            ISDTField fieldObj = obj as ISDTField;
            if (fieldObj == null)
            {
                return false;
            }

            // The value is compared first, so both sides are converted before their types are
            // checked.
            if (this.Value.Equals(fieldObj.Value) == false)
            {
                return false;
            }

            return this.Type.Equals(fieldObj.Type);
        }

        public bool Equals(ISDTField p)
        {
            if (p == null)
            {
                return false;
            }

            if (this.Value.Equals(p.Value) == false)
            {
                return false;
            }

            return this.Type.Equals(p.Type);
        }
    }
}
