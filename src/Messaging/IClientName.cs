namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// A client, named by its client name, as the endpoint of a subscription made on its behalf.
    /// </summary>
    public interface IClientName : IEndpoint
    {
    }
}
