/*
 * Range, length and type checks that throw ArgumentOutOfRangeException or ArgumentException naming
 * the property, and return quietly when the value passes.
 */
using System;

namespace BrireRen.Talvovio.Utils.Types
{
  /// <summary>Class for validation utils.</summary>
  internal static class ValidationUtils
  {
    public static string EMPTY_STRING = "";

    /// <summary>
    /// The bound is excluded, so num equal to minLimit fails: (0, 0) throws while (1, 0) passes.
    /// </summary>
    public static void ValidateGreaterExclusive(int num, int minLimit, string property)
    {
      if (num <= minLimit)
      {
        throw new ArgumentOutOfRangeException(property, string.Format("{0} must be > than {1}", num, minLimit));
      }
    }

    public static void ValidateGreaterInclusive(int num, int minLimit, string property)
    {
      if (num < minLimit)
      {
        throw new ArgumentOutOfRangeException(property, string.Format("{0} must be >= than {1}", num, minLimit));
      }
    }

    /// <summary>
    /// Both ends are excluded: with limits 0 and 5 only 1 to 4 pass, while the inclusive variant
    /// below accepts 0 to 5.
    /// </summary>
    public static void ValidateWithinExclusive(int num, int minLimit, int maxLimit, string property)
    {
      if (num >= maxLimit || num <= minLimit)
      {
        throw new ArgumentOutOfRangeException(property, string.Format("{0} must be  > than {1} and  < than {2} ", num, minLimit, maxLimit));
      }
    }

    public static void ValidateWithinInclusive(int num, int minLimit, int maxLimit, string property)
    {
      if (num > maxLimit || num < minLimit)
      {
        throw new ArgumentOutOfRangeException(property, string.Format("{0} must be  >= than {1} and  <= than {2} ", num, minLimit, maxLimit));
      }
    }

    /// <summary>
    /// Null counts as empty and is rejected with the same message.
    /// </summary>
    public static void ValidateNotEmpty(string value, string property)
    {
      if (value == null || value.Length == 0)
      {
        throw new ArgumentOutOfRangeException(property, "Value cannot be empty");
      }
    }

    /// <summary>
    /// A null string passes, since only a non-null value longer than limit fails.
    /// </summary>
    public static void ValidateLength(string value, int limit, string property)
    {
      if (value != null && value.Length > limit)
      {
        throw new ArgumentOutOfRangeException(property, string.Format("Value exceeded max length {0}", limit));
      }
    }

    public static void ValidateIsType(object value, Type t, string property)
    {
      // The test asks whether the runtime type of value can be assigned to t. A null value throws
      // NullReferenceException here.
      if (!t.IsAssignableFrom(value.GetType()))
      {
        throw new ArgumentException(string.Format("Value for {0} must be of type {1}", property, t));
      }
    }

    /// <summary>
    /// A null value is not a string, so it throws here.
    /// </summary>
    public static void ValidateIsString(object value, string property)
    {
      if (!(value is string))
      {
        throw new ArgumentException(string.Format("Value for {0} must be of type string", property));
      }
    }
  }
}
