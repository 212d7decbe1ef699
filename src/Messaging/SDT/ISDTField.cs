namespace BrireRen.Talvovio.Messaging.SDT
{
    /// <summary>
    /// A field read from a container: its type and its value as a managed object.
    /// </summary>
    public interface ISDTField
    {
        SDTFieldType Type { get; }

        object Value { get; }
    }
}
