using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using BrireRen.Talvovio.Messaging;
using BrireRen.Talvovio.Messaging.Cache;
using BrireRen.Talvovio.Utils.Logger;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging.Native.Interop
{
    /// <summary>
    /// Conversions between managed objects and what the native calls take or hand out.
    /// </summary>
    internal static class CustomMarshaller
    {
        private static ISolLogger logger = SolLogManager.GetCurrentClassSolLogger(typeof(CustomMarshaller));

        /// <summary>
        /// Lengths of the native session statistics arrays: one counter per Stats_Rx / Stats_Tx
        /// member, indexed by the member's value.
        /// </summary>
        internal static readonly int RX_STATS_NUM = Enum.GetValues(typeof(Stats_Rx)).Length;
        internal static readonly int TX_STATS_NUM = Enum.GetValues(typeof(Stats_Tx)).Length;

        /// <summary>
        /// The session enums travel as text: the prefix below followed by the member name, for
        /// example "SESSION_ACK_EVENT_MODE_PER_MSG". ToCSCSMPEnum reads the same form back.
        /// </summary>
        private static readonly IDictionary<Type, string> SESSION_ENUM_PREFIXES = new Dictionary<Type, string>()
        {
            { typeof(SessionProperties.AckMode), "SESSION_ACK_EVENT_MODE_" },
            { typeof(AuthenticationSchemes), "SESSION_AUTHENTICATION_SCHEME_" },
            { typeof(SessionProperties.GuaranteedDeliveryReconnectFailAction), "SESSION_GD_RECONNECT_FAIL_" },
        };

        private static readonly DateTime EPOCH = DateTime.UnixEpoch;

        /// <summary>
        /// Turns a properties object into the native property list: name and value pairs of UTF-8
        /// strings followed by a NULL pointer. Names are the keys the properties class stores
        /// (its CSDKPROPERTY member names, with "__C__" overrides applied); null values and values
        /// that are not text (certificates) are left out. A null properties object gives an empty
        /// list.
        /// </summary>
        internal static UnManagedStrings DoMarshal(BaseProperties properties)
        {
            List<string> strings = new List<string>();
            if (properties != null)
            {
                foreach (KeyValuePair<string, object> property in properties.Collapse())
                {
                    string value = ToNativeValue(property.Value);
                    if (value != null)
                    {
                        strings.Add(property.Key);
                        strings.Add(value);
                    }
                }
            }
            return new UnManagedStrings(strings);
        }

        /// <summary>
        /// Booleans become "1" or "0", numbers decimal text, the session enums their prefixed
        /// member name, an endpoint permission its letter from EndpointPermissionToCSDKValues, other
        /// enums their decimal number. A replay start location becomes "BEGINNING", "DATE:" followed
        /// by the UTC seconds since 1970, or the replication group message id text.
        /// </summary>
        private static string ToNativeValue(object value)
        {
            if (value == null)
            {
                return null;
            }
            if (value is string)
            {
                return (string)value;
            }
            if (value is bool)
            {
                return ((bool)value) ? "1" : "0";
            }
            if (value is Enum)
            {
                string prefix;
                if (SESSION_ENUM_PREFIXES.TryGetValue(value.GetType(), out prefix))
                {
                    return prefix + Enum.GetName(value.GetType(), value);
                }
                if (value is EndpointProperties.EndpointPermission)
                {
                    return EndpointProperties.EndpointPermissionToCSDKValues[(int)(EndpointProperties.EndpointPermission)value];
                }
                return Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture);
            }
            if (value is ReplayStartLocationDate)
            {
                DateTime date = ((ReplayStartLocationDate)value).GetDate();
                long seconds = (long)Math.Floor((date.ToUniversalTime() - EPOCH).TotalSeconds);
                return "DATE:" + seconds.ToString(CultureInfo.InvariantCulture);
            }
            if (value is IReplayStartLocation)
            {
                // "BEGINNING", or the native text of a replication group message id.
                return value.ToString();
            }
            if (value is IFormattable)
            {
                return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            }
            return null;
        }

        /// <summary>
        /// Reads a session enum back from its native text (see SESSION_ENUM_PREFIXES). Returns false,
        /// with a null result, for null, for a type without a prefix and for text that names no
        /// member.
        /// </summary>
        internal static bool ToCSCSMPEnum<T>(string value, out T? result) where T : struct
        {
            result = null;
            string prefix;
            if (value == null || !SESSION_ENUM_PREFIXES.TryGetValue(typeof(T), out prefix)
                || !value.StartsWith(prefix, StringComparison.Ordinal))
            {
                return false;
            }
            string name = value.Substring(prefix.Length);
            if (!Enum.IsDefined(typeof(T), name))
            {
                return false;
            }
            result = (T)Enum.Parse(typeof(T), name);
            return true;
        }

        internal static int SizeOf<T>(T structure) where T : struct
        {
            return Marshal.SizeOf<T>();
        }

        /// <summary>
        /// Builds the event args from a native CacheEventCallbackInfo, valid during the callback
        /// only. Returns null when the pointer is zero or the struct cannot be read.
        /// </summary>
        internal static object getCacheRequestEvent(IntPtr eventInfo)
        {
            if (eventInfo == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                CacheEventCallbackInfo info = Marshal.PtrToStructure<CacheEventCallbackInfo>(eventInfo);
                return new CacheRequestEventArgs(info.rc, Utilities.PtrToStringUTF8(info.topic), info.cacheEvent,
                                                 (long)info.cacheRequestId, info.subCode);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorException("Failed to marshal cache request event", ex);
                }
                return null;
            }
        }

        /// <summary>
        /// Wraps a message handed to a receive callback; the wrapper owns it from then on (the
        /// callback returns TAKE_MSG). A zero pointer gives null.
        /// </summary>
        internal static BasicMessageImpl getRawMessageV2(IntPtr opaqueMsg, IntPtr user)
        {
            if (opaqueMsg == IntPtr.Zero)
            {
                return null;
            }
            return new BasicMessageImpl(opaqueMsg);
        }
    }
}
