/*
 * Reads the Stats_Tx and Stats_Rx counters as dictionaries of long values, and clears them.
 */
using System.Collections.Generic;

namespace BrireRen.Talvovio.Messaging
{
    public interface IStatsAccessible
    {
        ReturnCode ClearStats();
        IDictionary<Stats_Tx, long> GetTxStats();
        IDictionary<Stats_Rx, long> GetRxStats();
    }
}
