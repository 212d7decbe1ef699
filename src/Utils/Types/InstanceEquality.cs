namespace BrireRen.Talvovio.Utils.Types
{
    /// <summary>
    /// Tells whether two non-null instances are equal; see EqualityComparer.
    /// </summary>
    internal delegate bool InstanceEquality<T>(T x, T y);
}
