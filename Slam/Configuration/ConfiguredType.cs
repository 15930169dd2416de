/*
 * Holds the settings for one configured type as plain get/set properties backed by private fields,
 * with no validation; the strings default to null and the flags to false until a caller sets them.
 * Fields has no setter, so callers change its entries in place on the one list each instance owns.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Web.Configuration;

namespace Slam.Configuration
{
    public class ConfiguredType
    {
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string id;
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        private bool contentType;
        public bool ContentType
        {
            get { return contentType; }
            set { contentType = value; }
        }

        private string site;
        public string Site
        {
            get { return site; }
            set { site = value; }
        }

        private string siteCollection;
        public string SiteCollection
        {
            get { return siteCollection; }
            set { siteCollection = value; }
        }

        private string typeIdDef;
        public string TypeIdDefinition
        {
            get { return typeIdDef; }
            set { typeIdDef = value; }
        }

        private bool synchronousUpdates;
        /// <summary>
        /// When true, the SLAM ID field control saves and synchronizes New and Edit forms itself.
        /// </summary>
        public bool SynchronousUpdates
        {
            get { return synchronousUpdates; }
            set { synchronousUpdates = value; }
        }

        /// <summary>
        /// Initialized here rather than in a constructor, so Fields is never null and reads as an
        /// empty list until entries are added.
        /// </summary>
        private List<Field> fields = new List<Field>();
        public List<Field> Fields
        {
            get { return fields; }
        }
    }
}
