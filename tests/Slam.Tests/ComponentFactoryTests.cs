/*
 * Tests how the component factory reads the SLAM configuration that Env writes and picks an
 * implementation per configured type and profile. Host's methods run inside a fresh AppDomain made
 * by Env.InNewDomain and return only plain values (a bool, a message or a type name) across the
 * boundary. One test rewrites the shared config file with an unloadable profile and restores it in
 * a finally block, so that later tests see the good file again.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using Slam.Configuration;
using Slam.Data;
using Slam.Exceptions;
using Slam.SharePoint;
using Slam.StructureMap;
using Xunit;

namespace Slam.Tests
{
    public class ComponentFactoryTests
    {
        public ComponentFactoryTests()
        {
            // Draining the journal keeps statements left by earlier tests from carrying over;
            // these tests read none themselves.
            Env.TakeStatements();
        }

        // The tests that set the component factory up again do so in a new AppDomain: under Mono,
        // once ASP.NET has served a request in the process, this domain's app settings read empty.
        [Fact]
        public void OneConfigurationManagerReadsTheFileTheNewerAppSettingNames()
        {
            // The older setting names a file that does not exist.
            Assert.True(Env.InNewDomain<Host>().OneManagerReadsTheConfiguredProfiles());
        }

        [Fact]
        public void WithoutASettingSlamConfigBesideTheProgramIsRead()
        {
            // Env writes slam.test.config, not slam.config, so the default lookup finds no file,
            // and the message must name the full path under the base directory.
            SlamException ex = Assert.Throws<SlamException>(() => new XmlConfigurationManager().GetSection<object>("TypeProfiles"));
            Assert.Equal("SLAM configuration file not found: " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "slam.config"), ex.Message);
        }

        [Fact]
        public void TypeProfilesResolvePerConfiguredType()
        {
            ComponentFactory factory = new ComponentFactory();
            // Guarded has TypeProfile Guard in the config and must give GuardedItems. Products has
            // no profile and gets the default. A type name absent from the config still resolves
            // IDataServices to SqlDataServices. The random list IDs show that the choice rests on
            // the type name.
            Assert.IsType<GuardedItems>(factory.GetInstance<IListItemExtensions>("http://localhost", "/", Guid.NewGuid().ToString(), "Guarded"));
            Assert.IsType<DefaultListItemExtensions>(factory.GetInstance<IListItemExtensions>("http://localhost", "/", Guid.NewGuid().ToString(), "Products"));
            Assert.IsType<SqlDataServices>(factory.GetInstance<IDataServices>("http://localhost", "/", "", "Unconfigured"));
        }

        [Fact]
        public void ResetContainerReloadsTheProfilesAndAnUnloadableOneThrowsUntilMended()
        {
            Host host = Env.InNewDomain<Host>();
            Assert.Null(host.FactoryError(false));
            string good = File.ReadAllText(Env.ConfigPath);
            // Only the profile's type name changes, to one whose assembly does not exist.
            File.WriteAllText(Env.ConfigPath, good.Replace("Slam.Tests.GuardProfile, Slam.Tests", "No.Such.Profile, Nowhere"));
            try
            {
                // ResetContainer rereads the edited file and must fail with a message naming the
                // profile and the bad type. A factory built afterwards without a reset must fail
                // too.
                Assert.StartsWith("Unable to load assembly for Type Profile: Guard, No.Such.Profile, Nowhere", host.FactoryError(true));
                Assert.NotNull(host.FactoryError(false));
            }
            finally
            {
                File.WriteAllText(Env.ConfigPath, good);
            }
            // Once the file is mended, a new factory builds again and still resolves the Guard
            // profile.
            Assert.Null(host.FactoryError(false));
            Assert.True(host.OneManagerReadsTheConfiguredProfiles());
        }

        [Fact]
        public void TypeContainerFindsTheBuilderWhenSlamIsLoadedFirst()
        {
            Assert.Equal(typeof(GuardedItems).FullName, Env.InNewDomain<Host>().Resolve());
        }

        public class Host : MarshalByRefObject
        {
            /// <summary>
            /// Loads the receivers' assembly before Slam.StructureMap, as SharePoint does.
            /// </summary>
            public string Resolve()
            {
                SPWeb web = Example.ExampleSite.Open();
                System.Activator.CreateInstance(Type.GetType("Slam.StructureMap.ComponentFactory, Slam.StructureMap", true));
                // Lists.Add returns the new list's ID, which indexes the collection. Naming the
                // list Guarded ties it to the Guard profile.
                return new TypeContainer(web.Lists[web.Lists.Add("Guarded", "", SPListTemplateType.GenericList)]).Resolve<IListItemExtensions>().GetType().FullName;
            }

            public bool OneManagerReadsTheConfiguredProfiles()
            {
                ComponentFactory factory = new ComponentFactory();
                IConfigurationManager manager = factory.GetInstance<IConfigurationManager>();
                // The interface comparison is by reference, so both calls must return the same
                // manager, and that manager must list the Guard profile.
                return manager == factory.GetInstance<IConfigurationManager>()
                    && manager.GetSection<XmlTypeProfileSection>("TypeProfiles").GetCustomTypeProfiles().Any(p => p.Name == "Guard")
                    && factory.GetInstance<IListItemExtensions>("http://localhost", "/", "", "Guarded") is GuardedItems;
            }

            /// <summary>
            /// The message of the exception that a new component factory (and its ResetContainer)
            /// throws, or null.
            /// </summary>
            public string FactoryError(bool reset)
            {
                try
                {
                    // Building the factory inside the try also catches failures of the constructor
                    // itself, not only those of ResetContainer.
                    ComponentFactory factory = new ComponentFactory();
                    if (reset)
                    {
                        factory.ResetContainer();
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }
        }
    }
}
