using System;
using System.IO;
using Microsoft.SharePoint;
using Slam.Configuration;
using Slam.Data;
using Slam.SharePoint;
using Slam.StructureMap;
using Xunit;

namespace Slam.Tests
{
    public class ComponentFactoryTests
    {
        public ComponentFactoryTests()
        {
            Env.TakeStatements();
        }

        [Fact]
        public void OneConfigurationManagerReadsTheFileTheNewerAppSettingNames()
        {
            ComponentFactory factory = new ComponentFactory();
            IConfigurationManager manager = factory.GetInstance<IConfigurationManager>();
            Assert.Same(manager, factory.GetInstance<IConfigurationManager>());
            // The older setting names a file that does not exist.
            Assert.Contains(manager.GetSection<XmlTypeProfileSection>("TypeProfiles").GetCustomTypeProfiles(), p => p.Name == "Guard");
        }

        [Fact]
        public void TypeProfilesResolvePerConfiguredType()
        {
            ComponentFactory factory = new ComponentFactory();
            Assert.IsType<GuardedItems>(factory.GetInstance<IListItemExtensions>("http://localhost", "/", Guid.NewGuid().ToString(), "Guarded"));
            Assert.IsType<DefaultListItemExtensions>(factory.GetInstance<IListItemExtensions>("http://localhost", "/", Guid.NewGuid().ToString(), "Products"));
            Assert.IsType<SqlDataServices>(factory.GetInstance<IDataServices>("http://localhost", "/", "", "Unconfigured"));
        }

        [Fact]
        public void UnloadableTypeProfileThrowsUntilTheConfigurationIsMended()
        {
            string good = File.ReadAllText(Env.ConfigPath);
            File.WriteAllText(Env.ConfigPath, good.Replace("Slam.Tests.GuardProfile, Slam.Tests", "No.Such.Profile, Nowhere"));
            try
            {
                Exception ex = Assert.Throws<Exception>(() => new ComponentFactory().ResetContainer());
                Assert.StartsWith("Unable to load assembly for Type Profile: Guard, No.Such.Profile, Nowhere", ex.Message);
                Assert.Throws<Exception>(() => new ComponentFactory());
            }
            finally
            {
                File.WriteAllText(Env.ConfigPath, good);
            }
            Assert.IsType<GuardedItems>(new ComponentFactory().GetInstance<IListItemExtensions>("http://localhost", "/", "", "Guarded"));
        }

        [Fact]
        public void TypeContainerFindsTheBuilderWhenSlamIsLoadedFirst()
        {
            Assert.Equal(typeof(GuardedItems).FullName, Env.InNewDomain<Host>().Resolve());
        }

        /// <summary>
        /// Loads the receivers' assembly before Slam.StructureMap, as SharePoint does.
        /// </summary>
        public class Host : MarshalByRefObject
        {
            public string Resolve()
            {
                SPWeb web = Example.ExampleSite.Open();
                System.Activator.CreateInstance(Type.GetType("Slam.StructureMap.ComponentFactory, Slam.StructureMap", true));
                return new TypeContainer(web.Lists[web.Lists.Add("Guarded", "", SPListTemplateType.GenericList)]).Resolve<IListItemExtensions>().GetType().FullName;
            }
        }
    }
}
