namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// Where a flow's replay starts: <see cref="ReplayStartLocation"/> (beginning or date) or an
    /// <see cref="IReplicationGroupMessageId"/>.
    /// </summary>
    public interface IReplayStartLocation
    {
    }
}
