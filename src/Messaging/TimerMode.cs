namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// How often a <see cref="TimerTask"/> fires. The value crosses to native code as an int32.
    /// </summary>
    public enum TimerMode
    {
        /// <summary>Fires once, after the duration.</summary>
        OneShot = 0,
        /// <summary>Fires every duration until the timer task is disposed.</summary>
        RepeatedTimer = 1
    }
}
