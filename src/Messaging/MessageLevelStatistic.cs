/*
 * Message and container memory statistics numbered 0 to 9; QuantaLevelStatistic continues at 10
 * and 11, so the two ranges never overlap.
 */
using System;

namespace BrireRen.Talvovio.Messaging
{
    public enum MessageLevelStatistic
    {
        CurrentTotalMemoryInBytes = 0,
        CurrentTotalMemoryInUse = 1,
        NumOfMessageAllocationPerformed = 2,
        NumOfMessageFreePerformed = 3,
        NumOfMessageDupPerformed = 4,
        NumOfMessageReallocationPerformed = 5,
        /// <summary>
        /// The obsolete aliases share the values 6 and 7 with current names, so an alias and its
        /// twin cannot both appear as case labels in one switch.
        /// </summary>
        [Obsolete("Use CurrentNumOfMessagesAllocated instead", false)]
        CurrentNumOfMessagesOnFreeFlist = 6,
        CurrentNumOfMessagesOnFreeList = 6,
        [Obsolete("Use CurrentNumOfMessagesAllocated instead",false  )]
        CurrentNumOfMessagesCurrentlyAllocated = 7,
        CurrentNumOfMessagesAllocated = 7,
        CurrentNumOfContainersOnFreeList = 8,
        CurrentNumOfContainersAllocated = 9
    }
}
