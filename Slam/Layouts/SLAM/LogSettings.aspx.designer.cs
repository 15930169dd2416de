namespace Slam.Layouts.SLAM
{
    public partial class LogSettings
    {
        protected global::Microsoft.SharePoint.WebControls.EncodedLiteral EncodedLiteral1;

        protected global::Microsoft.SharePoint.WebControls.EncodedLiteral EncodedLiteral2;
    }
}
