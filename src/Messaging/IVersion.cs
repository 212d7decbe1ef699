/*
 * Version and build details for the assembly and the native library, each exposed as a string,
 * build dates included.
 */
namespace BrireRen.Talvovio.Messaging
{
    public interface IVersion
    {
        string AssemblyVersion { get; }
        string AssemblyFileVersion { get; }
        string AssemblyInformationalVersion { get; }
        string AssemblyBuildDate { get; }
        string NatvieTalvoVioVersion { get; }
        string NativeTalvoVioBuildDate { get; }
        string NativeTalvoVioVariant { get; }
        string SourceRevision { get; }
    }
}
