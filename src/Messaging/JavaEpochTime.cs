using System;

namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// This method does not provide high precision.
    /// </summary>
    internal class JavaEpochTime
    {
        /// <summary>
        /// The Unix epoch, 1 January 1970 UTC.
        /// </summary>
        private static DateTime epoch_base = DateTime.UnixEpoch;

        /// <summary>
        /// A method to get us current time in milliseconds. The precision
        /// is 1 millisecond. There really is no way to get us precision
        /// environment.TickCount is not accurate enough for our purposes.
        ///
        /// We take no latency account here under the assumption that this
        /// is only used for debugging and there should be no latency between
        /// the application and the API.
        /// </summary>
        /// <returns>Current time in milliseconds.</returns>
        public static long currentTimeMillis()
        {
            // DateTime.Now is converted to UTC inside toJavaTime, so the result does not depend on
            // the local time zone.
            return toJavaTime(DateTime.Now);
        }

        /// <summary>
        /// Converts a DateTime object to an epoch time.
        /// </summary>
        /// <param name="ts">A DateTime object to convert.</param>
        /// <returns>
        /// An epoch time corresponding to the timestamp passed in.
        /// </returns>
        public static long toJavaTime(DateTime ts)
        {
            // There are 10000 ticks per millisecond, and integer division drops the rest. For
            // example 1970-01-01 00:00:01.0009 UTC gives 1000.
            return (ts.ToUniversalTime().Ticks - epoch_base.Ticks) / TimeSpan.TicksPerMillisecond;
        }


        /// <summary>
        /// Converts an epoch timestamp to a DateTime object.
        /// </summary>
        /// <param name="ts">The epoch timestamp to convert.</param>
        /// <returns>A new DateTime object.</returns>
        public static DateTime fromJavaTime(long ts)
        {
            // A negative ts gives a time before 1970. Values that land outside the DateTime range
            // throw ArgumentOutOfRangeException.
            return new DateTime((ts * TimeSpan.TicksPerMillisecond) + epoch_base.Ticks, DateTimeKind.Utc);
        }
    }
}
