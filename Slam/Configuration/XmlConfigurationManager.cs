using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Slam.Exceptions;

namespace Slam.Configuration
{
    /// <summary>
    /// Reads SLAM's configuration from one XML file, loaded once, and hands the XDocument to the
    /// section creators.
    /// </summary>
    public class XmlConfigurationManager : IConfigurationManager
    {
        private readonly string _configurationLocation;
        private readonly Dictionary<string, Func<object, object>> _sections = new Dictionary<string, Func<object, object>>();
        private XDocument _document;

        /// <summary>
        /// Reads slam.config in the AppDomain's base directory.
        /// </summary>
        public XmlConfigurationManager()
            : this("slam.config")
        {
        }

        /// <summary>
        /// Reads the file at the location; a relative one is taken from the AppDomain's base
        /// directory.
        /// </summary>
        public XmlConfigurationManager(string configurationLocation)
        {
            _configurationLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configurationLocation);
        }

        public void RegisterSection(string name, Func<object, object> creator)
        {
            lock (_sections)
            {
                _sections[name] = creator;
            }
        }

        public T GetSection<T>(string name)
        {
            lock (_sections)
            {
                if (_document == null)
                {
                    if (!File.Exists(_configurationLocation))
                    {
                        throw new SlamException("SLAM configuration file not found: " + _configurationLocation);
                    }
                    _document = XDocument.Load(_configurationLocation);
                }
                return (T)_sections[name](_document);
            }
        }
    }
}
