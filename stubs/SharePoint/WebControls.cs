// Stand-in for the pieces that a SharePoint page gives a web part: stylesheet registration, and the
// web part zone that draws each web part in SharePoint's chrome and, in edit mode, its tool pane.
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.WebControls
{
	public class CssRegistration : Control
	{
		// adds a stylesheet link for url to the current page's head, once
		public static void Register(string url)
		{
			HttpContext context = HttpContext.Current;
			if (context.Items["CssRegistration " + url] == null)
			{
				context.Items["CssRegistration " + url] = url;
				((Page)context.Handler).Header.Controls.Add(new LiteralControl("<link rel=\"stylesheet\" type=\"text/css\" href=\"" + HttpUtility.HtmlAttributeEncode(url) + "\"/>\n"));
			}
		}
	}
}

namespace Microsoft.SharePoint.WebPartPages
{
	// Mono's WebPart cannot draw its own frame, nor has it CreateEditorParts; EditorPart fails in
	// OnPreRender outside an EditorZone: so the zone draws the frame, and the tool pane's parts
	// (?ToolPaneView=2) are rendered without joining the page.
	public class WebPartZone : Control
	{
		protected override void Render(HtmlTextWriter writer)
		{
			MethodInfo renderContents = typeof(WebControl).GetMethod("RenderContents", BindingFlags.Instance | BindingFlags.NonPublic);
			foreach (Control control in Controls)
			{
				WebPart part = control as WebPart;
				if (part == null)
				{
					control.RenderControl(writer);
					continue;
				}
				if (part.ChromeType != PartChromeType.None)
				{
					writer.Write("<h2 class=\"ms-webpart-titleText\">" + HttpUtility.HtmlEncode(part.Title) + "</h2>");
				}
				writer.AddAttribute(HtmlTextWriterAttribute.Id, part.ClientID);
				writer.AddAttribute(HtmlTextWriterAttribute.Class, part.CssClass);
				foreach (string key in part.Attributes.Keys)
				{
					writer.AddAttribute(key, part.Attributes[key]);
				}
				writer.RenderBeginTag(HtmlTextWriterTag.Div);
				renderContents.Invoke(part, new object[] { writer });
				writer.RenderEndTag();
				if (Page.Request.QueryString["ToolPaneView"] == "2")
				{
					foreach (EditorPart editor in (EditorPartCollection)part.GetType().GetMethod("CreateEditorParts").Invoke(part, null))
					{
						editor.SyncChanges();
						editor.RenderControl(writer);
					}
				}
			}
		}
	}
}
