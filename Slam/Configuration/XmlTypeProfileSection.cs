using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Slam.Configuration
{
    /// <summary>
    /// The configured types and type profiles of an XML configuration.
    /// </summary>
    public class XmlTypeProfileSection
    {
        private readonly XDocument _document;

        public XmlTypeProfileSection(XDocument document)
        {
            _document = document;
        }

        /// <summary>
        /// The TypeProfile elements under TypeProfiles.
        /// </summary>
        public IEnumerable<CustomTypeProfile> GetCustomTypeProfiles()
        {
            return _document.Root.Elements("TypeProfiles").Elements("TypeProfile")
                .Select(e => new CustomTypeProfile { Name = (string)e.Attribute("Name"), AssemblyQualifiedTypeName = (string)e.Attribute("AssemblyQualifiedTypeName") })
                .ToList();
        }

        /// <summary>
        /// The type profile of the configured type matching the id (where the type has one) or the
        /// name: its TypeProfile, else "DefaultContentType" or "DefaultList" by its ContentType; null
        /// when no type matches.
        /// </summary>
        public string GetTypeProfileName(string siteCollection, string site, string id, string typeName)
        {
            string typeProfile;
            ConfiguredType type = FindType(siteCollection, site, t => (!string.IsNullOrEmpty(t.Id) && t.Id == id) || t.Name == typeName, out typeProfile);
            if (type == null)
            {
                return null;
            }
            return typeProfile ?? (type.ContentType ? "DefaultContentType" : "DefaultList");
        }

        /// <summary>
        /// Reads the Type elements: the first whose SiteCollection and Site (where given) equal the
        /// ones given and that the match accepts, with its TypeProfile attribute; null when none.
        /// </summary>
        internal ConfiguredType FindType(string siteCollection, string site, Func<ConfiguredType, bool> match, out string typeProfile)
        {
            foreach (XElement element in _document.Root.Elements("Types").Elements("Type"))
            {
                ConfiguredType type = new ConfiguredType
                {
                    Name = (string)element.Attribute("Name"),
                    Id = (string)element.Attribute("Id"),
                    ContentType = (bool?)element.Attribute("ContentType") ?? false,
                    SiteCollection = (string)element.Attribute("SiteCollection"),
                    Site = (string)element.Attribute("Site"),
                    TypeIdDefinition = (string)element.Attribute("TypeIdDefinition"),
                    SynchronousUpdates = (bool?)element.Attribute("SynchronousUpdates") ?? false
                };
                type.Fields.AddRange(element.Elements("Field").Select(f => new Field((string)f.Attribute("Name"))
                {
                    Required = (bool?)f.Attribute("Required") ?? false,
                    SharePointType = (string)f.Attribute("SharePointType")
                }));

                if ((string.IsNullOrEmpty(type.SiteCollection) || type.SiteCollection == siteCollection)
                    && (string.IsNullOrEmpty(type.Site) || type.Site == site)
                    && match(type))
                {
                    typeProfile = (string)element.Attribute("TypeProfile");
                    return type;
                }
            }
            typeProfile = null;
            return null;
        }
    }
}
