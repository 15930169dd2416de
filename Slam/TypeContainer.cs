/*
 * Finds, once per AppDomain, the first concrete implementations of ITypeContainer and
 * ITypeContainerBuilder among the loaded assemblies and records their assembly-qualified names.
 * Each TypeContainer then instantiates the recorded builder type and asks it for a container built
 * for a list or a content type. Resolve forwards to that container. Assemblies loaded after the
 * static scan are not considered.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.SharePoint;
using Slam.Internal;

namespace Slam
{
    public class TypeContainer
    {
        private ITypeContainer _innerContainer;
        private ITypeContainerBuilder _innerContainerBuilder;

        private static string _innerContainerInstanceName;
        private static string _innerContainerBuilderInstanceName;

        /// <summary>
        /// Runs once, before the first TypeContainer is created, so both names are fixed for the
        /// AppDomain's lifetime.
        /// </summary>
        static TypeContainer()
        {
            if (string.IsNullOrEmpty(_innerContainerInstanceName) || string.IsNullOrEmpty(_innerContainerBuilderInstanceName))
            {
                Type iTypeContainerType = typeof(ITypeContainer);
                Type iTypeContainerBuilderType = typeof(ITypeContainerBuilder);

                // The assembly order returned by GetAssemblies decides which implementation wins.
                // The first matching type found for each interface is kept.
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (string.IsNullOrEmpty(_innerContainerInstanceName))
                    {
                        Type[] types = assembly.GetTypes();

                        Type type = types.Where(t => !t.IsInterface && iTypeContainerType.IsAssignableFrom(t)).FirstOrDefault();

                        if (type != null)
                        {
                            _innerContainerInstanceName = type.AssemblyQualifiedName;
                        }
                    }

                    if (string.IsNullOrEmpty(_innerContainerBuilderInstanceName))
                    {
                        Type[] types = assembly.GetTypes();

                        Type type = types.Where(t => !t.IsInterface && iTypeContainerBuilderType.IsAssignableFrom(t)).FirstOrDefault();

                        if (type != null)
                        {
                            _innerContainerBuilderInstanceName = type.AssemblyQualifiedName;
                        }
                    }

                    // The scan stops as soon as both names are known, so the remaining assemblies
                    // are not inspected.
                    if (!string.IsNullOrEmpty(_innerContainerInstanceName) && !string.IsNullOrEmpty(_innerContainerBuilderInstanceName))
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Each constructor creates a fresh builder and builds a new inner container, so no state
        /// is shared between TypeContainer instances.
        /// </summary>
        public TypeContainer(SPList list)
        {
            _innerContainerBuilder = Type.GetType(_innerContainerBuilderInstanceName).CreateInstance<ITypeContainerBuilder>();
            _innerContainer = _innerContainerBuilder.Build(list);
        }

        public TypeContainer(SPContentType contentType)
        {
            _innerContainerBuilder = Type.GetType(_innerContainerBuilderInstanceName).CreateInstance<ITypeContainerBuilder>();
            _innerContainer = _innerContainerBuilder.Build(contentType);
        }

        /// <summary>
        /// Delegates to the container produced by the builder for this list or content type.
        /// </summary>
        public T Resolve<T>()
        {
            return _innerContainer.Resolve<T>();
        }
    }
}
