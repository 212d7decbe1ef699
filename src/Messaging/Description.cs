using System;

namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// Description attribute that allows us to do a reverse lookup from an Enum
    /// to a string eg.
    ///        [Description("Connected to the broker.")]
    ///        UP_NOTICE,
    /// will allow us to do the following:
    ///        Description description = ((Description)System.Attribute.GetCustomAttribute(field, typeof(Description)));
    ///        enum.toString === UP_NOTICE, description.toString === Connected to the broker.
    /// This is used so that we can make the enums represnet the exact same
    /// thing as the C API, but still do reverse lookups and have .toString's that
    /// are human readable.
    /// </summary>
    internal class Description : System.Attribute
    {
        /// <summary>
        /// This is a public field, so lookups read it straight from the attribute instance found by
        /// reflection.
        /// </summary>
        public string Text;

        public Description(string text)
        {
            Text = text;
        }
    }
}
