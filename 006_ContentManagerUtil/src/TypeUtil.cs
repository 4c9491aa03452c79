using System;
using System.Reflection;

namespace ContentManager.Util
{
    /// <summary>
    ///     A set of convenience methods relating to
    ///     reflection/serialization/conversion.
    /// </summary>
    public static class TypeUtil
    {
        /// <summary>
        ///     Resolves the type of <paramref name="typeName"/>, loading
        ///     its <see cref="Assembly"/> by simple name only.
        /// </summary>
        public static Type GetType(string typeName)
        {
            // Only the simple name is used to load the assembly, so version, culture and public
            // key token in the type name are ignored.
            return Type.GetType(
                typeName,
                assemblyName => Assembly.Load(assemblyName.Name),
                (assembly, d, ignoreCase) => assembly == null
                    ? Type.GetType(d, true, ignoreCase)
                    : assembly.GetType(d, true, ignoreCase)
            );
        }
    }
}
