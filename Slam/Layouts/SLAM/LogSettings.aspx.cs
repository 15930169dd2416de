/*
 * Code-behind for a SharePoint layouts page that inherits LayoutsPageBase and adds no load-time
 * logic of its own.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebControls;

namespace Slam.Layouts.SLAM
{
    public partial class LogSettings : LayoutsPageBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            
        }
    }
}
