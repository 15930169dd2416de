using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace Slam
{
    public class SlamSettings
    {
        /// <summary>
        /// Process-wide cache keyed by site collection URL; shared by all instances and threads
        /// with no locking.
        /// </summary>
        private static Dictionary<string, Hashtable> _settings = new Dictionary<string, Hashtable>();
        private string _siteCollectionUrl;

        public Hashtable Settings
        {
            get
            {
                // Throws KeyNotFoundException after ResetSettings clears the cache until a new
                // instance reloads that URL.
                return _settings[_siteCollectionUrl];
            }
        }

        public SlamSettings(string siteCollectionUrl)
        {
            _siteCollectionUrl = siteCollectionUrl;

            // Loads each URL only once; later instances reuse the cached table without rereading
            // properties.
            if (!_settings.ContainsKey(siteCollectionUrl))
            {
                // The empty table is added before loading, so a failed load leaves an empty entry
                // that is never retried.
                _settings.Add(siteCollectionUrl, new Hashtable());

                // Runs elevated so root web properties can be read whatever the current user's
                // rights.
                SPSecurity.CodeToRunElevated secureCode = new SPSecurity.CodeToRunElevated(delegate()
                {
                    using (SPSite site = new SPSite(siteCollectionUrl))
                    using (SPWeb contextWeb = site.RootWeb)
                    {
                        foreach (DictionaryEntry property in contextWeb.AllProperties)
                        {
                            // Only properties whose key starts with lowercase "slam" are cached;
                            // the match is case-sensitive.
                            if (property.Key.ToString().StartsWith("slam"))
                            {
                                _settings[siteCollectionUrl].Add(property.Key, property.Value);
                            }
                        }
                    }
                });

                SPSecurity.RunWithElevatedPrivileges(secureCode);
            }
        }

        /// <summary>
        /// Drops every cached URL so the next SlamSettings construction reloads from the root web.
        /// </summary>
        public static void ResetSettings()
        {
            _settings.Clear();
        }
    }
}
