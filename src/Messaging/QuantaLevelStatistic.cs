/*
 * Data block counts valued 10 and 11, after the 0 to 9 range of MessageLevelStatistic.
 */
namespace BrireRen.Talvovio.Messaging
{
    public enum QuantaLevelStatistic
    {
        CurrentNumOfFreeDataBlocks = 10,
        CurentNumOfAllocatedDataBlocks = 11
    }
}
