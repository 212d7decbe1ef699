using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// Describes the starting location for replaying topic messages.
    /// This class is immutable.
    /// </summary>
    /// <serial include="semantics"/>
    [Serializable]
    public abstract class ReplayStartLocation : IReplayStartLocation
    {
        /// <summary>
        /// Replay start location at the beginning of all messages.
        /// </summary>
        public static readonly ReplayStartLocation Beginning = new ReplayStartLocationBeginning();
        /// <summary>
        /// Gets a start location for a replay activation using a specific date/time.
        /// </summary>
        /// <returns>Start location for a replay activation.</returns>
        /// <serial include="semantics"/>
        public static ReplayStartLocationDate Date() => new ReplayStartLocationDate();
        
        /// <summary>
        /// Gets a start location for a replay activation corresponding to a specific time.
        /// </summary>
        /// <returns>Start location for a replay activation.</returns>
        /// <serial include="semantics"/>
        public static ReplayStartLocationDate Date(DateTime date) => new ReplayStartLocationDate(date);
    }

    /// <summary>
    /// Describes the start location for replay at the earliest available time of the replay log.
    /// </summary>
    [Serializable]
    public sealed class ReplayStartLocationBeginning : ReplayStartLocation
    {
        internal ReplayStartLocationBeginning()
        {
        }

        public override string ToString() => "BEGINNING";
        /// <summary>
        /// The hash of the type. Equals treats any two instances of this type as equal, so they all
        /// hash alike.
        /// </summary>
        public override int GetHashCode() => GetType().GetHashCode();
        /// <summary>
        /// Any ReplayStartLocationBeginning equals any other, whichever instance it is.
        /// </summary>
        public override bool Equals(object obj) => obj != null && obj is ReplayStartLocationBeginning;
    }

    /// <summary>
    /// Describes the replay start location by date.
    /// </summary>
    [Serializable]
    public sealed class ReplayStartLocationDate: ReplayStartLocation, ISerializable
    {
        private DateTime _date;

        /// <summary>
        /// The default date is the Unix epoch in UTC, so an unset date location starts at
        /// 1970-01-01T00:00:00Z.
        /// </summary>
        internal ReplayStartLocationDate()
        {
            // Seed date is standard "Epoch": 1 January 1970
            _date = DateTime.UnixEpoch;
        }

        internal ReplayStartLocationDate(DateTime date) => SetDate(date);

        /// <summary>
        /// Gets a time for a broker to start an Asynchronous Message Replay activation.
        /// </summary>
        /// <returns>Start time for replay. (Date in UTC)</returns>
        public DateTime GetDate() => _date;

        /// <summary>
        /// Sets a time for a broker to start an Asynchronous Message Replay activation.
        /// </summary>
        /// <param name="date">Start time for replay. (Date in UTC)</param>
        public void SetDate(DateTime date) => _date = date.ToUniversalTime();

        public override string ToString() =>
            $"DATE:{_date.ToString("o", CultureInfo.CreateSpecificCulture("en-US"))}";
        public override int GetHashCode() => _date.Ticks.GetHashCode();
        /// <summary>
        /// Two locations are equal when their UTC ticks match. The Kind bits are ignored because
        /// only Ticks is compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null && obj is ReplayStartLocationDate)
            {
                return _date.Ticks == ((ReplayStartLocationDate)obj)._date.Ticks;
            }
            return false;
        }

        /// <summary>
        /// ToBinary keeps the Kind along with the ticks, so the UTC marking survives a round trip
        /// through serialization.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context) =>
            info.AddValue("ReplayStartLocation", _date.ToBinary(), typeof(long));

        internal ReplayStartLocationDate(
            SerializationInfo info, StreamingContext context) =>
            _date = DateTime.FromBinary((long)info.GetValue("ReplayStartLocation", typeof(long)));
    }
}
