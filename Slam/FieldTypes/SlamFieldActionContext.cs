/*
 * Bundles what an ISlamFieldAction receives in Run: the field, its SlamIdFieldControl, the form
 * URL, the list item id and the SLAM id as settable properties, plus the HTTP and SharePoint
 * contexts.
 */
using Microsoft.SharePoint;
using System.Web;

namespace Slam.FieldTypes
{
    public class SlamFieldActionContext
    {
        private HttpContext _httpContext;
        private SPContext _spContext;

        public SPField Field { get; set; }
        public SlamIdFieldControl FieldControl { get; set; }
        public string FormUrl { get; set; }
        public int ListItemId { get; set; }
        public string SlamId { get; set; }

        public HttpContext HttpContext
        {
            get
            {
                // The first read that finds a current context keeps it, and later reads return
                // that instance even if HttpContext.Current changes. Reads return null until a
                // current context exists.
                if (_httpContext == null && HttpContext.Current != null)
                {
                    _httpContext = HttpContext.Current;
                }

                return _httpContext;
            }
        }

        public SPContext SPContext
        {
            get
            {
                // Same capture-on-first-read rule as HttpContext, applied to SPContext.Current.
                if (_spContext == null && SPContext.Current != null)
                {
                    _spContext = SPContext.Current;
                }

                return _spContext;
            }
        }
    }
}
