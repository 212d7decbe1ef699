using BrireRen.Talvovio.Utils.Types;
using System;

namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    ///  This class wraps properties supported by the ContextFactory.
    /// </summary>
    [Serializable]
    public class ContextFactoryProperties : BaseProperties
    {
        /// <summary>
        /// Every new ContextFactoryProperties starts at this level, so API logging is limited to
        /// Emergency until TalvoVioLogLevel is changed.
        /// </summary>
        private const SolLogLevel DefaultTalvoVioSDKLogLevel = SolLogLevel.Emergency;

        /// <summary>
        /// Key names in the property store are built by ToString on these members, so renaming a
        /// member changes the stored key and breaks the getters and setters below.
        /// </summary>
        internal enum CSDKPROPERTY
        {
            GLOBAL_DBQUANTA_SIZE_0,
            GLOBAL_DBQUANTA_SIZE_1,
            GLOBAL_DBQUANTA_SIZE_2,
            GLOBAL_DBQUANTA_SIZE_3,
            GLOBAL_DBQUANTA_SIZE_4,
            GLOBAL_MAXPOOLMEM,
            GLOBAL_GSS_KRB_LIB,
            GLOBAL_SSL_LIB,
            GLOBAL_CRYPTO_LIB,
        }

        /// <summary>
        /// ToString on this class lists the properties named here, so a member added here must
        /// match a public property name to show up in the output.
        /// </summary>
        internal enum PROPERTY
        {
            DBQuantaSize_0,
            DBQuantaSize_1,
            DBQuantaSize_2,
            DBQuantaSize_3,
            DBQuantaSize_4,
            MaxPoolMemory,
            GssLibraryName,
            TlsLibraryName,
            CryptoLibraryName,
        }

        private SolLogLevel m_talvoVioLogLevel;

        private OnSolLogInfo m_delegate;
        private string m_solLoggerFactory;

        /// <summary>
        ///  Constructor to create ContextFactoryProperties.
        /// </summary>
        public ContextFactoryProperties()
        {
            m_talvoVioLogLevel = DefaultTalvoVioSDKLogLevel;
            // Each key is seeded with null, so every numeric getter falls back to its built-in
            // default until a setter stores a value.
            SetPropertyValue(CSDKPROPERTY.GLOBAL_DBQUANTA_SIZE_0.ToString(), null);
            SetPropertyValue(CSDKPROPERTY.GLOBAL_DBQUANTA_SIZE_1.ToString(), null);
            SetPropertyValue(CSDKPROPERTY.GLOBAL_DBQUANTA_SIZE_2.ToString(), null);
            SetPropertyValue(CSDKPROPERTY.GLOBAL_DBQUANTA_SIZE_3.ToString(), null);
            SetPropertyValue(CSDKPROPERTY.GLOBAL_DBQUANTA_SIZE_4.ToString(), null);
            SetPropertyValue(CSDKPROPERTY.GLOBAL_MAXPOOLMEM.ToString(), null);
            SetPropertyValue(CSDKPROPERTY.GLOBAL_GSS_KRB_LIB.ToString(), null);
            SetPropertyValue(CSDKPROPERTY.GLOBAL_SSL_LIB.ToString(), null);
            SetPropertyValue(CSDKPROPERTY.GLOBAL_CRYPTO_LIB.ToString(), null);
        }

        /// <summary>
        ///  Make a deep copy of this object.
        /// </summary>
        public override object Clone() => Utilities.DeepCopy(this);

        /// <summary>
        ///  Write all pertinent information for this object to a string.
        /// </summary>
        public override string ToString() => Utilities.ToString(this, typeof(PROPERTY));

        /// <summary>
        /// A null info is dropped without writing anything, so a null record never reaches
        /// Console.Error.
        /// </summary>
        internal static void WriteToConsoleError(SolLogInfo info)
        {
            if (info != null)
            {
                Console.Error.WriteLine(info);
            }
        }

        /// <summary>
        ///  Configure the API to output log messages to Console.Error.
        /// </summary>
        public void LogToConsoleError()
        {
            // Assigning the delegate replaces any LogDelegate set earlier; only one delegate is
            // held at a time.
            LogDelegate = WriteToConsoleError;
        }

        /// <summary>
        ///  Get or set a delegate to receive log messages from the API.
        /// </summary>
        public OnSolLogInfo LogDelegate
        {
            get
            {
                return m_delegate;
            }
            set
            {
                m_delegate = value;
            }
        }

        internal string LoggerFactoryClassName
        {
            get
            {
                return m_solLoggerFactory;
            }
            set
            {
                m_solLoggerFactory = value;
            }
        }

        /// <summary>
        ///  Get or set the logging level to be used by all Sessions created
        ///  from contexts belonging to this ContextFactory.
        /// </summary>
        public SolLogLevel TalvoVioLogLevel
        {
            get
            {
                return m_talvoVioLogLevel; 
            }

            set
            {
                m_talvoVioLogLevel = value;
            }
        }

        /// <summary>
        ///  Get or set the 0th DB quanta size in bytes.
        /// </summary>
        public long DBQuantaSize_0
        {
            get
            {
                object value = GetPropertyValue(CSDKPROPERTY.GLOBAL_DBQUANTA_SIZE_0.ToString());
                // A null value means the property was never set, so the default of 10240 bytes is
                // returned.
                if (value == null)
                {
                    return 10240;
                }
                else
                {
                    // The cast only works because the setter stores a long; a value of another
                    // type stored under this key would throw InvalidCastException here.
                    return (long)value;
                }
            }
            set
            {
                // Zero and negative sizes are rejected, so a stored value is always at least 1.
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("value", "DBQuantaSize_0 must be > 0");
                SetPropertyValue(CSDKPROPERTY.GLOBAL_DBQUANTA_SIZE_0.ToString(), value);
            }
        }

        /// <summary>
        ///  Get or set the 1st DB quanta size in bytes.
        /// </summary>
        public long DBQuantaSize_1
        {
            get
            {
                object value = GetPropertyValue(CSDKPROPERTY.GLOBAL_DBQUANTA_SIZE_1.ToString());
                if (value == null)
                {
                    // Default when unset is 32768 bytes (32 KiB).
                    return 32768;
                }
                else
                {
                    return (long)value;
                }
            }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("value", "DBQuantaSize_1 must be > 0");
                SetPropertyValue(CSDKPROPERTY.GLOBAL_DBQUANTA_SIZE_1.ToString(), value);
            }
        }

        /// <summary>
        ///  Get or set the 2nd DB quanta size in bytes.
        /// </summary>
        public long DBQuantaSize_2
        {
            get
            {
                object value = GetPropertyValue(CSDKPROPERTY.GLOBAL_DBQUANTA_SIZE_2.ToString());
                if (value == null)
                {
                    // Default when unset is 65536 bytes (64 KiB).
                    return 65536;
                }
                else
                {
                    return (long)value;
                }
            }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("value", "DBQuantaSize_2 must be > 0");
                SetPropertyValue(CSDKPROPERTY.GLOBAL_DBQUANTA_SIZE_2.ToString(), value);
            }
        }

        /// <summary>
        ///  Get or set the 3rd DB quanta size in bytes.
        /// </summary>
        public long DBQuantaSize_3
        {
            get
            {
                object value = GetPropertyValue(CSDKPROPERTY.GLOBAL_DBQUANTA_SIZE_3.ToString());
                if (value == null)
                {
                    // Default when unset is 262144 bytes (256 KiB).
                    return 262144;
                }
                else
                {
                    return (long)value;
                }
            }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("value", "DBQuantaSize_3 must be > 0");
                SetPropertyValue(CSDKPROPERTY.GLOBAL_DBQUANTA_SIZE_3.ToString(), value);
            }
        }

        /// <summary>
        ///  Get or set the 4th DB quanta size in bytes.
        /// </summary>
        public long DBQuantaSize_4
        {
            get
            {
                object value = GetPropertyValue(CSDKPROPERTY.GLOBAL_DBQUANTA_SIZE_4.ToString());
                if (value == null)
                {
                    // Default when unset is 1048576 bytes (1 MiB). The five defaults grow from
                    // 10240 up to 1048576.
                    return 1048576;
                }
                else
                {
                    return (long)value;
                }
            }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("value", "DBQuantaSize_4 must be > 0");
                SetPropertyValue(CSDKPROPERTY.GLOBAL_DBQUANTA_SIZE_4.ToString(), value);
            }
        }

        /// <summary>
        ///  Get or set the maximum memory to be used by the API.
        /// </summary>
        public long MaxPoolMemory
        {
            get
            {
                object value = GetPropertyValue(CSDKPROPERTY.GLOBAL_MAXPOOLMEM.ToString());
                if (value == null)
                {
                    // Default when unset is 1073741824 bytes, which is 1 GiB.
                    return 1073741824;
                }
                else
                {
                    return (long)value;
                }
            }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("value", "MaxPoolMemory must be > 0");
                SetPropertyValue(CSDKPROPERTY.GLOBAL_MAXPOOLMEM.ToString(), value);
            }
        }

        /// <summary>
        ///  Get or set the GssLibraryName
        /// </summary>
        public string GssLibraryName
        {
            get
            {
                // Returns null when no library name has been set, because the constructor seeds
                // this key with null.
                return (string)GetPropertyValue(CSDKPROPERTY.GLOBAL_GSS_KRB_LIB.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.GLOBAL_GSS_KRB_LIB.ToString(), value);
            }
        }

        /// <summary>
        ///  Get or set the TlsLibraryName
        /// </summary>
        public string TlsLibraryName
        {
            get
            {
                return (string)GetPropertyValue(CSDKPROPERTY.GLOBAL_SSL_LIB.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.GLOBAL_SSL_LIB.ToString(), value);
            }
        }

        /// <summary>
        ///  Get or set the CryptoLibraryName
        /// </summary>
        public string CryptoLibraryName
        {
            get
            {
                return (string)GetPropertyValue(CSDKPROPERTY.GLOBAL_CRYPTO_LIB.ToString());
            }
            set
            {
                SetPropertyValue(CSDKPROPERTY.GLOBAL_CRYPTO_LIB.ToString(), value);
            }
        }
    }
}
