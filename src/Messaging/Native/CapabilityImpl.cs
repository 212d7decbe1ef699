/*
 * Holds a fixed capability pair, a CapabilityType and an SDT field value, compared by both parts
 * but hashed by type alone.
 */
using System;
using BrireRen.Talvovio.Messaging.SDT;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging.Native
{
   internal class CapabilityImpl : ICapability
   {
      private readonly CapabilityType m_type;
      private readonly ISDTField m_value;

      public CapabilityImpl(CapabilityType type, ISDTField value)
      {
         m_type = type;
         m_value = value;
      }

      public ISDTField Value
      {
         get { return m_value; }
      }

      public CapabilityType Type
      {
         get { return m_type; }
      }

      /// <summary>
      /// Any ICapability implementation can match, not only CapabilityImpl, provided both Type and
      /// Value compare equal.
      /// </summary>
      public override bool Equals(object obj)
      {
         if (obj == null) return false;
         var other = obj as ICapability;
         if (other == null) return false;
         return Type.Equals(other.Type) && Value.Equals(other.Value);
      }

      public bool Equals(ICapability p)
      {
         if (p == null) return false;
         return Type.Equals(p.Type) && Value.Equals(p.Value);
      }

      /// <summary>
      /// Hashing only Type stays consistent with Equals, since equal capabilities share a type;
      /// capabilities of one type share a hash.
      /// </summary>
      public override int GetHashCode()
      {
         return Type.GetHashCode();
      }
   }
}
