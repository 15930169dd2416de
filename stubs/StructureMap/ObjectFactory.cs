// Stand-in for StructureMap 2.x's static ObjectFactory, which StructureMap 4 no longer has: the
// members that ComponentFactory calls, handing on to a StructureMap 4 Container.
using System;

namespace StructureMap
{
    public static class ObjectFactory
    {
        private static Container _container = new Container();

        /// <summary>
        /// The profile that GetInstance resolves under; null for the container's defaults.
        /// </summary>
        public static string Profile { get; set; }

        /// <summary>
        /// Replaces the container with one configured by the action.
        /// </summary>
        public static void Initialize(Action<ConfigurationExpression> action)
        {
            _container = new Container(action);
        }

        public static T GetInstance<T>()
        {
            return (Profile == null ? _container : _container.GetProfile(Profile)).GetInstance<T>();
        }
    }
}
