namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    ///  This flag is used to control the behavior of flow
    ///  and endpoint operations. The ModifyPropertyFlag currently supports
    ///  the value WaitForConfirm.
    /// </summary>
    public class ModifyPropertyFlag
    {
        /// <summary>
        ///  Request operations block until they are confirmed by the broker.
        /// </summary>
        public static int WaitForConfirm = 0x01;
    }
}
