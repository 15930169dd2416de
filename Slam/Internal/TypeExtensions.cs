using System;

namespace Slam.Internal
{
    /// <summary>
    /// Creates components from the types that configuration names.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// Creates an instance of the type with its public parameterless constructor.
        /// </summary>
        public static T CreateInstance<T>(this Type type)
        {
            return (T)System.Activator.CreateInstance(type);
        }
    }
}
