using System;
using System.Runtime.Serialization;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Permissions;
using System.Security;

namespace BrireRen.Talvovio.Utils.Types
{
    /// <summary>
    /// Binder special to allow deserialization from binary serializers for
    /// serializable classes compiled to different assembly versions. 
    /// V. important do not to highlight in CS proj this needed asset,
    /// as it will then will be compiled with the same assembly version
    /// as the product and provide no cross version serialization.
    /// </summary>
    sealed class AllowAllAssemblyVersionsDeserializationBinder : SerializationBinder
    {
        /// <summary>
        /// Will bind to the type from executing assembly kind of allowing
        /// the deserialization to consitute on the classes with the same name
        /// from a different assembly version
        /// </summary>
        /// <param name="assemblyName">Will be ignored - see above descr.</param>
        /// <param name="typeName">Type name. Must exist in executing assembly</param>
        public override Type BindToType(string assemblyName, string typeName)
        {
            // The incoming assembly name is never used; the executing assembly's full name,
            // including its version, always replaces it.
            String currentAssembly = Assembly.GetExecutingAssembly().FullName;

            // In this case we are always using the current assembly
            // Type.GetType returns null when no type of that name exists in the executing
            // assembly, and that null is handed back to the formatter.
            return Type.GetType(String.Format("{0}, {1}",
                typeName, currentAssembly));
        }
    }
}
