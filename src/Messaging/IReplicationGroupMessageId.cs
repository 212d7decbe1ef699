/*
 * Replay start location whose ids can be compared with each other and rendered with ToString.
 */
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging
{
    public interface IReplicationGroupMessageId : IReplayStartLocation
    {
        string ToString();

        int Compare(IReplicationGroupMessageId otherId);
    }
}
