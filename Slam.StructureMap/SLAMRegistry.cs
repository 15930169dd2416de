using Slam.Activation;
using Slam.Configuration;
using Slam.Data;
using Slam.Logging;
using StructureMap;
using StructureMap.Configuration.DSL;
using IActivator = Slam.Activation.IActivator;
using Activator = Slam.Activation.Activator;
using Slam.SharePoint;
using System;
using System.Configuration;

namespace Slam.StructureMap
{
    /// <summary>
    /// A <see cref="Registry"/> for default SLAM implementations.
    /// </summary>
    public class SLAMRegistry : Registry
    {
        #region Constructors

        /// <summary>
        /// Instantiates a new instance of <see cref="SLAMRegistry"/>.
        /// </summary>
        public SLAMRegistry()
        {
            // Either app setting selects an explicit configuration location; when both are
            // present, the "Slam.ConfigurationManager.Config" key takes precedence over the older
            // "BELLATIA.SLAM" key.
            if (ConfigurationManager.AppSettings["Slam.ConfigurationManager.Config"] != null || ConfigurationManager.AppSettings["BELLATIA.SLAM.ConfigurationManager.Config"] != null)
            {
                // Singleton so every resolve shares one configuration manager and its loaded
                // configuration.
                For<IConfigurationManager>().Singleton()
                .Use<XmlConfigurationManager>()
                .Ctor<string>("configurationLocation").Is(ConfigurationManager.AppSettings["Slam.ConfigurationManager.Config"] ?? ConfigurationManager.AppSettings["BELLATIA.SLAM.ConfigurationManager.Config"]);
            }
            else
            {
                // With neither setting present, the parameterless constructor is used and this one
                // pre-built instance is returned for every resolve.
                For<IConfigurationManager>().Singleton().Use(new XmlConfigurationManager());
            }

            // These registrations use the container's default lifecycle rather than being
            // singletons.
            For<IDataServices>().Use<SqlDataServices>();
            For<ILog>().Use<DefaultLog>();
            For<IDataSynchronizer>().Use<DataSynchronizer>();
            For<IDataSynchronizeTypeProcessor>().Use<SqlDataSynchronizeTypeProcessor>();
            For<IActivator>().Use<Activator>();
            For<IListItemExtensions>().Use<DefaultListItemExtensions>();
        }

        #endregion
    }
}
