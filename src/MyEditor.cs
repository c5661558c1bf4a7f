/*
 * Renders a fixed credits and version block, plus a license line when JalleTra.licenseInfo is
 * non-empty; it has no input controls, so syncing does nothing and applying always reports
 * success.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;

namespace DalsaBex
{
    public class MyEditor : EditorPart
    {
        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("Quick Links Web Part<br>&copy; 2025 <a href='http://www.vendor.example/sharepoint' title='Vendor Sharepoint Homepage'>EXAMPLE VENDOR LTD</a>");
            writer.Write("<br><span style='color:gray'>Version 1.0.29</span>");
            writer.Write("&nbsp;<a href='http://www.vendor.example/apps/page.asp?Q=5909' target=_blank>(Details..)</a>");
            if (JalleTra.licenseInfo != "")
            {
                writer.Write("<br/><font color=green>" + JalleTra.licenseInfo + "</font>");
            }
        }

        public override void SyncChanges()
        {
            
        }

        public override bool ApplyChanges()
        {
            // Returning true tells the Web Parts framework that the apply step succeeded.
            return true;
        }
    }
}
