using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace Slam
{
    public class SlamSettings
    {
        /// <summary>
        /// Process-wide cache keyed by site collection URL; shared by all instances and threads,
        /// which lock it.
        /// </summary>
        private static Dictionary<string, Hashtable> _settings = new Dictionary<string, Hashtable>();
        private string _siteCollectionUrl;

        public Hashtable Settings
        {
            get
            {
                // After ResetSettings has cleared the cache, a new instance reloads this URL.
                lock (_settings)
                {
                    return _settings.ContainsKey(_siteCollectionUrl) ? _settings[_siteCollectionUrl] : new SlamSettings(_siteCollectionUrl).Settings;
                }
            }
        }

        public SlamSettings(string siteCollectionUrl)
        {
            _siteCollectionUrl = siteCollectionUrl;

            // Loads each URL only once; later instances reuse the cached table without rereading
            // properties.
            lock (_settings)
            {
                if (!_settings.ContainsKey(siteCollectionUrl))
                {
                    // The table is added once loaded, so a failed load is tried again by the next
                    // instance.
                    Hashtable settings = new Hashtable();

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
                                    settings.Add(property.Key, property.Value);
                                }
                            }
                        }
                    });

                    SPSecurity.RunWithElevatedPrivileges(secureCode);
                    _settings.Add(siteCollectionUrl, settings);
                }
            }
        }

        /// <summary>
        /// Drops every cached URL so the next construction or Settings read reloads from the root web.
        /// </summary>
        public static void ResetSettings()
        {
            lock (_settings)
            {
                _settings.Clear();
            }
        }
    }
}
