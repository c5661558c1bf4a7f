/*
 * Renders the items of a SharePoint list as clickable tiles inside a web part. OnLoad may add an
 * IE compatibility meta tag. CreateChildControls parses the pipe-separated options string, or its
 * query-string replacement, into private fields and registers icon font stylesheets. OnPreRender
 * resolves a license key, opens the site and list, and decides per item whether the current user
 * may see it by author or by a group column. It then appends the tile HTML to the shared `lit`
 * field. RenderContents writes `lit`, the license message, helper scripts, generated CSS and the
 * `dmp` trace log; `isDisabled` set in an earlier phase makes the later phases return at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Xml.Serialization;
using System.IO;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Utilities;
using System.Web;
using System.Drawing;
using System.Collections;
using System.Text.RegularExpressions;

namespace DalsaBex
{
	/// <summary>
	/// Tile web part. Public properties are personalizable and backed by the protected fields
	/// below. The private fields carry state from one page-lifecycle phase to the next within a
	/// single request.
	/// </summary>
	public class JalleTra : WebPart
	{
		/// <summary>
		/// Written into the trace log when tracing is on.
		/// </summary>
		public const string version = "1.0.29";
		protected string _SiteName = "";
		protected string _ListName = "";
		protected string _ViewName = "";
		protected int _TileWidth = 100;
		protected int _TileHeight = 100;
		protected int _TileGap = 8;
		protected int _NbrColumns = 5;
		protected string _MenuItemCSS = "color:white";
		protected string _MenuItemHoverCSS = "opacity:0.8";
		protected IconLayouts _IconLayout = IconLayouts.Center;
		protected bool _OpenNewWindow = false;
		protected bool _ShowMyLinksOnly = false;
		protected bool _AddNewItem = true;
		/// <summary>
		/// A default DateTime equals DateTime.MinValue, which OnPreRender treats as "not yet
		/// recorded" and replaces with the time of the first render.
		/// </summary>
		protected DateTime _InstallDate = new DateTime();
		/// <summary>
		/// Pipe-separated name=value pairs, for example "popup=1|cache=10", parsed in
		/// CreateChildControls.
		/// </summary>
		protected string _Options = "";
		protected string _LicenseKey = "";

		/// <summary>
		/// License or evaluation message written after the tiles in RenderContents; an empty string
		/// writes nothing.
		/// </summary>
		string lic = "";
		/// <summary>
		/// Accumulated tile markup. OnPreRender appends to it or replaces it, and RenderContents
		/// writes it out.
		/// </summary>
		string lit = "";
		/// <summary>
		/// Diagnostic list items written inside a &lt;ul&gt; only when trace is on. Some error
		/// entries are appended even when tracing is off.
		/// </summary>
		string dmp = "";
		bool trace = false;
		string groupColumn = "Group";
		string cssStyle = "";
		string iconSize = "";
		string defaultIcon = "fa-picture-o";
		string defaultBGcolor = "#eee";
		string popW = "";
		string popH = "";
		string iconColumn = "Icon";
		string colorColumn = "Color";
		string urlColumn = "URL";
		int count = 0;
		/// <summary>
		/// -1 by default. With 0, any item passes unless "show my links only" is set. With 1, items
		/// are rendered even when the user does not pass the check, but they get no click handler.
		/// </summary>
		int security = -1;
		/// <summary>
		/// Major farm build number. It chooses image paths, stylesheets and dialog script
		/// behaviour.
		/// </summary>
		int SPVersion = 0;
		/// <summary>
		/// Font Awesome icon size in points; the Microsoft icon size below is in pixels.
		/// </summary>
		int faIconSize = 22;
		int msIconSize = 28;
		string defaultView = "";
		/// <summary>
		/// Set only by the "popup" and "refresh" options.
		/// </summary>
		bool openLinkInDialog, refreshCallback;
		bool isDisabled = false;
		bool hideWebpartIfEmpty = false;
		bool showUnlinkedItems = false;
		bool popupRefresh = false;
		bool editList = false;
		bool colorFieldEnabled = true;
		int SPBuild = 0;
		bool isTile = false;
		bool addNewItem = false;
		/// <summary>
		/// Static, so it is shared by every instance in the application domain rather than held per
		/// web part.
		/// </summary>
		public static string licenseInfo = "";
		/// <summary>
		/// 0 means unlicensed. Accepted keys and running evaluations set it to 4, and it is only
		/// ever compared with 0.
		/// </summary>
		int Licensed = 0;
		string notesField = "";
		string headerText = "";
		string footerText = "";
		bool isSPFx = false;
		bool showNotes = false;
		/// <summary>
		/// Minutes that resolved group members stay in the ASP.NET cache; 0 disables caching.
		/// </summary>
		int cacheDuration = 0;
		bool maximizeDialog = false;
		string iconColor = "";
		bool showMaximized = false;
		bool promotedLinks = false;
		bool horizontalLayout = false;
		/// <summary>
		/// Runtime tile height. RenderContents also reads it to size the promoted-links overlay
		/// CSS.
		/// </summary>
		int tileHeight = 150;
		/// <summary>
		/// Upper limit on rendered tiles; the item loop breaks once count reaches it.
		/// </summary>
		int maxItems = 999;

		/// <summary>
		/// The "layout" query parameter is converted with Enum.Parse, which is case-sensitive by
		/// default, so it must match a member name exactly, such as "Icon_only".
		/// </summary>
		public enum IconLayouts
		{
			none,
			Center,
			Icon_only,
			Left,
			LeftCentered
		}

		/// <summary>
		/// Personalizable persists the value with the web part, and WebBrowsable shows it in the
		/// tool pane; the properties below follow the same pattern.
		/// </summary>
		[WebDescription("Enter the name of the site"), Personalizable(), WebBrowsable(true), WebDisplayName("Site Name")]
		public string SiteName
		{
			get { return _SiteName; }
			set { _SiteName = value; }
		}

		[WebDescription("Enter the name of the list"), Personalizable(), WebBrowsable(true), WebDisplayName("List Name")]
		public string ListName
		{
			get { return _ListName; }
			set { _ListName = value; }
		}

		[WebDescription("Enter the optional name of the View"), Personalizable(), WebBrowsable(true), WebDisplayName("View Name")]
		public string ViewName
		{
			get { return _ViewName; }
			set { _ViewName = value; }
		}

		[WebDescription("Enter the width of the menu tile in pixels"), Personalizable(), WebBrowsable(true), WebDisplayName("Tile Width")]
		public int TileWidth
		{
			get { return _TileWidth; }
			set { _TileWidth = value; }
		}

		[WebDescription("Enter the height of the menu tile in pixels"), Personalizable(), WebBrowsable(true), WebDisplayName("Tile Height")]
		public int TileHeight
		{
			get { return _TileHeight; }
			set { _TileHeight = value; }
		}

		[WebDescription("Enter the gutter between tiles in pixels"), Personalizable(), WebBrowsable(true), WebDisplayName("Tile Gap")]
		public int TileGap
		{
			get { return _TileGap; }
			set { _TileGap = value; }
		}

		/// <summary>
		/// Below 1 switches to horizontal flex layout. 0 gives the container a 2000px maximum
		/// width, and a negative value renders no container at all.
		/// </summary>
		[WebDescription("specify the number of columns (set to '0' to force a fluid layout)"), Personalizable(), WebBrowsable(true), WebDisplayName("Number of Columns")]
		public int NbrColumns
		{
			get { return _NbrColumns; }
			set { _NbrColumns = value; }
		}

		[WebDescription("Enter the optional CSS style for the menu items"), Personalizable(), WebBrowsable(true), WebDisplayName("Menu Item CSS Style")]
		public string MenuItemCSS
		{
			get { return _MenuItemCSS; }
			set { _MenuItemCSS = value; }
		}

		[WebDescription("Enter the optional CSS style for the menu items on hover"), Personalizable(), WebBrowsable(true), WebDisplayName("Menu Item Hover Style")]
		public string MenuItemHoverCSS
		{
			get { return _MenuItemHoverCSS; }
			set { _MenuItemHoverCSS = value; }
		}

		[WebDescription("select the position of the icons"), Personalizable(), WebBrowsable(true), WebDisplayName("Icon Layout")]
		public IconLayouts IconLayout
		{
			get { return _IconLayout; }
			set { _IconLayout = value; }
		}

		[WebDescription("opens the links in a new browser tab"), Personalizable(), WebBrowsable(true), WebDisplayName("Open Links in new Tab")]
		public bool OpenNewWindow
		{
			get { return _OpenNewWindow; }
			set { _OpenNewWindow = value; }
		}

		[WebDescription("Show only the links created by the current user"), Personalizable(), WebBrowsable(true), WebDisplayName("Show my Links only")]
		public bool ShowMyLinksOnly
		{
			get { return _ShowMyLinksOnly; }
			set { _ShowMyLinksOnly = value; }
		}

		[WebDescription("display or hide the 'Add Link' button"), Personalizable(), WebBrowsable(true), WebDisplayName("Show 'Add Link' Button")]
		public bool AddNewItem
		{
			get { return _AddNewItem; }
			set { _AddNewItem = value; }
		}

		[WebDescription("Enter additional web part options as needed"), Personalizable(), WebBrowsable(true), WebDisplayName("Options")]
		public string Options
		{
			get { return _Options; }
			set { _Options = value; }
		}

		[WebDescription("Enter your Product License Key"), Personalizable(), WebBrowsable(true), WebDisplayName("License Key")]
		public string LicenseKey
		{
			get { return _LicenseKey; }
			set { _LicenseKey = value; }
		}

		/// <summary>
		/// Hidden from the tool pane but persisted, so the evaluation countdown survives across
		/// requests.
		/// </summary>
		[WebBrowsable(false), Personalizable(), WebDisplayName("Install Date")]
		public DateTime InstallDate
		{
			get { return _InstallDate; }
			set { _InstallDate = value; }
		}

		/// <summary>
		/// Replaces the default tool-pane editors with a single MyEditor part. Its ID is derived
		/// from this web part's ID so that it stays unique when several instances share a page.
		/// </summary>
		public override EditorPartCollection CreateEditorParts()
		{
			ArrayList editParts = new ArrayList();
			MyEditor myEditor = new MyEditor();
			myEditor.ID = this.ID + "_editorPart";
			editParts.Add(myEditor);
			return new EditorPartCollection(editParts);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Same disable test as CreateChildControls. Without it a disabled part would still
			// inject the meta tag.
			if (Page.Request.QueryString["AEdisabled"] == "1" || this.Title.EndsWith("/disabled"))
			{
				return;
			}
			dmp += "<li><b>OnLoad</b>";
			// Only the major build number is needed here, to decide whether the compatibility meta
			// tag applies.
			SPVersion = Microsoft.SharePoint.Administration.SPFarm.Local.BuildVersion.Major;
			string ua = (HttpContext.Current.Request.UserAgent ?? "").ToLower();
			dmp += "<br>UA=" + ua;
			// Applies only on major version 14, for non-Chrome user agents, and unless the options
			// contain "IE10=0". Inserting at index 0 places the tag ahead of the other head
			// content.
			if ((SPVersion == 14) && (ua.Contains("chrome/") == false) && (_Options.Contains("IE10=0") == false))
			{
				dmp += "<br>setting IE10 Mode..";
				System.Web.UI.HtmlControls.HtmlMeta meta = new System.Web.UI.HtmlControls.HtmlMeta();
				meta.HttpEquiv = "X-UA-Compatible";
				meta.Content = "IE=10";
				this.Page.Header.Controls.AddAt(0, meta);
			}
		}

		protected override void CreateChildControls()
		{
			// Stored in a field because OnPreRender and RenderContents return early when it is
			// set.
			isDisabled = (Page.Request.QueryString["AEdisabled"] == "1" || this.Title.EndsWith("/disabled"));
			if (isDisabled)
			{
				return;
			}
			dmp += "<li><b>CreateChildControls</b>";
			trace = (Page.Request.QueryString["AEtrace"] == "1");
			string userClass = "";
			bool fontAwesome = true;
			bool customFontAwesome = false;
			string customFontURL = "";
			bool officeFabric = true;
			bool localFabric = (Page.Request.QueryString["officefabric"] == "local");
			string customFabricURL = "";
			bool materialIcons = false;

			// The "options" query parameter replaces the stored string as a whole; the two are not
			// merged.
			string opts = _Options;
			if (HttpContext.Current.Request.QueryString["options"] != null)
			{
				opts = HttpContext.Current.Request.QueryString["options"];
			}
			// Names are compared case-insensitively, values case-sensitively, and unknown names
			// are ignored but logged. For example, "popup=1|cache=10" sets openLinkInDialog to
			// true and cacheDuration to 10.
			foreach (string option in opts.Split('|'))
			{
				string s = option;
				string sv = "";
				// pos > 0 means an entry that begins with "=" keeps its whole text as the name and
				// has an empty value.
				int pos = s.IndexOf("=");
				if (pos > 0)
				{
					sv = s.Substring(pos + 1);
					s = s.Substring(0, pos);
				}
				switch (s.ToLower())
				{
					// popupRefresh is set for any value, even "popup=0", so the refresh-page
					// callback later replaces the QuickLinksRefreshCallback choice.
					case "popup":
						openLinkInDialog = sv == "1";
						popupRefresh = true;
						break;
					case "popupwidth":
						popW = sv;
						break;
					case "popupheight":
						popH = sv;
						break;
					case "refresh":
						refreshCallback = sv == "1";
						break;
					case "icon":
						defaultIcon = sv;
						break;
					case "iconsize":
						// Stored as an attribute fragment and concatenated straight into each
						// image tag.
						iconSize = " width=" + sv;
						break;
					case "iconcolumn":
						iconColumn = sv;
						break;
					case "colorcolumn":
						colorColumn = sv;
						break;
					case "bgcolor":
						defaultBGcolor = sv;
						break;
					case "security":
						// int.Parse throws on a non-numeric value, and nothing in this method
						// catches it. The same holds for the other numeric options.
						security = int.Parse(sv);
						break;
					// "local" uses the locally hosted stylesheet, an http URL uses that URL, and
					// "1" uses the public CDN. Any other value turns the font off. Without this
					// option fontAwesome stays true and the CDN is used.
					case "fontawesome":
						customFontAwesome = (sv == "local");
						fontAwesome = (sv == "1" || customFontAwesome);
						if (sv.StartsWith("http"))
						{
							customFontURL = sv;
							fontAwesome = true;
						}
						if (customFontAwesome)
							materialIcons = false;
						break;
					case "faiconsize":
						faIconSize = int.Parse(sv);
						break;
					case "msiconsize":
						msIconSize = int.Parse(sv);
						break;
					case "officefabric":
						localFabric = (sv == "local");
						officeFabric = (sv == "1" || localFabric);
						if (sv.StartsWith("http"))
						{
							customFabricURL = sv;
							officeFabric = true;
						}
						break;
					case "materialicons":
						materialIcons = (sv == "1");
						break;
					case "defaultview":
						defaultView = sv;
						break;
					case "hide":
						// "hide=3" disables the part on a first (non-postback) request and stops
						// parsing the remaining options. "hide=2" hides the part later only if no
						// tile is rendered.
						if (sv == "3" && !this.Page.IsPostBack)
						{
							isDisabled = true;
							return;
						}
						hideWebpartIfEmpty = (sv == "2");
						break;
					case "trace":
						trace = (sv == "1");
						break;
					case "wpclass":
						userClass = sv;
						break;
					case "colorfield":
						colorFieldEnabled = (sv == "1");
						break;
					case "showall":
						showUnlinkedItems = (sv == "1");
						break;
					case "editlist":
						editList = (sv == "1");
						break;
					case "body":
						notesField = sv;
						break;
					case "header":
						// Header and footer text from the stored property is used as markup. When
						// it comes from the query string it is HTML-encoded; a query string
						// identical to the stored options counts as stored.
						headerText = (opts == _Options) ? sv : HttpUtility.HtmlEncode(sv);
						break;
					case "footer":
						footerText = (opts == _Options) ? sv : HttpUtility.HtmlEncode(sv);
						break;
					case "urlcolumn":
						urlColumn = sv;
						break;
					case "shownotes":
						showNotes = (sv == "1");
						break;
					case "cache":
						cacheDuration = int.Parse(sv);
						break;
					case "iconcolor":
						iconColor = sv;
						break;
					case "maxitems":
						maxItems = int.Parse(sv);
						break;
					// "1" lets dialogs be maximized, and "2" also opens them maximized; both are
					// appended to the dialog options string.
					case "maximizedialogs":
						maximizeDialog = (sv == "1");
						showMaximized = (sv == "2");
						if (showMaximized)
							maximizeDialog = true;
						break;
					case "css":
						cssStyle = sv;
						break;
				}
				dmp += "<li>Option " + s + "=" + sv;
			}
			SPVersion = Microsoft.SharePoint.Administration.SPFarm.Local.BuildVersion.Major;
			// The build number is only written to the trace log.
			SPBuild = Microsoft.SharePoint.Administration.SPFarm.Local.BuildVersion.Build;
			if (trace)
				dmp += "<li>Version=" + JalleTra.version + "<li>SP Version=" + SPVersion + "|Build=" + SPBuild;
			// A "wp" query parameter marks tile mode. The license key then comes from the "lk"
			// parameter, and the evaluation notice is written in RenderContents instead of
			// OnPreRender.
			isTile = (System.Web.HttpContext.Current.Request.QueryString["wp"] != null);
			// A non-empty "ifr" parameter marks rendering inside an iframe of a hosting page.
			// RenderContents then targets the parent elements whose IDs are AEWP_ or AEIF_
			// followed by this value.
			isSPFx = (string.IsNullOrEmpty(Page.Request.QueryString["ifr"]) == false);
			// A user class replaces both default classes rather than adding to them.
			if (!string.IsNullOrEmpty(userClass))
			{
				this.CssClass = userClass;
			}
			else
			{
				this.CssClass = "JalleTra AEWebpart";
			}
			// Local asset folder for the stylesheets registered below; versions 15 and later use
			// the /15/ layouts path.
			string corePath = "/_layouts/images/AETilesWebpart/";
			if (SPVersion >= 15)
				corePath = "/_layouts/15/images/DalsaBex/";
			// Priority order: the local copy, then a custom URL, then the public CDN.
			if (customFontAwesome)
			{
				CssRegistration.Register(corePath + "font-awesome.css");
			}
			else if (!string.IsNullOrEmpty(customFontURL))
			{
				CssRegistration.Register(customFontURL);
			}
			else if (fontAwesome)
			{
				CssRegistration.Register("//maxcdn.bootstrapcdn.com/font-awesome/4.7.0/css/font-awesome.min.css");
			}
			if (materialIcons)
			{
				CssRegistration.Register("https://fonts.googleapis.com/icon?family=Material+Icons");
			}
			// Fabric styles are registered only above major version 14. In iframe mode "local"
			// loads only the icon stylesheet.
			if (officeFabric && SPVersion > 14)
			{
				if (isSPFx && localFabric)
				{
					CssRegistration.Register("/_layouts/15/images/AETilesWebpart/fabric-icons.css");
				}
				else if (localFabric)
				{
					CssRegistration.Register(corePath + "fabric.min.css");
				}
				else if (!string.IsNullOrEmpty(customFabricURL))
				{
					CssRegistration.Register(customFabricURL);
				}
				else
				{
					CssRegistration.Register("https://static2.sharepointonline.com/files/fabric/office-ui-fabric-core/11.0.0/css/fabric.min.css");
				}
			}
		}


		protected override void OnPreRender(EventArgs e)
		{
			if (isDisabled)
				return;
			if (trace)
			{
				dmp += "<li><b>OnPreRender</b>";
			}
			// Key resolution order: tile mode uses the "lk" query value, and "undefined" counts as
			// empty. Otherwise the LicenseKey property is used, then the AEQL and AEWB
			// appSettings, then License.txt in the feature folder.
			string loKey = "";
			if (isTile)
			{
				loKey = System.Web.HttpContext.Current.Request.QueryString["lk"];
				if (loKey == "undefined")
					loKey = "";
			}
			else if (InstallDate == DateTime.MinValue && string.IsNullOrEmpty(loKey))
			{
				try
				{
					bool wpmOK = false;
					System.Web.UI.WebControls.WebParts.WebPartManager wpm = System.Web.UI.WebControls.WebParts.WebPartManager.GetCurrentWebPartManager(this.Page);
					wpmOK = (wpm != null);
					InstallDate = DateTime.Now;
					if (wpmOK)
						SetPersonalizationDirty();
				}
				catch (Exception jerr)
				{
					lit += "Web Part Manager:" + jerr.Message;
				}
			}
			// Outside tile mode any value found above is overwritten by the property, even an
			// empty one.
			if (!isTile)
				loKey = LicenseKey;
			if (string.IsNullOrEmpty(loKey))
				loKey = System.Configuration.ConfigurationSettings.AppSettings["AEQL"];
			if (string.IsNullOrEmpty(loKey))
				loKey = System.Configuration.ConfigurationSettings.AppSettings["AEWB"];
			if (string.IsNullOrEmpty(loKey))
			{
				try
				{
					// Maps the layouts folder and moves it into the hive folder of the running
					// version. Taking everything before the last backslash gives its parent. For
					// example, "...\14\TEMPLATE\LAYOUTS" on version 15 becomes
					// "...\15\TEMPLATE\LAYOUTS", and the file path becomes
					// "...\15\TEMPLATE\Features\DalsaBex\License.txt".
					string szPhysicalPath = HttpContext.Current.Server.MapPath("~\\_layouts");
					if (SPVersion == 15)
						szPhysicalPath = szPhysicalPath.Replace("\\14", "\\15");
					else if (SPVersion == 16)
						szPhysicalPath = szPhysicalPath.Replace("\\14", "\\16");
					if (trace)
						dmp += "<li>Feature Folder=" + szPhysicalPath;
					int i = szPhysicalPath.LastIndexOf("\\");
					string licFilePath = szPhysicalPath.Substring(0, i) + "\\Features\\DalsaBex\\License.txt";
					if (trace)
						dmp += "<br>LicFile=" + licFilePath;
					// A missing or unreadable file is only logged under trace, and the key stays
					// empty, so the evaluation branch below runs.
					StreamReader sr = new StreamReader(licFilePath);
					loKey = sr.ReadToEnd();
					if (trace)
						dmp += "<br>LicKey=[***]";
					sr.Close();
				}
				catch (Exception lfe)
				{
					if (trace)
						dmp += "<li>License File Read Error:" + lfe.Message;
				}
			}
			// Without a key, non-tile parts count whole days since InstallDate. For example, 10
			// days gives "20 days left" and Licensed 4, while 31 days sets the expired message and
			// leaves Licensed at 0. Tile mode without a key stays unlicensed and gets no message
			// here.
			if (string.IsNullOrEmpty(loKey))
			{
				if (!isTile)
				{
					TimeSpan dt = DateTime.Now - _InstallDate;
					if (dt.Days > 30)
						lic = "30 day Evaluation period has expired!";
					else
					{
						Licensed = 4;
						licenseInfo = "30 day Evaluation period: " + (30 - dt.Days) + " days left";
					}
				}
			}
			else
			{
				//validate license key
				try
				{
					licenseInfo = "";
					// Starting from "Invalid License Key" means every path that does not pass all
					// checks keeps that message.
					lic = "Invalid License Key";
					string[] keyinfo = loKey.Split('-');
					if ((keyinfo[0] == "AEQL" && (keyinfo[1] == "2" || keyinfo[1] == "3")) ||
						(keyinfo[0] == "AEWB"))
					{
						int hidval1 = int.Parse(keyinfo[2]);
						int hidval2 = int.Parse(keyinfo[3]);
						int hidval3 = int.Parse(keyinfo[4]);
						int prodid = (keyinfo[0][2] - 65 + 1) * 1000 + (keyinfo[0][3] - 65 + 1);
						int checkSum = (hidval1 + hidval2 + hidval3 + prodid) % 999;
						if (keyinfo[0] == "AEWB")
							checkSum = (hidval1 + hidval2) % 99;
						if (checkSum == int.Parse(keyinfo[5]))
						{
							// The whole days elapsed since a fixed base date must not exceed the
							// second numeric field. When the third field is 11, the remaining days
							// are shown as an evaluation message while the key still counts as
							// licensed.
							DateTime baseDate = new DateTime(1951, 10, 17);
							TimeSpan ts = DateTime.Now - baseDate;
							int ds = ts.Days;
							if (ds <= hidval2)
							{
								lic = "";
								Licensed = 4;
								if (hidval3 == 11)
								{
									lic = "Evaluation copy:" + (hidval2 - ds) + " days left";
								}
							}
							else
							{
								lic = "Trial License has expired!";
							}
						}
					}
				}
				catch
				{
					lic = "License Key Error";
				}
			}
			//control not licensed -> branding enabled
			if (Licensed == 0 && !isTile)
			{
				lic += "<br><b><a href='http://www.vendor.example/apps/page.asp?Q=5833'><font color=#cc0000>Evaluation Version</font></a></b> (&copy; 2025 <a href='http://www.vendor.example'>SAMPLE VENDOR LTD</a>)";
				return;
			}
			// A "site" query parameter overrides the property. An absolute http URL opens a
			// separate SPSite, a relative value opens a web under the current site collection, and
			// an empty value uses the context web.
			string site = _SiteName;
			Microsoft.SharePoint.SPSite oSite = null;

			bool remoteSite = false;
			SPWeb oWebsite = null;
			try
			{
				if (HttpContext.Current.Request.QueryString["site"] != null)
				{
					site = HttpContext.Current.Request.QueryString["site"];
				}
				if (!string.IsNullOrEmpty(site))
				{
					if (site.StartsWith("http"))
					{
						remoteSite = true;
						oSite = new SPSite(site);
						oWebsite = oSite.OpenWeb();
					}
					else
					{
						oSite = SPContext.Current.Site;
						oWebsite = oSite.OpenWeb(site);
					}
				}
				else
				{
					oWebsite = SPContext.Current.Web;
				}
				// When both are present, "list" wins over "listname" because it is applied last.
				string listName = _ListName;
				if (HttpContext.Current.Request.QueryString["listname"] != null)
				{
					listName = HttpContext.Current.Request.QueryString["listname"];
				}
				if (HttpContext.Current.Request.QueryString["list"] != null)
				{
					listName = HttpContext.Current.Request.QueryString["list"];
				}
				if (!string.IsNullOrEmpty(listName))
				{
					try
					{
						// A name in brackets, such as "[lst]", is an indirection: the actual list
						// name is read from the query parameter named inside the brackets.
						if (listName.StartsWith("[") && listName.EndsWith("]"))
						{
							listName = Page.Request.QueryString.Get(listName.Substring(1, listName.Length - 2));
						}
						if (trace)
							dmp += "<li>ListName=" + listName;
						// Only the legacy add-link markup for versions below 14 uses this URL.
						string listUrl = oWebsite.Url + "/Lists/" + listName + "/";
						SPList oList = oWebsite.Lists[listName];
						string listInternalName = oList.RootFolder.Name;
						if (trace)
							dmp += "<li>Internal List Name=" + listInternalName;
						int listType = (int)oList.BaseTemplate;
						if (trace)
							dmp += "<li>List Type=" + listType;
						// Template 170 is the Promoted Links list. It switches the URL column, the
						// notes column, the background images and the launch behaviour.
						promotedLinks = (listType == 170);
						bool isGenericList = (listType == (int)SPListTemplateType.GenericList);
						bool hasGroupCol = oList.Fields.ContainsField(groupColumn);
						bool hasColorCol = colorFieldEnabled && oList.Fields.ContainsField(colorColumn);
						bool hasNewWindowCol = oList.Fields.ContainsField("Open link in new window");
						bool hasIconCol = oList.Fields.ContainsField(iconColumn);
						bool hasNoteCol = oList.Fields.ContainsField("Comments");
						bool hasLaunchBehaviorCol = false;
						// "Comments" becomes the notes field only when no "body" option named one.
						// Promoted links always use "Description".
						if (hasNoteCol && string.IsNullOrEmpty(notesField))
						{
							notesField = "Comments";
							if (trace)
								dmp += "<li>Notes Field=" + notesField;
						}
						if (promotedLinks)
						{
							hasNoteCol = oList.Fields.ContainsField("Description");
							notesField = "Description";
							hasLaunchBehaviorCol = oList.Fields.ContainsField("LaunchBehavior");
						}
						bool hasTargetCol = oList.Fields.ContainsField("Target");
						string popupColName = "Open link in popup window";
						bool hasPopUpCol = oList.Fields.ContainsField(popupColName);
						// A localized title field is named "Title_" plus the culture name, for
						// example "Title_de-DE". The "locale" query parameter overrides the UI
						// culture.
						string li_langID = System.Globalization.CultureInfo.CurrentUICulture.Name;
						if (HttpContext.Current.Request.QueryString["locale"] != null)
						{
							li_langID = HttpContext.Current.Request.QueryString["locale"];
						}
						if (trace)
							dmp += "<li>Current Locale=" + System.Globalization.CultureInfo.CurrentUICulture.LCID + "|" + li_langID;
						string localeTitleField = "Title_" + li_langID;
						bool hasLocaleTitleCol = oList.Fields.ContainsField(localeTitleField);
						// Add-item permission governs both the per-tile edit buttons and the
						// add/edit links under the tiles.
						bool editPermission = oList.DoesUserHavePermissions(Microsoft.SharePoint.SPBasePermissions.AddListItems);
						string defaultViewUrl = oList.DefaultViewUrl;
						string li_EditListForm = oWebsite.Url + "/" + oList.Forms[Microsoft.SharePoint.PAGETYPE.PAGE_EDITFORM].Url;
						// Unencoded source used by the modal edit dialogs. encodedSource below
						// escapes only '&' for the iframe variant.
						string linkAddSource = "&Source=" + System.Web.HttpContext.Current.Request.Url.PathAndQuery;
						string lderrmsg = "";
						//add new button
						addNewItem = _AddNewItem;
						// "edit=no" in the query string hides all edit controls whatever the
						// property says.
						if (this.Page.Request.QueryString["edit"] == "no")
							addNewItem = false;
						string li_AddLinkPage = oWebsite.Url + "/" + oList.Forms[Microsoft.SharePoint.PAGETYPE.PAGE_NEWFORM].Url;
						if (trace)
							dmp += "<li>AddNewItem=" + addNewItem + "|" + li_AddLinkPage;
						//icon layout
						IconLayouts iconLayout = _IconLayout;
						if (HttpContext.Current.Request.QueryString["layout"] != null)
						{
							string sil = HttpContext.Current.Request.QueryString["layout"];
							// A value that is not a member name throws. The exception ends in the
							// list-level catch and is shown as "Sharepoint List not found";
							// invalid numeric query values behave the same way.
							iconLayout = (IconLayouts)System.Enum.Parse(typeof(IconLayouts), sil);
						}
						if (trace)
							dmp += "<li>IconLayout=" + iconLayout;
						//open links new window
						bool newWindow = _OpenNewWindow;
						if (HttpContext.Current.Request.QueryString["newtab"] == "1")
						{
							newWindow = true;
						}
						//tile overwrite style
						string customCSS = _MenuItemCSS;
						if (HttpContext.Current.Request.QueryString["style"] != null)
						{
							customCSS = HttpContext.Current.Request.QueryString["style"];
						}
						if (HttpContext.Current.Request.QueryString["cache"] != null)
						{
							cacheDuration = int.Parse(HttpContext.Current.Request.QueryString["cache"]);
						}
						bool useCache = cacheDuration > 0;
						SPListItemCollection li_ListItems = null;
						string vName = _ViewName;
						if (HttpContext.Current.Request.QueryString["view"] != null)
						{
							vName = HttpContext.Current.Request.QueryString["view"];
						}
						// The view name may use the same bracket indirection as the list name.
						if (!string.IsNullOrEmpty(vName))
						{
							if (vName.StartsWith("[") && vName.EndsWith("]"))
							{
								vName = Page.Request.QueryString.Get(vName.Substring(1, vName.Length - 2));
							}
							try
							{
								if (trace)
									dmp += "<li>ViewName=" + vName;
								// When edit controls are shown, the "Edit links" URL is pointed at
								// the page named after the view; for example ".../AllItems.aspx"
								// becomes ".../MyView.aspx".
								SPView li_LinkListView = oList.Views[vName];
								if (addNewItem)
								{
									int spos = oList.DefaultViewUrl.LastIndexOf("/");
									defaultViewUrl = oList.DefaultViewUrl.Substring(0, spos) + "/" + vName + ".aspx";
								}
								uint li_itemLimit = li_LinkListView.RowLimit;
								// Recursive and FilesOnly views are queried directly. For Links
								// lists, the URL column is added to the view and the view is saved
								// first if it is missing. Other scopes copy only the view's query
								// and row limit into a new SPQuery.
								if (li_LinkListView.Scope == Microsoft.SharePoint.SPViewScope.Recursive || li_LinkListView.Scope == Microsoft.SharePoint.SPViewScope.FilesOnly)
								{
									if (listType == (int)SPListTemplateType.Links)
									{
										bool isLinked = false;
										foreach (string vf in li_LinkListView.ViewFields)
										{
											if (trace)
												dmp += "<li>View field=" + vf;
											if (vf == urlColumn)
												isLinked = true;
										}
										if (!isLinked)
										{
											//add missing URL column
											li_LinkListView.ViewFields.Add(urlColumn);
											// Required so that the view update succeeds on a GET
											// request.
											oWebsite.AllowUnsafeUpdates = true;
											li_LinkListView.Update();
										}
									}
									li_ListItems = oList.GetItems(li_LinkListView);
								}
								else
								{
									SPQuery li_LinkListQuery = new SPQuery();
									li_LinkListQuery.Query = li_LinkListView.Query;
									li_LinkListQuery.RowLimit = li_itemLimit;
									li_ListItems = oList.GetItems(li_LinkListQuery);
								}
								if (trace)
									dmp += "<br>View Item Limit=" + li_itemLimit;
							}
							catch (Exception ker)
							{
								// A missing view shows a message and returns without tiles; the
								// outer finally still disposes opened objects.
								lit += "<br>Sharepoint View not found: " + HttpUtility.HtmlEncode(vName);
								dmp += "<li>" + ker.Message;
								return;
							}
						}
						else
						{
							// Without a view every item in the list is enumerated.
							li_ListItems = oList.Items;
						}
						if (trace)
							dmp += "<li>Nbr. Items=" + li_ListItems.Count;
						// useAnonymous stays true unless both a non-empty identity name and an
						// SPWeb current user are found. Anonymous users never pass the author
						// check.
						bool useAnonymous = true;
						string lName = "";
						SPUser li_CurrentUser = null;
						try
						{
							lName = HttpContext.Current.User.Identity.Name.ToString();
							li_CurrentUser = oWebsite.CurrentUser;
							if (!string.IsNullOrEmpty(lName))
							{
								if (trace)
									dmp += "<li>Login name=" + lName;
								if (li_CurrentUser != null)
								{
									useAnonymous = false;
									if (trace)
										dmp += "<li>CurrentUser=" + li_CurrentUser.Name;
								}
							}
						}
						catch (Exception ex0)
						{
							dmp += "<li>UserName error:" + ex0.Message;
						}
						if (headerText.Contains("{username}"))
						{
							// The placeholder is filled from the context web's user, not from the
							// web opened above.
							SPUser uu = Microsoft.SharePoint.SPContext.Current.Web.CurrentUser;
							headerText = headerText.Replace("{username}", uu == null ? "" : uu.Name);
						}
						lit += headerText;
						string encodedSource = System.Web.HttpContext.Current.Request.Url.PathAndQuery;
						encodedSource = encodedSource.Replace("&", "%26");
						int cols = _NbrColumns;
						if (HttpContext.Current.Request.QueryString["columns"] != null)
						{
							cols = int.Parse(HttpContext.Current.Request.QueryString["columns"]);
						}
						// Zero or negative columns switch to the horizontal flex container and the
						// bolder title style in the Left layout.
						horizontalLayout = (cols < 1);
						int tileGap = _TileGap;
						if (HttpContext.Current.Request.QueryString["tilegap"] != null)
						{
							tileGap = int.Parse(HttpContext.Current.Request.QueryString["tilegap"]);
						}
						tileHeight = _TileHeight;
						if (HttpContext.Current.Request.QueryString["tileheight"] != null)
						{
							tileHeight = int.Parse(HttpContext.Current.Request.QueryString["tileheight"]);
						}
						int tileWidth = _TileWidth;
						if (HttpContext.Current.Request.QueryString["tilewidth"] != null)
						{
							tileWidth = int.Parse(HttpContext.Current.Request.QueryString["tilewidth"]);
						}
						// 5px padding on each side is subtracted. For example, a 150px tile height
						// gives 140px of content and an icon top margin of 150/7 = 21px.
						int tileContentHeight = tileHeight - 10;
						int tileContentWidth = tileWidth - 10;
						int iconGap = tileHeight / 7;
						string maxdl = "";
						if (maximizeDialog)
							maxdl = ",allowMaximize:true";
						if (showMaximized)
							maxdl += ",showMaximized:true";
						// This changes the field itself, so any later use of urlColumn in this
						// instance also reads "Link Location".
						if (promotedLinks)
							urlColumn = "Link Location";
						// Each item has its own try block. A failing item adds to lderrmsg and the
						// loop goes on with the next one.
						foreach (SPListItem item in li_ListItems)
						{
							try
							{
								if (trace)
									dmp += "<hr><b>ID=" + item.ID + "</b>";
									
								//check for folders 
								if (item.Folder != null)
								{
									if (trace)
									{
										dmp += " ..is Folder:<b>" + item.Name + "</b>";
									}
									continue;
								}
								
								// Items without a URL value are skipped unless the "showall"
								// option is set.
								if (null != item[urlColumn] || showUnlinkedItems)
								{
									//get url
									string linkURL = "";
									try
									{
										if (null != item[urlColumn])
											linkURL = item[urlColumn].ToString();
										if (trace)
										{
											dmp += "<li>URL=" + linkURL;
										}
									}
									catch (Exception lx)
									{
										lderrmsg += "<br>URL Field error: " + lx.Message;
									}
									//get title
									string linkTitle = "";
									//check if url has title
									if (!string.IsNullOrEmpty(linkURL) && item.Fields[urlColumn].Type == SPFieldType.URL)
									{
										SPFieldUrlValue urlValue = new SPFieldUrlValue(linkURL);
										if (trace)
											dmp += "<br>URL description=" + urlValue.Description;
										linkURL = urlValue.Url;
										if (linkURL.EndsWith("//void"))
										{
											linkURL = "";
										}
										linkTitle = urlValue.Description;
									}
									if (promotedLinks)
									{
										linkTitle = item.Title;
									}
									if (isGenericList)
									{
										linkTitle = item.Title;
									}
									//check if field with language extension exists
									if (hasLocaleTitleCol && null != item[localeTitleField])
									{
										linkTitle = item[localeTitleField].ToString();
									}
									// Encoded here because the title goes into element content.
									// The dialog code decodes it again before re-encoding it for
									// script.
									linkTitle = HttpUtility.HtmlEncode(linkTitle);
									if (linkTitle == "???")
									{
										linkTitle = "&nbsp;";
									}
									//open dialog
									string cbModal = "";
									// The refresh callback is used when the option asks for it or
									// when the link opens a new-item form; popup mode then
									// overrides the choice.
									if ((refreshCallback) ||
											(linkURL.ToLower().Contains("newform.aspx"))
											)
									{
										cbModal = ", dialogReturnValueCallback:QuickLinksRefreshCallback";
									}
									if (popupRefresh)
									{
										cbModal = ", dialogReturnValueCallback:function(dialogResult){SP.UI.ModalDialog.RefreshPage(dialogResult)}";
									}
									if (trace)
										dmp += "<li>" + linkTitle + " [" + linkURL + "]";
									// Default deny. The author filter decides alone when enabled.
									// Otherwise an item passes when there is no group column, the
									// group is empty or security is 0, and only if it has not
									// passed is group membership checked.
									bool linkSecure = false;
									try
									{
										if (_ShowMyLinksOnly)
										{
											// Author values look like "12;#Display Name". The part
											// after ";#" is compared with both the login name and
											// the SharePoint display name.
											string li_UserName = item["Author"].ToString();
											int pos = li_UserName.IndexOf(";#");
											if (pos > 0)
											{
												li_UserName = li_UserName.Substring(pos + 2);
											}
											if (!useAnonymous)
											{
												linkSecure = (li_UserName == lName || li_UserName == li_CurrentUser.Name);
											}
											if (trace)
												dmp += "<li>Author check:" + li_UserName + "=" + linkSecure;
										}
										else if (!hasGroupCol || hasGroupCol && null == item[groupColumn] || security == 0)
										{
											linkSecure = true;
										}
										if (!linkSecure)
										{
											if (hasGroupCol && null != item[groupColumn])
											{
												string li_Group = item[groupColumn].ToString();
												if (trace)
													dmp += "<li>Group=" + li_Group;
												// The cache key combines a fixed prefix with the raw
												// group column text, so items naming identical
												// principals share one cached entry.
												string cacheKey = "AEQL" + li_Group;
												ArrayList al = new ArrayList();
												bool cacheable = true;
												// Members are resolved live when caching is off or
												// the key is absent; otherwise the cached login list
												// is searched.
												if (cacheDuration == 0 || HttpContext.Current.Cache[cacheKey] == null)
												{
													try
													{
														// Each entry is handled by kind. A SharePoint group
														// (no User) is checked with
														// IsCurrentUserMemberOfGroup. A domain group is
														// expanded up to 999 principals, with nested
														// security groups expanded one level further. A
														// plain user is compared by login. A leading "i:"
														// claims prefix is stripped before comparing.
														SPFieldUserValueCollection li_Users = new SPFieldUserValueCollection(oWebsite, li_Group);
														for (int j = 0; j < li_Users.Count; j++)
														{
															SPFieldUserValue li_User = li_Users[j];
															if (trace)
																dmp += "<li>checking " + li_User.ToString();
															if (li_User.User == null)
															{
																if (trace)
																	dmp += " ..is SP group with ID=" + li_User.LookupId;
																SPGroup li_SPGroup = oWebsite.SiteGroups.GetByID(li_User.LookupId);
																// SharePoint group membership is checked for the
																// current user only, so a group list containing one
																// cannot be cached as a login list.
																cacheable = false;
																linkSecure = oWebsite.IsCurrentUserMemberOfGroup(li_SPGroup.ID);
																if (trace)
																	dmp += " .. " + linkSecure;
																if (linkSecure)
																	break;
																else
																	continue;
															}
															else if (li_User.User.IsDomainGroup)
															{
																if (trace)
																	dmp += "..is domain group:";
																SPPrincipalInfo[] li_users2 = Microsoft.SharePoint.Utilities.SPUtility.GetPrincipalsInGroup(oWebsite, li_User.User.LoginName, 999, out bool firstPageOnly);
																foreach (SPPrincipalInfo pi2 in li_users2)
																{
																	if (pi2.PrincipalType == Microsoft.SharePoint.Utilities.SPPrincipalType.SecurityGroup)
																	{
																		try
																		{
																			if (trace)
																				dmp += "<br>- " + pi2.DisplayName + "; " + pi2.LoginName + " ..resolving AD group";
																			SPPrincipalInfo[] li_users3 = Microsoft.SharePoint.Utilities.SPUtility.GetPrincipalsInGroup(oWebsite, pi2.LoginName, 999, out firstPageOnly);
																			foreach (SPPrincipalInfo pi3 in li_users3)
																			{
																				string lui3 = pi3.LoginName;
																				if (trace)
																					dmp += "<br>&nbsp;&nbsp;- " + pi3.DisplayName + "; " + lui3;
																				if (lui3.StartsWith("i:"))
																					lui3 = lui3.Substring(2);
																				// With caching on, every member is collected even
																				// after a match, so the cached list is complete;
																				// without caching, a match ends the loop that found
																				// it.
																				if (useCache)
																					al.Add(lui3.ToLower());
																				if (lName.ToLower() == lui3.ToLower())
																				{
																					if (trace)
																						dmp += " ..<b>AD group passed</b>";
																					linkSecure = true;
																					if (!useCache)
																						break;
																				}
																			}
																			if (linkSecure && !useCache)
																				break;
																			else
																				continue;
																		}
																		catch (Exception adgex)
																		{
																			lit += "<br>Resolve Error:" + adgex.Message;
																			continue;
																		}
																	}
																	string lui2 = pi2.LoginName;
																	if (trace)
																		dmp += "<br>- " + pi2.DisplayName + "; " + lui2;
																	if (lui2.StartsWith("i:"))
																		lui2 = lui2.Substring(2);
																	if (useCache)
																		al.Add(lui2.ToLower());
																	if (lName.ToLower() == lui2.ToLower())
																	{
																		if (trace)
																			dmp += " ..<b>AD group passed</b>";
																		linkSecure = true;
																		if (!useCache)
																			break;
																	}
																}
															}
															else
															{
																string li_Value = li_User.User.LoginName;
																if (trace)
																	dmp += "..is user:" + li_Value;
																if (li_Value.StartsWith("i:"))
																	li_Value = li_Value.Substring(2);
																if (useCache)
																	al.Add(li_Value.ToLower());
																if (lName.ToLower() == li_Value.ToLower())
																{
																	if (trace)
																		dmp += " ..<b>user passed</b>";
																	linkSecure = true;
																	if (!useCache)
																		break;
																}
															}
														}
														// Uses an absolute expiry of cacheDuration minutes
														// and no sliding expiry. Failures below are only
														// reported in the error text.
														if (useCache && cacheable)
														{
															HttpContext.Current.Cache.Insert(cacheKey, al, null, DateTime.Now.AddMinutes(cacheDuration), TimeSpan.Zero);
															if (trace)
																dmp += "<li>Group added to cache:" + cacheKey + "/" + al.Count;
														}
													}
													catch (Exception lex)
													{
														lderrmsg += "<br>Group column error:" + lex.Message;
														dmp += "<li>" + lex.StackTrace;
													}
												}
												else
												{
													al = (ArrayList)HttpContext.Current.Cache[cacheKey];
													if (trace)
														dmp += "<li>fetched Group from cache:" + cacheKey + "/" + al.Count;
													for (int j = 0; j < al.Count; j++)
													{
														if (trace)
															dmp += "<br>- " + (string)al[j];
														// Cached logins are stored lower-case, so only the
														// current login needs lowering.
														if (lName.ToLower() == (string)al[j])
														{
															if (trace)
																dmp += " ..<b>passed</b>";
															linkSecure = true;
															break;
														}
													}
												}
											}
										}
									}
									catch (Exception lex2)
									{
										lderrmsg += "<br>'Group' Column error: " + lex2.Message;
									}
									//render list items
									if (linkSecure || security == 1)
									{
										string htmlTip = "";
										if (hasNoteCol && null != item[notesField])
										{
											htmlTip = item[notesField].ToString();
											// Tags are stripped and apostrophes removed because
											// the text goes into a single-quoted title attribute
											// and into notes markup.
											htmlTip = Regex.Replace(htmlTip, "<[^>]*>", string.Empty); //remove HTML from tooltip
											htmlTip = htmlTip.Replace("'", ""); //fix apostrophe
										}
										string linkIcon = "";
										string linkBGimage = "";
										try
										{
											//check for different image
											if (promotedLinks)
											{
												string BGfld = "BackgroundImageLocation";
												if (null != item[BGfld])
												{
													linkBGimage = item[BGfld].ToString();
													// Background image values also use the "url,
													// description" form, and only the part before the
													// comma is kept.
													int z = linkBGimage.IndexOf(",");
													linkBGimage = linkBGimage.Substring(0, z);
												}
											}
											else if (hasIconCol && null != item[iconColumn])
											{
												linkIcon = item[iconColumn].ToString();
												//check if image has html code
												if (linkIcon.StartsWith("<img"))
												{
													int u = linkIcon.IndexOf("src=");
													if (u > 0)
													{
														linkIcon = linkIcon.Substring(u + 5);
														u = linkIcon.IndexOf("\"");
														if (u > 0)
															linkIcon = linkIcon.Remove(u);
													}
												}
												else if (linkIcon.StartsWith("string;"))
													linkIcon = linkIcon.Substring(8);
												else
												{
													//could be multichoice icon
													int ic = linkIcon.IndexOf(",");
													if (ic >= 0)
														linkIcon = linkIcon.Substring(0, ic);
												}
											}
											// The default icon is applied only when the configured
											// property is Icon_only; a "layout" query override
											// does not trigger it.
											if (string.IsNullOrEmpty(linkIcon) && _IconLayout == IconLayouts.Icon_only)
												linkIcon = defaultIcon;
										}
										catch (Exception ie)
										{
											dmp += "<li>Neither 'Icon' Column nor Attachment can be accessed:" + ie.Message;
										}
										string linkStyle = customCSS;
										if (addNewItem)
										{
											linkStyle += ";position:relative";
										}
										if (tileWidth > 0)
										{
											linkStyle += ";float:left";
										}
										//bg color
										string liBGcolor = defaultBGcolor;
										try
										{
											if (hasColorCol && null != item[colorColumn])
											{
												liBGcolor = item[colorColumn].ToString();
											}
											// Background colour is prepended so that the custom
											// CSS that follows can still override it.
											linkStyle = "background-color:" + liBGcolor + ";" + linkStyle;
										}
										catch (Exception cce)
										{
											dmp += "<li>List Color column error:" + cce.Message;
										}
										//calculate image brightness
										if (!liBGcolor.StartsWith("rgba("))
										{
											try
											{
												Color liColor = System.Drawing.ColorTranslator.FromHtml(liBGcolor);
												int brightness = (int)Math.Sqrt(
												   liColor.R * liColor.R * .241 +
												   liColor.G * liColor.G * .691 +
												   liColor.B * liColor.B * .068);
												if (trace)
													dmp += "<br>BG Brightness=" + brightness;
												if (brightness > 200) linkStyle += ";color:#444";
											}
											catch (Exception ecc)
											{
												if (trace)
													dmp += "<li>Background Color error: " + ecc.Message;
											}
										}
										if (!string.IsNullOrEmpty(linkURL))
											linkStyle += ";cursor:pointer";
										// Later steps override earlier ones: the global settings,
										// then the Target column ("popup" or "new "), then the
										// new-window column (reset to false whenever the column
										// exists), then the popup column, then LaunchBehavior for
										// promoted links.
										bool linkNewWindow = newWindow;
										bool linkDialog = openLinkInDialog;
										try
										{
											if (hasTargetCol)
											{
												if (trace) dmp += "<li>Target Column=";
												if (null != item["Target"])
												{
													string target = item["Target"].ToString().ToLower();
													if (trace) dmp += target;
													linkDialog = target.Contains("popup");
													linkNewWindow = target.Contains("new ");
												}
											}
										}
										catch (Exception e0)
										{
											dmp += "<li>'Target' column error:" + e0.Message;
										}
										try
										{
											if (hasNewWindowCol)
											{
												if (trace) dmp += "<li>New Window Column=";
												linkNewWindow = false;
												if (null != item["Open link in new window"])
												{
													linkNewWindow = (bool)item["Open link in new window"];
													if (trace) dmp += item["Open link in new window"].ToString();
												}
												if (trace) dmp += ";" + linkNewWindow;
											}
										}
										catch (Exception e1)
										{
											dmp += "<li>'Open link in new window' column error:" + e1.Message;
										}
										try
										{
											if (hasPopUpCol)
											{
												if (trace) dmp += "<li>Popup Column=";
												if (null != item[popupColName])
												{
													linkDialog = (bool)item[popupColName];
													if (trace) dmp += item[popupColName].ToString();
												}
												if (trace) dmp += ";" + linkDialog;
											}
										}
										catch (Exception e2)
										{
											dmp += "<li>'" + popupColName + "' column error:" + e2.Message;
										}
										string windowSpecs = "";
										// Size is added only when a popup height is set; the width
										// may then be empty.
										if (!string.IsNullOrEmpty(popH))
											windowSpecs = ", width:'" + popW + "', height:'" + popH + "'";
										string linkClick = "";
										if (linkSecure && !string.IsNullOrEmpty(linkURL))
										{
											if (promotedLinks)
											{
												if (hasLaunchBehaviorCol)
												{
													string behavior = item["LaunchBehavior"].ToString();
													if (trace) dmp += "<br>Launch=" + behavior;
													if (behavior == "Dialog")
														linkDialog = true;
													else if (behavior == "New tab")
														linkNewWindow = true;
													else
													{
														linkDialog = false;
														linkNewWindow = false;
													}
												}
											}
											// Encoded for the JavaScript string first and the HTML
											// attribute second, because the URL sits in a script
											// literal inside an attribute.
											string scriptURL = HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(linkURL));
											if (linkDialog)
											{
												// The dialog call is wrapped in a function that is
												// declared and invoked at once.
												linkClick = " onClick=\"javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + scriptURL + "', title:'" + HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlDecode(linkTitle))) + "'" + windowSpecs + maxdl + cbModal + "})}tdql1();\"";
											}
											else if (linkNewWindow)
											{
												linkClick = " onClick='window.open(\"" + scriptURL + "\")'";
											}
											else
											{
												linkClick = " onClick='window.top.location.href=\"" + scriptURL + "\"'";
											}
										}
										if (tileGap > 0)
											linkStyle += ";margin-right:" + tileGap + "px;margin-bottom:" + tileGap + "px";
										string iconStyle = "text-align:center;";
										if (promotedLinks)
											iconStyle = "overflow:hidden;width:" + tileWidth + "px;height:" + tileHeight + "px;padding:0;";
										else if (iconLayout == IconLayouts.Left)
											iconStyle = "text-align:left;display:flex;align-items:center;";
										else if (iconLayout == IconLayouts.LeftCentered)
											iconStyle = "text-align:center;display:flex;align-items:center;justify-content:center;";
										// iconLayout is declared outside the item loop. Once a
										// title starting with "http" switches it to Icon_only,
										// every later item also renders as Icon_only.
										if (linkTitle.StartsWith("http") && iconLayout == IconLayouts.Center && linkIcon != defaultIcon)
										{
											iconLayout = IconLayouts.Icon_only;
										}
										// Vertically centres the icon. For example, 140px of
										// content gives a 135px line-height.
										if (iconLayout == IconLayouts.Icon_only)
											linkStyle += ";line-height:" + (tileContentHeight - 5) + "px";
										string linkTooltip = htmlTip;
										if (showNotes)
											linkTooltip = "";
										//render tile
										string tileCssWidth = "" + tileContentWidth + "px";
										// A tile width of 0 makes each tile fill the row.
										if (tileWidth == 0)
											tileCssWidth = "100%";
										// The remainder is only written to the trace log and does
										// not affect layout.
										if (cols > 0)
										{
											int cc = count % cols;
											if (trace)
												dmp += "<br>columncheck=" + count + "|" + cols + "|" + cc;
										}
										// "[bgimage]" is a placeholder in the current tile's
										// style. Promoted links replace it with the background
										// image, and every other case removes it later; earlier
										// tiles no longer contain it.
										lit += "<div class=AEQLtile style='z-index:1;position:relative;padding:5px;width:" + tileCssWidth + ";height:" + tileContentHeight + "px;" + iconStyle + HttpUtility.HtmlAttributeEncode(linkStyle) + "[bgimage]'" + linkClick + " title='" + linkTooltip + "'>";
										bool hasicon = false;
										string notesStyle = "";
										if (!string.IsNullOrEmpty(linkIcon) && iconLayout != IconLayouts.none)
										{
											string iconElementStyle = "margin-top:" + iconGap + "px;margin-bottom:10px;";
											if (iconLayout == IconLayouts.Icon_only)
												iconElementStyle = "display:inline-block;vertical-align:middle;";
											else if (iconLayout == IconLayouts.Left)
												iconElementStyle = "display:inline-block;float:left;margin-left:2px;margin-right:9px;";
											else if (iconLayout == IconLayouts.LeftCentered)
												iconElementStyle = "margin-right:8px;";
											if (!string.IsNullOrEmpty(iconColor))
												iconElementStyle += "color:" + iconColor + ";";
											// In side and icon-only layouts the size scales with
											// the tile, using integer arithmetic. For example,
											// 140px of content gives 12 + 1820/100 = 30pt, while
											// Microsoft icons below get 15 + 18 = 33px.
											if (linkIcon.StartsWith("fa-"))
											{
												//Font Awesome
												float ficonSize = faIconSize;
												if (iconLayout == IconLayouts.Left || iconLayout == IconLayouts.Icon_only || iconLayout == IconLayouts.LeftCentered)
													ficonSize = 12 + (13 * tileContentHeight / 100); // adjusts horiz layout icon size to tile size
												lit += "<i style='" + iconElementStyle + "font-size:" + ficonSize + "pt' class='fa " + linkIcon + "'></i>";
												hasicon = true;
											}
											else if (linkIcon.StartsWith("ms-"))
											{
												//Microsoft Icons
												float ficonSize = msIconSize;
												if (iconLayout == IconLayouts.Left || iconLayout == IconLayouts.Icon_only || iconLayout == IconLayouts.LeftCentered)
													ficonSize = 15 + (13 * tileContentHeight / 100); // adjusts horiz layout icon size to tile size
												lit += "<i style='" + iconElementStyle + "font-size:" + ficonSize + "px' class='ms-Icon ms-Icon--" + linkIcon.Substring(3) + "'></i>";
												hasicon = true;
											}
											else if (linkIcon == "favicon")
											{
												// Loads the link site's favicon from a public
												// favicon service, keyed by the link URL.
												lit += "<img src='https://s2.googleusercontent.com/s2/favicons?domain_url=" + HttpUtility.HtmlAttributeEncode(linkURL) + "' style='width:16px;height:16px;margin:0 9px 0 4px'>";
												hasicon = true;
											}
											else
											{
												//URL to image library
												int icoheight = tileHeight - 60;
												if (iconLayout == IconLayouts.Icon_only)
													icoheight = tileHeight - 35;
												lit += "<img class=AEQLimage" + iconSize + " style='" + iconElementStyle + ";max-height:" + icoheight + "px' src='" + linkIcon + "'>";
												hasicon = true;
											}
										}
										//title text
										if (promotedLinks)
										{
											lit = lit.Replace("[bgimage]", ";background-repeat:no-repeat;background-position:center;background-size:cover;background-image:url(" + linkBGimage + ")");
											// The spacer pushes the dark overlay down so that only
											// its top shows. The hover rule in RenderContents
											// slides it up by the same tileHeight − 50 pixels.
											lit += "<div style='height:" + (tileHeight - 50) + "px'></div><div class=AEQLpromo>" + linkTitle + "<br><br>" + htmlTip + "</div>";
										}
										else if (iconLayout != IconLayouts.Icon_only)
										{
											string titleStyle = "line-height:17px;";
											if (showNotes)
												titleStyle += "margin-bottom:1px;";
											// Without an icon the title is centred vertically, and
											// it sits higher when notes are shown beneath it.
											if (!hasicon)
											{
												if (showNotes)
												{
													titleStyle += "position:relative;top:30%;transform:translateY(-50%);";
													notesStyle = "position:absolute;padding-right:3px;bottom:4px;left:4px;right:4px;margin:0";
												}
												else titleStyle += "position:relative;top:50%;transform:translateY(-50%);";
											}
											if (iconLayout == IconLayouts.Left)
											{
												string horizstyle = "";
												if (horizontalLayout)
													horizstyle = "font-weight:500;";
												lit += "<p class=AEQLurl style='" + horizstyle + "margin:0;line-height:15px'>" + linkTitle + "</p>";
												notesStyle = "position:absolute;left:42px;bottom:8px;margin:0";
											}
											else if (iconLayout == IconLayouts.LeftCentered)
											{
												lit += "<span class=AEQLurl style=''>" + linkTitle + "</span>";
												notesStyle = "position:absolute;left:4px;right:4px;bottom:6px;margin:0";
											}
											else lit += "<p class=AEQLurl style='margin-top:0;" + titleStyle + "'>" + linkTitle + "</p>";
										}
										lit = lit.Replace("[bgimage]", "");
										// Notes are shown when "shownotes" is on, except in
										// Icon_only. They are positioned by the notesStyle chosen
										// for the layout above.
										if (showNotes && iconLayout != IconLayouts.Icon_only)
										{
											lit += "<p class=AEQLtip style='font-size:11px;line-height:12px;" + notesStyle + "'>" + htmlTip + "</p>";
										}
										//render item edit button
										if (addNewItem)
										{
											if (editPermission)
											{
												// Opens the edit form for this item and refreshes
												// the page when the dialog closes. stopPropagation
												// keeps the tile's own click handler from firing
												// too.
												string linkEditClick = "javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + li_EditListForm + "?ID=" + item.ID + linkAddSource + "', title:'Edit Link', dialogReturnValueCallback: function(dialogResult){SP.UI.ModalDialog.RefreshPage(dialogResult)}})}tdql1();event.stopPropagation();\"";
												if (isSPFx)
												{
													// In iframe mode addNewLink, defined in
													// RenderContents, enlarges the iframe and navigates
													// it to the form.
													linkEditClick = "addNewLink('" + li_EditListForm + "?ID=" + item.ID + "&Source=" + encodedSource + "');event.stopPropagation();\"";
												}
												// The red dot is hidden until a hover rule emitted
												// in RenderContents makes it visible.
												lit += "<div class=AEQLeditbutton style='line-height:13pt;position:absolute;bottom:1px;left:3px;z-index:999' onclick=\"" + linkEditClick + " title='edit link..'><span style='visibility:hidden;font-size:13pt;color:red'>&#9679;</span></div>";
											}
										}
										lit += "</div>";
										// Only rendered tiles are counted; skipped and denied
										// items do not reach maxItems.
										count = count + 1;
										if (count >= maxItems)
											break;
									} //link security
								} //item.url != null
							}
							catch (Exception exsli)
							{
								lderrmsg += "List error: " + exsli.Message + "<br>";
								if (trace)
								{
									dmp += "<li>List error: " + exsli.StackTrace;
								}
							}
						} //for each listitem
						/*****************************
						 * Render complete tileslist *
						 *****************************/
						if (hideWebpartIfEmpty && count == 0)
						{
							//hide webpart
							if (!isSPFx)
								isDisabled = true;
							return;
						}
						if (lderrmsg != "")
							lit += lderrmsg;
						// "/empty=" splits the footer into normal text and a message for zero
						// tiles. For example, "Total {count}/empty=No links" with no tiles renders
						// "Total 0No links". The value "hide" removes the chrome and, unless
						// tracing, hides the part.
						if (!string.IsNullOrEmpty(footerText))
						{
							string html = footerText;
							string emptymsg = "";
							if (html.Contains("/empty="))
							{
								int emp = html.IndexOf("/empty=");
								emptymsg = html.Substring(emp + 7);
								html = html.Substring(0, emp);
							}
							lit += html.Replace("{count}", count.ToString());
							if (count == 0 && !string.IsNullOrEmpty(emptymsg))
							{
								if (emptymsg == "hide")
								{
									this.ChromeType = System.Web.UI.WebControls.WebParts.PartChromeType.None;
									if (!trace)
										this.Attributes.Add("style", "display:none");
								}
								else
								{
									lit += emptymsg;
								}
							}
						}
						//render container only if is tiles view
						if (cols >= 0 & tileWidth > 0)
						{
							string containerStyle = "";
							if (tileGap == 0)
								containerStyle = "float:left;";
							if (horizontalLayout)
								containerStyle += "display:flex;padding-top:6px";
							int containerMaxWidth = cols * (tileWidth + tileGap + 2);
							if (cols == 0)
								containerMaxWidth = 2000;
							lit = "<div class=AEQLcontainer style='" + containerStyle + "background:" + defaultBGcolor + ";max-width:" + containerMaxWidth + "px'>" + lit + "</div>";
						}
						// Add and edit links go after the container and clear the floats, and they
						// appear only for users with add permission.
						if (addNewItem)
						{
							if (editPermission)
							{
								lit += "<table cellpadding=0 cellspacing=0 border=0 style='clear:both'>";
								lit += "<tr><td class='ms-addnew' style='padding-bottom:3px;padding-top:0;padding-left:0'>";
								lit += "<span style='font-size:18px'>+</span>&nbsp;";
								if (SPVersion >= 14)
								{
									string onaddClick = "javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + li_AddLinkPage + "', title:'New Link', dialogReturnValueCallback: function(dialogResult){SP.UI.ModalDialog.RefreshPage(dialogResult)}})}tdql1();\"";
									if (isSPFx)
									{
										onaddClick = "addNewLink('" + li_AddLinkPage + "?Source=" + encodedSource + "');\"";
									}
									lit += "<a class='ms-addnew' ID='idHomePageNewLink' href='#' onclick=\"" + onaddClick + ">Add link</a>";
								}
								else
									lit += "<a class='ms-addnew' ID='idHomePageNewLink' href='" + listUrl + "NewForm.aspx' ONCLICK=\"javascript:NewItem('" + listUrl + "NewForm.aspx', true);javascript:return false;\" target='_self'>Add new link</a>";

								if (editList && SPVersion >= 14)
								{
									lit += "</td><td class='ms-addnew' style='padding-bottom:3px;padding-top:0'>";
									lit += "<img src='/_layouts/images/rect.gif' alt=''>&nbsp;";
									if (SPVersion >= 14)
									{
										// Opens the list's default view, or the selected view's
										// page, in a 950px dialog.
										string oneditClick = "javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + defaultViewUrl + "', title:'Edit List', width:950, dialogReturnValueCallback: function(dialogResult){SP.UI.ModalDialog.RefreshPage(dialogResult)}})}tdql1();\"";
										lit += "<a class='ms-addnew' ID='idHomePageEditList' href='#' onclick=\"" + oneditClick + ">Edit links</a>";
									}
								}
								lit += "</td></tr></table>";
							}
						}
					}
					catch (Exception exli)
					{
						// Replaces `lit`, dropping any header or tiles already built.
						lit = "<br>Sharepoint List not found: <b>" + HttpUtility.HtmlEncode(listName) + "</b><br>" + HttpUtility.HtmlEncode(exli.Message);
						dmp += "<li>" + exli.StackTrace;
					}
				}
				else
				{
					lit = "No Sharepoint List defined!";
				}
			}
			catch (Exception exsi)
			{
				lit = "<br>Site not found:" + HttpUtility.HtmlEncode(site);
				dmp += "<li>Site not found:" + exsi.Message;
			}
			finally
			{
				if (!string.IsNullOrEmpty(site))
				{
					if (remoteSite && oSite != null)
						oSite.Dispose();
					if (oWebsite != null)
						oWebsite.Dispose();
				}
			}
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			if (isDisabled)
			{
				return;
			}
			if (trace)
			{
				dmp += "<li><b>Render</b>";
			}
			// An empty part in iframe mode writes only a script that hides the host element after
			// load.
			if (isSPFx && hideWebpartIfEmpty && count == 0)
			{
				string ifr = HttpUtility.JavaScriptStringEncode(System.Web.HttpContext.Current.Request.QueryString["ifr"]);
				string iscr = "<script type=\"text/javascript\">\n";
				iscr += "window.onload=function() {window.parent.document.getElementById('AEWP_" + ifr + "').style.display='none'};";
				iscr += "</script>\n";
				writer.Write(iscr);
				return;
			}
			// Defines the callback named in cbModal. It refreshes the page only when the dialog
			// returned a value.
			if (SPVersion >= 14)
			{
				lit += "<script type=\"text/javascript\">\n";
				lit += "function QuickLinksRefreshCallback(dialogResult, returnValue) {\n";
				lit += "  if (returnValue != null) SP.UI.ModalDialog.RefreshPage(dialogResult);\n";
				lit += "};\n";
				lit += "</script>\n";
			}
			writer.Write(lit);
			if (lic != "")
			{
				writer.Write("<br>" + lic);
			}
			// Loads the dialog script on demand so that the onclick calls to showModalDialog can
			// run.
			if (SPVersion >= 15)
			{
				writer.Write("<script type=\"text/javascript\">\n");
				writer.Write("SP.SOD.executeFunc('sp.ui.dialog.js', 'SP.UI.ModalDialog.showModalDialog', null);\n");
				writer.Write("</script>\n");
			}
			string hoverCSS = "";
			if (!promotedLinks)
			{
				// Declarations are split on ';'. Colour and background get !important so that they
				// beat the inline tile styles; for example, "color:red; opacity:0.8" becomes
				// "color:red !important;opacity:0.8;".
				string stylevalue = _MenuItemHoverCSS;
				if (HttpContext.Current.Request.QueryString["hover"] != null)
				{
					stylevalue = HttpContext.Current.Request.QueryString["hover"];
				}

				foreach (string option in stylevalue.Split(';'))
				{
					string s = option.Trim();
					if (s.StartsWith("color:"))
						s += " !important";
					else if (s.StartsWith("background"))
						s += " !important";
					hoverCSS += s + ";";
				}
			}
			// Appended after the "css" option text, so these rules come last in the style element.
			cssStyle += " .AEQLtile:hover {" + hoverCSS + "}";
			cssStyle += " .AEQLpromo {text-align:left;font-size:13px;color:#fff;padding:19px 9px 9px 9px;top:0px;height:" + tileHeight + "px;background-color:rgba(0,0,0,0.6);transition: all 0.4s ease;}";
			// For example, a tileHeight of 150 slides the overlay up by 100px on hover.
			cssStyle += " .AEQLpromo:hover {margin-top:-" + (tileHeight - 50) + "px;transition:all 0.4s ease}";
			if (addNewItem)
			{
				// Shows the edit dot on hover. The bullet rules use the FontAwesome glyph font.
				cssStyle += " .AEQLeditbutton:hover span {visibility:visible !important;cursor:pointer} .AETIbullet:before {content:'\\f111';font-family:'FontAwesome';float:left;margin-left:-2em;font-size:8px;line-height:18px} .AETIbullet {list-style:none;margin-left:-22px;margin-bottom:5px}";
			}
			if (!string.IsNullOrEmpty(cssStyle))
			{
				// '<' is replaced by its CSS escape so that the CSS text cannot end the style
				// element early.
				writer.Write("<style>" + cssStyle.Replace("<", "\\3C ") + "</style>");
			}
			// Resizes the host iframe after load, either to the "ih" value or to this control's
			// measured scrollHeight, and applies an optional top margin. addNewLink sets the
			// iframe to 650px before navigating to a form.
			if (isSPFx)
			{
				string ifr = HttpUtility.JavaScriptStringEncode(System.Web.HttpContext.Current.Request.QueryString["ifr"]);
				string ih = HttpUtility.JavaScriptStringEncode(System.Web.HttpContext.Current.Request.QueryString["ih"]);
				string scrtop = HttpUtility.JavaScriptStringEncode(System.Web.HttpContext.Current.Request.QueryString["top"]);
				string startscr = "<script type=\"text/javascript\">\n";
				startscr += "window.onload=function() {\n";
				if (!string.IsNullOrEmpty(scrtop))
				{
					startscr += "  window.parent.document.getElementById('AEIF_" + ifr + "').style.marginTop='" + scrtop + "';\n";
				}
				if (!string.IsNullOrEmpty(ih))
				{
					startscr += "  window.parent.document.getElementById('AEIF_" + ifr + "').height='" + ih + "';\n";
				}
				else
				{
					startscr += "  var hh = document.getElementById('" + this.ClientID + "').scrollHeight;\n";
					startscr += "  window.parent.document.getElementById('AEIF_" + ifr + "').height=hh\n";
				}
				startscr += "};\n";
				startscr += "function addNewLink(url) {\n";
				startscr += "  window.parent.document.getElementById('AEIF_" + ifr + "').height=650;\n";
				startscr += "  window.location.href = url;\n";
				startscr += "};\n";
				startscr += "</script>\n";
				writer.Write(startscr);
			}
			// In tile mode the evaluation notice is written here, because OnPreRender adds it only
			// outside tile mode.
			if (isTile && Licensed == 0)
				writer.Write("<div style='clear:both;font-size:12px;line-height:17px;box-sizing:border-box;width:100%;margin-top:6px;background:#eee;padding:8px'><a href='http://www.vendor.example/apps/page.asp?Q=5909'><font color=#c00>Evaluation Version</font></a><br>&copy; 2025 <a href='http://www.vendor.example'>SAMPLE VENDOR LTD</a></div>");
			// The trace log is written last, below all other output.
			if (trace)
			{
				writer.Write("<ul style='font:8pt Consolas;color:black;background-color:#ffffcc;padding-left:1.5em;clear:both'>" + dmp + "</ul>");
			}
		}


	}
}
