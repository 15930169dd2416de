/*
 * Wraps a site collection URL and creates its SlamSettings lazily. The first read of Settings
 * builds one instance, which loads the site's "slam" root-web properties into the shared cache if
 * that URL isn't cached yet. Later reads reuse the same instance.
 */
using Slam.Logging;
using System.Security.Principal;
using System.Security.Cryptography;
using Slam.Configuration;

namespace Slam
{
    /// <summary>
    /// Provides access to a SharePoint site collection
    /// </summary>
    public class SlamSiteCollection
    {
        private string _siteCollectionUrl;

        private SlamSettings _settings;

        public SlamSettings Settings
        {
            get
            {
                // The instance is built once per SlamSiteCollection and is kept even after
                // SlamSettings.ResetSettings clears the shared cache.
                if (_settings == null)
                {
                    _settings = new SlamSettings(_siteCollectionUrl);
                }

                return _settings;
            }
        }

        public SlamSiteCollection(string siteCollectionUrl)
        {
            _siteCollectionUrl = siteCollectionUrl;
        }
    }
}
