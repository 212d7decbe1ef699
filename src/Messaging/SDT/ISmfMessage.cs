namespace BrireRen.Talvovio.Messaging.SDT
{
    /// <summary>
    /// A whole encoded message held as a field of a container.
    /// </summary>
    public interface ISmfMessage
    {
    }
}
