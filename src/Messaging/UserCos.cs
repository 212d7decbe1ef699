namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// The class of service of a message. The value crosses to native code as a UInt32.
    /// </summary>
    public enum UserCos
    {
        Cos1 = 0,
        Cos2 = 1,
        Cos3 = 2
    }
}
