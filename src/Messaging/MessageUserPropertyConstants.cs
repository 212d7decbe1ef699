namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    ///  Defines message user property constants
    ///  that are used by the API for its specific behavior.
    /// </summary>
    public abstract class MessageUserPropertyConstants
    {

        /// <summary>
        ///  This message user property allows messages pertaining to the same
        ///  business group (e.g. an Order, or a Shopping Cart) to be sent to the same
        ///  receiving application instance/ consumer.
        ///  It provides the mechanism for application specific entities such as
        ///  order id to be used to group related messages together.
        /// </summary>
        public const string TALVOVIO_USER_PROP_QUEUE_PARTITION_KEY = "JMSXGroupID";
    }
}
