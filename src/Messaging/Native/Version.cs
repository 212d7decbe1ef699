/*
 * Exposes version and build information for the managed assembly and the native library. Each
 * property forwards to an SDKVersionImpl created once in the constructor. Equality and hashing let
 * two version objects be compared, and ToString lays the values out one per tab-indented line.
 */
namespace BrireRen.Talvovio.Messaging.Native
{
    using System;
    using BrireRen.Talvovio.Utils;
    using BrireRen.Talvovio.Utils.Types;

    internal class Version : IVersion
    {
        private SDKVersionImpl impl;

        internal Version()
        {
            this.impl = new SDKVersionImpl();
        }

        public string AssemblyVersion
        {
            get
            {
                return impl._AssemblyVersion;
            }
        }

        public string AssemblyFileVersion
        {
            get
            {
                return impl._FileVersion;
            }
        }

        public string AssemblyInformationalVersion
        {
            get
            {
                return impl._InformationalVersion;
            }
        }

        public string AssemblyBuildDate
        {
            get
            {
                return impl._BuildDate;
            }
        }

        public string NatvieTalvoVioVersion
        {
            get
            {
                return impl._NativeVersion;
            }
        }

        public string NativeTalvoVioBuildDate
        {
            get
            {
                return impl._NativeBuildDate;
            }
        }

        public string NativeTalvoVioVariant
        {
            get
            {
                return impl._NativeVariant;
            }
        }

        public string SourceRevision
        {
            get
            {
                return impl._SourceRevision;
            }
        }

        /// <summary>
        /// Six of the eight values are compared. AssemblyInformationalVersion and SourceRevision
        /// are left out, so two objects that differ only in those count as equal. Any IVersion
        /// implementation, not only Version, can be the argument.
        /// </summary>
        public override bool Equals(object obj)
        {
            IVersion version = obj as IVersion;
            if (version == null)
            {
                return false;
            }

            return this.AssemblyBuildDate.Equals(version.AssemblyBuildDate)
                && this.AssemblyFileVersion.Equals(version.AssemblyFileVersion)
                && this.AssemblyVersion.Equals(version.AssemblyVersion)
                && this.NativeTalvoVioBuildDate.Equals(version.NativeTalvoVioBuildDate)
                && this.NativeTalvoVioVariant.Equals(version.NativeTalvoVioVariant)
                && this.NatvieTalvoVioVersion.Equals(version.NatvieTalvoVioVersion);
        }

        /// <summary>
        /// Only the file version is hashed. Equals requires equal file versions, so equal objects
        /// always get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return this.AssemblyFileVersion.GetHashCode();
        }

        /// <summary>
        /// SourceRevision is not part of the text. Each line starts with a tab and ends with a
        /// newline, so the result fits inside a longer message, such as the one logged when a
        /// library is missing.
        /// </summary>
        public override string ToString()
        {
            Utilities.SafeStringBuilder sb = new Utilities.SafeStringBuilder(new System.Text.StringBuilder());
            sb
                .Append("\tAssembly Informational Version: ").Append(this.AssemblyInformationalVersion).Append("\n")
                .Append("\tAssembly File Version: ").Append(this.AssemblyFileVersion).Append("\n")
                .Append("\tAssembly Version: ").Append(this.AssemblyVersion).Append("\n")
                .Append("\tAssembly Build Date: ").Append(this.AssemblyBuildDate).Append("\n")
                .Append("\ttalvoVio Version: ").Append(this.NatvieTalvoVioVersion).Append("\n")
                .Append("\ttalvoVio Build Date: ").Append(this.NativeTalvoVioBuildDate).Append("\n")
                .Append("\ttalvoVio Variant: ").Append(this.NativeTalvoVioVariant).Append("\n");

            return sb.ToString();
        }
    }
}
