namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    ///  This flag is used to control the behavior of endpoint provision operations.
    ///  You can set
    ///  <ul>
    ///  <li>WaitForConfirm</li>
    ///  <li>IgnoreErrorIfEndpointAlreadyExists</li>
    ///  </ul>
    /// </summary>
    public class ProvisionFlag
    {
        /// <summary>
        ///  Request operations block until they are confirmed by the broker.
        /// </summary>
        public static int WaitForConfirm = 0x01;
        /// <summary>
        ///  Ignore a failure if the endpoint already exists.
        /// </summary>
        public static int IgnoreErrorIfEndpointAlreadyExists = 0x02;
        /// <summary>
        ///  Ignore a failure if the endpoint does not exist.
        /// </summary>
        public static int IgnoreErrorIfEndpointDoesNotExist = 0x02;
    }
}
