using System.Collections.Generic;

namespace BrireRen.Talvovio.Utils.Types
{
  /// <summary>
  /// Equality comes from the supplied delegate when one is given, and otherwise from T.Equals.
  /// </summary>
  internal class EqualityComparer<T> : EqualityEntry, IEqualityComparer<T> where T : class
  {
    private readonly InstanceEquality<T> instEqual;

    public EqualityComparer(InstanceEquality<T> instanceDelegate)
    {
      this.instEqual = instanceDelegate;
    }

    /// <inheritdoc />
    public override bool InstanceEquals(object x, object y)
    {
      // An argument that is not a T becomes null. So two non-T objects compare equal, and so do a
      // null and a non-T.
      return Equals(x as T, y as T);
    }

    public bool Equals(T x, T y)
    {
      if (x == null && y == null)
      {
        return true;
      }

      // The delegate only ever sees two non-null arguments. If only one side is null, the result
      // is false.
      if (x != null && y != null)
      {
        if (this.instEqual != null)
        {
          return this.instEqual(x, y);
        }

        return x.Equals(y);
      }
      
      return false;
    }

    /// <inheritdoc />
    public int GetHashCode(T obj)
    {
      // A delegate gives no hash, so with one every object hashes alike and the delegate decides
      // in Equals. Without one, obj's own GetHashCode is used, and a null obj throws.
      return this.instEqual != null ? 0 : obj.GetHashCode();
    }
  }
}
