/*
 * Builds and serves a single process-wide StructureMap container for Slam components. The first
 * construction runs setup under a shared lock: it initializes the container from a registry, adds
 * two built-in type profiles and any custom profiles listed in the "TypeProfiles" configuration
 * section, then initializes the container again so those profiles take effect. Later calls resolve
 * components either with the current profile or after selecting a profile by site collection,
 * site, optional id and type name. A static flag records that setup finished, and resetting clears
 * it so setup runs again.
 */
using Slam.Configuration;
using StructureMap;
using StructureMap.Configuration.DSL;
using System;
using System.Xml.Linq;
using Slam;
using Slam.StructureMap;
using Slam.Internal;

namespace Slam.StructureMap
{
    public class ComponentFactory : IComponentFactory
    {
        #region Fields

        /// <summary>
        /// Shared by every instance and set only after setup finishes, so if setup throws it stays
        /// false and the next construction tries again.
        /// </summary>
        private static Boolean configured;

        /// <summary>
        /// Held while the container is set up and while a profile is selected and resolved, so
        /// that another thread's setup or profile does not come between.
        /// </summary>
        private static readonly object syncRoot = new object();

        #endregion

        #region Constructors

        public ComponentFactory()
        {
            lock (syncRoot)
            {
                // Every construction takes the lock, so only the first one runs setup while the
                // others wait and then find the flag set.
                Initialize();
            }
        }

        #endregion

        #region Methods

        private void Initialize()
        {
            if (!configured)
            {
                // Registry is the primary container for all components
                SLAMRegistry registry = new SLAMRegistry();
                // The container is initialized once before any profiles exist so that the
                // configuration manager can be resolved from it to read the profile section.
                ObjectFactory.Initialize(container =>
                                             {
                                                 container.AddRegistry(registry);
                                             });

                // Preprocess of profiles
                DefaultContentTypeProfile defaultContentTypes = new DefaultContentTypeProfile();
                // The built-in profiles are added to the registry before the custom ones.
                defaultContentTypes.CreateProfile(registry, "DefaultContentType");

                DefaultListTypeProfile defaultListTypes = new DefaultListTypeProfile();
                defaultListTypes.CreateProfile(registry, "DefaultList");

                // Now auto load type profiles
                IConfigurationManager configurationManager = ObjectFactory.GetInstance<IConfigurationManager>();
                // The factory turns an XML configuration into the profile section and yields null
                // for any other form.
                configurationManager.RegisterSection("TypeProfiles",
                                            config =>
                                            {
                                                if (config is XDocument)
                                                {
                                                    return new XmlTypeProfileSection((XDocument)config);
                                                }
                                                return null;
                                            });

                XmlTypeProfileSection profileSection = configurationManager.GetSection<XmlTypeProfileSection>("TypeProfiles");

                // Each custom entry names a type by its assembly-qualified name. A profile that
                // comes back null is skipped, while any exception is rethrown with the profile
                // name and type name added to the message.
                foreach (CustomTypeProfile customType in profileSection.GetCustomTypeProfiles())
                {
                    try
                    {
                        // load the type named by the custom type profile
                        ITypeProfile profile = Type.GetType(customType.AssemblyQualifiedTypeName).CreateInstance<ITypeProfile>();
                        if (profile != null)
                        {
                            profile.CreateProfile(registry, customType.Name);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Unable to load assembly for Type Profile: " + customType.Name + ", " + customType.AssemblyQualifiedTypeName + Environment.NewLine + ex.ToString());
                    }
                }

                // reinitialize the container with the profiles added to the registry
                ObjectFactory.Initialize(container =>
                {
                    container.AddRegistry(registry);
                });


                // we have to reset the section
                configurationManager = ObjectFactory.GetInstance<IConfigurationManager>();
                // After the rebuild the manager is resolved anew and the section is registered on
                // it, because the profile lookups below read the section through this instance.
                configurationManager.RegisterSection("TypeProfiles",
                                            config =>
                                            {
                                                if (config is XDocument)
                                                {
                                                    return new XmlTypeProfileSection((XDocument)config);
                                                }
                                                return null;
                                            });

                configured = true;
            }
        }

        public T GetInstance<T>()
        {
            return ObjectFactory.GetInstance<T>();
        }

        public T GetInstance<T>(string siteCollectionUrl)
        {
            return ObjectFactory.GetInstance<T>();
        }

        public T GetInstance<T>(string siteCollection, string site, string typeName)
        {
            // The profile is a process-wide setting on ObjectFactory. Selecting it and resolving
            // under the lock keeps another thread from switching the profile in between. The
            // selection remains after return and also applies to the unlocked overloads above.
            lock (syncRoot)
            {
                IConfigurationManager configurationManager = ObjectFactory.GetInstance<IConfigurationManager>();
                var slamSection = configurationManager.GetSection<XmlTypeProfileSection>("TypeProfiles");
                // An empty id is passed, so the lookup depends only on site collection, site and
                // type name.
                ObjectFactory.Profile = slamSection.GetTypeProfileName(siteCollection, site, "", typeName);

                return ObjectFactory.GetInstance<T>();
            }
        }

        public T GetInstance<T>(string siteCollection, string site, string id, string typeName)
        {
            lock (syncRoot)
            {
                IConfigurationManager configurationManager = ObjectFactory.GetInstance<IConfigurationManager>();
                var slamSection = configurationManager.GetSection<XmlTypeProfileSection>("TypeProfiles");
                // Same selection as the three-argument overload, with the id included in the
                // lookup.
                ObjectFactory.Profile = slamSection.GetTypeProfileName(siteCollection, site, id, typeName);

                return ObjectFactory.GetInstance<T>();
            }
        }

        /// <summary>
        /// This is a very major/destructive operation!!! It resets the entire StructureMap container
        /// and reinitializes everything, including the type profiles. Typically this is used for unit tests
        /// in Visual Studio, but please use with caution!
        /// </summary>
        public void ResetContainer()
        {
            lock (syncRoot)
            {
                // Clearing the flag makes Initialize run the full setup again, and the lock keeps
                // profile lookups out until it finishes.
                configured = false;
                Initialize();
            }
        }

        #endregion
    }
}
