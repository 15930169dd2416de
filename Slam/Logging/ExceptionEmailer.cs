using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace Slam.Logging
{
    /// <summary>
    /// Mails exceptions with SharePoint's mail.
    /// </summary>
    public static class ExceptionEmailer
    {
        /// <summary>
        /// Sends the exception's message followed by its full text to the address.
        /// </summary>
        public static void Send(SPWeb web, string to, Exception ex)
        {
            SPUtility.SendEmail(web, false, false, to, "SLAM exception: " + ex.GetType().Name, ex.Message + Environment.NewLine + ex);
        }
    }
}
