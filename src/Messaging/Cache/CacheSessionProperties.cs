/*
 * Holds cache session settings in the BaseProperties store, each keyed by the name string of a
 * CSDKPROPERTY member. The public PROPERTY enum lists the same four settings for ToString and the
 * dictionary conversions. The constructor applies defaults through the property setters, so the
 * timeout check runs even on the default. Instances can be built from, or flattened to, string
 * dictionaries with an optional key prefix.
 */
using System;
using System.Collections.Generic;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging.Cache
{
    [Serializable]
    public class CacheSessionProperties : BaseProperties
    {
        private const string DefaultCacheName = null;
        private const int DefaultMaxMsgsPerTopic = 1;
        private const int DefaultMaxMsgAge = 0;
        private const int DefaultTimeout = 10000;
        /// <summary>
        /// This is the lowest timeout the setter accepts; the 10000 default is above it, so
        /// construction never throws.
        /// </summary>
        private const int MinimumTimeout = 3000;


        /// <summary>
        /// The ToString name of each member, for example "CACHESESSION_RR_TIMEOUT_MS", is the store
        /// key used by the getters and setters below.
        /// </summary>
        internal enum CSDKPROPERTY
        {
            CACHESESSION_CACHE_NAME,
            CACHESESSION_MAX_MSGS,
            CACHESESSION_MAX_AGE,
            CACHESESSION_RR_TIMEOUT_MS,
        }

        /// <summary>
        /// Lists the same settings in the same order as CSDKPROPERTY, under public names, and is
        /// passed by type to the Utilities formatting and dictionary helpers.
        /// </summary>
        public enum PROPERTY
        {
            CacheName,
            MaxMessagesPerTopic,
            MaxMessageAgeInSecs,
            CacheRequestTimeoutInMsecs,
        }

        public CacheSessionProperties()
        {
            CacheName = DefaultCacheName;
            MaxMessagesPerTopic = DefaultMaxMsgsPerTopic;
            MaxMessageAgeInSecs = DefaultMaxMsgAge;
            CacheRequestTimeoutInMsecs = DefaultTimeout;
        }

        public int CacheRequestTimeoutInMsecs
        {
            // The cast unboxes the stored object, so the value under this key must be a boxed int.
            get
            {
                return (int)GetPropertyValue(
                    CSDKPROPERTY.CACHESESSION_RR_TIMEOUT_MS.ToString());
            }
            set
            {
                // The bound is inclusive: 3000 is stored, while 2999 throws
                // ArgumentOutOfRangeException and leaves the previous value in place.
                if (value < MinimumTimeout)
                {
                    throw new ArgumentOutOfRangeException
                        (nameof(CacheRequestTimeoutInMsecs),
                        "Must be greater or equal to " + MinimumTimeout);
                }
                SetPropertyValue(
                    CSDKPROPERTY.CACHESESSION_RR_TIMEOUT_MS.ToString(), value);
            }
        }

        public int MaxMessageAgeInSecs
        {
            get
            {
                return (int)GetPropertyValue(
                    CSDKPROPERTY.CACHESESSION_MAX_AGE.ToString());
            }
            // Neither this setter nor the one for MaxMessagesPerTopic checks the range, so zero
            // and negative values are stored as given.
            set
            {
                SetPropertyValue(CSDKPROPERTY.CACHESESSION_MAX_AGE.ToString(),
                    value);
            }
        }

        public int MaxMessagesPerTopic
        {
            get
            {
                return (int)GetPropertyValue(
                    CSDKPROPERTY.CACHESESSION_MAX_MSGS.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.CACHESESSION_MAX_MSGS.ToString(),
                    value);
            }
        }

        public string CacheName
        {
            get
            {
                return (string)GetPropertyValue(
                    CSDKPROPERTY.CACHESESSION_CACHE_NAME.ToString());
            }
            set
            {
                SetPropertyValue(
                    CSDKPROPERTY.CACHESESSION_CACHE_NAME.ToString(), value);
            }
        }

        public override string ToString()
        {
            return Utilities.ToString(this, typeof(PROPERTY));
        }

        /// <summary>
        /// Starts from a default-constructed instance, so the defaults are in place before
        /// Utilities.UpdateProperties applies the dictionary, and it passes a null prefix.
        /// </summary>
        public static CacheSessionProperties FromDictionary(
            IDictionary<string, string> dictionary)
        {
            CacheSessionProperties sessionProperties =
                new CacheSessionProperties();
            Utilities.UpdateProperties(dictionary, sessionProperties, null);
            return sessionProperties;
        }

        public IDictionary<string, string> ToDictionary()
        {
            return Utilities.ToDictionary(typeof(PROPERTY),
                this, null);

        }

        public static CacheSessionProperties FromDictionaryWithPrefix(
            IDictionary<string, string> dictionary, string prefix)
        {
            CacheSessionProperties sessionProperties =
            new CacheSessionProperties();
            // A null prefix is replaced by "CacheSessionProperties", so
            // FromDictionaryWithPrefix(d, null) differs from FromDictionary(d), which passes null
            // through.
            Utilities.UpdateProperties(dictionary, sessionProperties,
                prefix ?? "CacheSessionProperties");
            return sessionProperties;
        }

        public IDictionary<string, string> ToDictionaryWithPrefix(string prefix)
        {
            // Uses the same null-prefix substitution as FromDictionaryWithPrefix, so both methods
            // default to the same prefix.
            return Utilities.ToDictionary(typeof(PROPERTY), this,
                prefix ?? "CacheSessionProperties");
        }
    }
}
