/*
 * Untyped equality hook: subclasses compare two values passed as object.
 */
namespace BrireRen.Talvovio.Utils.Types
{
  internal abstract class EqualityEntry
  {
    public abstract bool InstanceEquals(object x, object y);
  }
}
