namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    ///  This flag is used to control the behavior of endpoint subscribe operations. The SubscribeFlag currently
    ///  supports
    ///  <ul>
    ///  <li>WaitForConfirm</li>
    ///  <li>RequestConfirm</li>
    ///  <li>LocalDispatchOnly</li>
    ///  </ul>
    /// </summary>
    public class SubscribeFlag
    {
        /// <summary>
        ///  Request operations block until they are confirmed by the broker.
        /// </summary>
        public static int WaitForConfirm = 0x02;
        /// <summary>
        ///  Request confirm response for the operations you perform.
        /// </summary>
        public static int RequestConfirm = 0x10;
        /// <summary>
        ///  Dispatch locally only and do not add your subscription an the broker.
        /// </summary>
        public static int LocalDispatchOnly = 0x08;
    }
}
