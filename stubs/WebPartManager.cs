// Stand-in for System.Web's WebPartManager, which Mono's System.Web lacks. JalleTra.OnPreRender names it,
// and Mono fails a whole method that names a missing type, so src/DalsaBex.csproj compiles this class
// into DalsaBex.dll (warning CS0436). Like the real one it returns the manager that the page holds:
// a page without one gets null.
namespace System.Web.UI.WebControls.WebParts
{
	public class WebPartManager : Control
	{
		public static WebPartManager GetCurrentWebPartManager(Page page)
		{
			return page.Items[typeof(WebPartManager)] as WebPartManager;
		}
	}
}
