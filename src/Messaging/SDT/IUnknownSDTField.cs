namespace BrireRen.Talvovio.Messaging.SDT
{
    /// <summary>
    /// A field of a type this library does not interpret, kept as it came.
    /// </summary>
    public interface IUnknownSDTField
    {
    }
}
