using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using BrireRen.Talvovio.Messaging;
using BrireRen.Talvovio.Messaging.Native;
using BrireRen.Talvovio.Messaging.Native.Interop;
using BrireRen.Talvovio.Utils.Logger;

namespace BrireRen.Talvovio.Utils
{
    /// <summary>
    /// Reads, once, the version attributes of this assembly and the version record of the native
    /// library. A value that cannot be read is "n/a", which ContextFactoryImpl.GetVersion takes as
    /// a reason to read again.
    /// </summary>
    internal class SDKVersionImpl
    {
        private static ISolLogger logger = SolLogManager.GetCurrentClassSolLogger(typeof(SDKVersionImpl));

        private const string NOT_AVAILABLE = "n/a";

        private readonly string m_assemblyVersion = NOT_AVAILABLE;
        private readonly string m_fileVersion = NOT_AVAILABLE;
        private readonly string m_informationalVersion = NOT_AVAILABLE;
        private readonly string m_buildDate = NOT_AVAILABLE;
        private readonly string m_sourceRevision = NOT_AVAILABLE;
        private readonly string m_nativeVersion = NOT_AVAILABLE;
        private readonly string m_nativeBuildDate = NOT_AVAILABLE;
        private readonly string m_nativeVariant = NOT_AVAILABLE;

        internal SDKVersionImpl()
        {
            Assembly assembly = typeof(SDKVersionImpl).Assembly;
            m_assemblyVersion = assembly.GetName().Version?.ToString() ?? NOT_AVAILABLE;
            m_fileVersion = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version ?? NOT_AVAILABLE;
            m_informationalVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? NOT_AVAILABLE;
            // The build adds "+<source revision>" to the informational version when it knows the
            // revision.
            int plus = m_informationalVersion.IndexOf('+');
            if (plus >= 0 && plus < m_informationalVersion.Length - 1)
            {
                m_sourceRevision = m_informationalVersion.Substring(plus + 1);
            }
            // The assembly carries no build time of its own; its file was written by the build.
            if (!string.IsNullOrEmpty(assembly.Location))
            {
                m_buildDate = File.GetLastWriteTimeUtc(assembly.Location).ToString("yyyy-MM-dd HH:mm:ss 'UTC'");
            }

            try
            {
                VersionInfoStruct v = new VersionInfoStruct();
                if (MAdapter.GetVersionInfo(ref v) == ReturnCode.TALVOVIO_OK)
                {
                    m_nativeVersion = Marshal.PtrToStringAnsi(v.version) ?? NOT_AVAILABLE;
                    m_nativeBuildDate = Marshal.PtrToStringAnsi(v.dateTime) ?? NOT_AVAILABLE;
                    m_nativeVariant = Marshal.PtrToStringAnsi(v.variant) ?? NOT_AVAILABLE;
                }
            }
            catch (Exception e)
            {
                // Without the native library the native fields stay "n/a".
                if (logger.IsWarnEnabled)
                {
                    logger.WarnException("Failed to read the native library version", e);
                }
            }
        }

        internal string _AssemblyVersion
        {
            get { return m_assemblyVersion; }
        }

        internal string _FileVersion
        {
            get { return m_fileVersion; }
        }

        internal string _InformationalVersion
        {
            get { return m_informationalVersion; }
        }

        internal string _BuildDate
        {
            get { return m_buildDate; }
        }

        internal string _NativeVersion
        {
            get { return m_nativeVersion; }
        }

        internal string _NativeBuildDate
        {
            get { return m_nativeBuildDate; }
        }

        internal string _NativeVariant
        {
            get { return m_nativeVariant; }
        }

        internal string _SourceRevision
        {
            get { return m_sourceRevision; }
        }
    }
}
