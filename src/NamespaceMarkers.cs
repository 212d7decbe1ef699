// Namespaces that files of the first commit import but take nothing from. A namespace exists in
// C# only while a type is declared in it, so each holds one empty internal marker.

namespace BrireRen.Talvovio.Diagnostics
{
    /// <summary>Keeps the namespace imported by Messaging/Native/MAdapter.cs.</summary>
    internal static class NamespaceMarker
    {
    }
}

namespace BrireRen.Talvovio.Utils.Logger.Impl
{
    /// <summary>Keeps the namespace imported by Messaging/Native/BasicMessageImpl.cs.</summary>
    internal static class NamespaceMarker
    {
    }
}

namespace BrireRen.Talvovio.Utils.Runtime
{
    /// <summary>
    /// Keeps the namespace imported by Messaging/Native/ConsumerIdList.cs, ContainerBase.cs and
    /// ReplicationGroupMessageIdImpl.cs.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
