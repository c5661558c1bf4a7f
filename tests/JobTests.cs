/*
 * xUnit tests that fetch pages from one shared Site fixture over HTTP and check the returned HTML
 * by substring and by regex. Titles gives the tile titles in page order, and Tile cuts out the
 * markup of one tile. Most tests vary the web part only through query-string settings or through
 * the extra pages that Site writes. Two tests change the copied App_Data/farm.xml: one through
 * SPView.Update and one by rewriting the file. SPFarm.Local loads that file again on each request,
 * so later requests, including those of other tests, see any change that stays.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace DalsaBex.Tests
{
	// The jobs of the web part, through the example page as served; the farm is example/App_Data/farm.xml.
	public class JobTests : IClassFixture<Site>
	{
		readonly Site site;

		public JobTests(Site site)
		{
			this.site = site;
		}

		/// <summary>
		/// The capture stops at the next "&lt;" and takes the title exactly as it appears in the
		/// HTML, still encoded, so a title is written as "Alice&amp;#39;s FAQ" rather than with a
		/// plain apostrophe.
		/// </summary>
		static string[] Titles(string html)
		{
			return Regex.Matches(html, "class=AEQLurl style='[^']*'>([^<]*)<").Select(m => m.Groups[1].Value).ToArray();
		}

		static string Tile(string html, string title)
		{
			// Each piece runs from one tile's opening div to the next. Single throws when no
			// piece, or more than one, contains ">title<", so two tiles with the same title fail
			// the test rather than matching silently.
			return html.Split("<div class=AEQLtile").Single(t => t.Contains(">" + title + "<"));
		}

		[Fact]
		public void TilesShowLinkedItemsWithTheirClicks()
		{
			string html = site.Get("");
			// Assert.Equal compares the arrays element by element, so this checks the order and
			// the number of tiles as well as their titles.
			Assert.Equal(new[] { "Intranet", "News", "Calendar", "Wiki", "Members Area", "Staff Portal", "Named People", "Alice&#39;s FAQ" }, Titles(html));
			Assert.Contains("onClick='window.top.location.href=\"http://intranet.example/\"'", Tile(html, "Intranet"));
			Assert.Contains("onClick='window.open(\"http://wiki.example/\")'", Tile(html, "Wiki"));
			Assert.Contains("showModalDialog({url:'http://calendar.example/', title:'Calendar'", Tile(html, "Calendar"));
			Assert.Contains("showModalDialog({url:'http://faq.example/it\\u0027s', title:'Alice\\u0027s FAQ'", Tile(html, "Alice&#39;s FAQ"));
			Assert.Contains("Unlinked Note", Titles(site.Get("?options=showall=1")));
			// %7C is "|", which separates the settings packed into the single options parameter.
			html = site.Get("?options=popup=1%7Cpopupwidth=600%7Cpopupheight=400");
			Assert.Contains("showModalDialog({url:'http://intranet.example/', title:'Intranet', width:'600', height:'400'", Tile(html, "Intranet"));
		}

		[Fact]
		public void TilesComeFromASubWebOrAnotherSite()
		{
			Assert.Equal(new[] { "Team Wiki" }, Titles(site.Get("?site=team&list=Team%20Sites")));
			// Passing the site's own absolute URL must reach the same list as the default page.
			Assert.Contains("Intranet", Titles(site.Get("?site=" + site.Url)));
		}

		[Fact]
		public void IconsColoursTitlesAndNotesFollowTheItem()
		{
			// With locale=de the home tile's title becomes "Startseite", so the later Tile calls
			// look it up under that name.
			string html = site.Get("?locale=de&options=iconsize=32");
			Assert.Contains("class='fa fa-home'", Tile(html, "Startseite"));
			Assert.Contains("title='Our home page'", Tile(html, "Startseite"));
			Assert.DoesNotContain("color:#444", Tile(html, "Startseite"));
			Assert.Contains("class='ms-Icon ms-Icon--News'", Tile(html, "News"));
			Assert.Contains("color:#444", Tile(html, "News"));
			Assert.Contains("<img class=AEQLimage width=32 ", Tile(html, "Calendar"));
			Assert.Contains("src='/images/staff.png'", Tile(html, "Staff Portal"));
			Assert.Contains("favicons?domain_url=http://members.example/'", Tile(html, "Members Area"));
			Assert.Contains("class='fa fa-user'", Tile(html, "Named People"));
			Assert.Contains("<p class=AEQLtip style='font-size:11px;line-height:12px;'>Our home page</p>", site.Get("?options=shownotes=1"));
		}

		[Fact]
		public void LayoutSettingsShapeTheTiles()
		{
			// maxitems=2 cuts the list to its first two tiles. The widths asserted below follow
			// from columns=2, tilewidth=120 and tilegap=4.
			string html = site.Get("?layout=Left&columns=2&tilewidth=120&tilegap=4&hover=color:red&style=font-family:'Segoe%20UI'&options=maxitems=2");
			Assert.Equal(new[] { "Intranet", "News" }, Titles(html));
			Assert.Contains("max-width:252px", html);
			Assert.Contains("width:110px;", Tile(html, "News"));
			Assert.Contains("margin-right:4px", Tile(html, "News"));
			Assert.Contains("display:inline-block;float:left;", Tile(html, "News"));
			Assert.Contains("font-family:&#39;Segoe UI&#39;;", Tile(html, "News"));
			Assert.Contains(".AEQLtile:hover {color:red !important;}", html);
		}

		[Fact]
		public void PromotedLinksShowBackgroundImageAndDescription()
		{
			string html = site.Get("?list=Promoted");
			Assert.Contains("background-image:url(/images/start.jpg)", html);
			Assert.Contains("<div class=AEQLpromo>Get Started<br><br>First steps here</div>", html);
			Assert.Contains("onClick='window.open(\"http://start.example/\")'", html);
			Assert.Contains("showModalDialog({url:'http://help.example/', title:'Help Desk'", html);
			Assert.DoesNotContain("Add link", html);
		}

		[Fact]
		public void ViewLimitsAndOrdersTheItems()
		{
			// Three titles in this order show that both the ordering and the row limit come from
			// the view's definition in farm.xml.
			Assert.Equal(new[] { "Wiki", "Staff Portal", "News" }, Titles(site.Get("?view=Top%20Five")));
		}

		[Fact]
		public void RecursiveViewOfLinksListGetsItsUrlColumn()
		{
			// In a recursive view, GetItems takes items from every folder but no folders
			// themselves.
			Assert.Equal(new[] { "Team Handbook", "Build Server" }, Titles(site.Get("?list=Team%20Links&view=All%20Links")));
			// The file check shows that the view's field list gained URL and that SPView.Update
			// saved it to the copied farm.xml. Later requests read that change too.
			Assert.Contains("fields=\"Title;Comments;URL\"", File.ReadAllText(Path.Combine(site.Root, "App_Data", "farm.xml")));
		}

		[Fact]
		public void AudienceLimitsItemsToTheUsersGroups()
		{
			string[] titles = Titles(site.Get(""));
			Assert.Contains("Members Area", titles);
			Assert.Contains("Staff Portal", titles);
			Assert.Contains("Named People", titles);
			Assert.DoesNotContain("Visitors Area", titles);
			Assert.Contains("Visitors Area", Titles(site.Get("?options=security=0")));
			// MyLinks.aspx is Default.aspx with ShowMyLinksOnly="true", written by Site.
			Assert.Equal(new[] { "Intranet", "Members Area", "Staff Portal", "Named People", "Alice&#39;s FAQ" }, Titles(site.Get("MyLinks.aspx")));
		}

		[Fact]
		public void AudienceCacheKeepsADomainGroupsMembers()
		{
			// The first request fills the cache. The second, traced, request must report that the
			// Staff group was fetched from it.
			site.Get("?cache=5");
			string html = site.Get("?cache=5&AEtrace=1");
			Assert.Contains("fetched Group from cache:AEQL5;#Staff", html);
			Assert.Contains("Staff Portal", Titles(html));
			Assert.Contains("Alice&#39;s FAQ", Titles(html));
		}

		[Fact]
		public void AddAndEditButtonsForUsersWhoMayAdd()
		{
			string html = site.Get("?options=editlist=1");
			// The new-item form URL is absolute and carries the fixture's loopback port. The
			// edit-list URL asserted below is server-relative.
			Assert.Contains("url:'http://127.0.0.1:", html);
			Assert.Contains("/Lists/QuickLinks/NewForm.aspx', title:'New Link'", html);
			Assert.Contains("/Lists/QuickLinks/EditForm.aspx?ID=1&Source=", Tile(html, "Intranet"));
			Assert.Contains("url:'/Lists/QuickLinks/AllItems.aspx', title:'Edit List'", html);
			html = site.Get("?edit=no");
			Assert.DoesNotContain("Add link", html);
			Assert.DoesNotContain("class=AEQLeditbutton", html);
		}

		[Fact]
		public void HeaderAndFooterFillInUserAndCount()
		{
			string html = site.Get("?view=Top%20Five&options=header=Hi%20{username}%20%26%20co%7Cfooter={count}%20links");
			// %26 arrives as "&", is HTML-encoded on output, and {username} becomes the signed-in
			// user's name.
			Assert.Contains(">Hi Alice Adams &amp; co<div class=AEQLtile", html);
			Assert.Contains("</div>3 links</div>", html);
		}

		[Fact]
		public void EmptyListShowsTheEmptyTextOrHides()
		{
			Assert.Contains(">0 links: none yet</div>", site.Get("?list=Empty%20Links&options=footer={count}%20links/empty=:%20none%20yet"));
			Assert.Contains("style=\"display:none\"", site.Get("?list=Empty%20Links&options=footer=x/empty=hide"));
			Assert.DoesNotContain("AEQLcontainer", site.Get("?list=Empty%20Links&options=hide=2"));
		}

		[Fact]
		public void DisabledWebPartDrawsNothing()
		{
			// Disabled.aspx differs from Default.aspx only by the "/disabled" suffix on its Title.
			Assert.DoesNotContain("AEQLcontainer", site.Get("Disabled.aspx"));
			Assert.DoesNotContain("AEQLcontainer", site.Get("?AEdisabled=1"));
			Assert.DoesNotContain("AEQLcontainer", site.Get("?options=hide=3"));
		}

		[Fact]
		public void LicenceFreshInstallIsInItsTrial()
		{
			string html = site.Get("");
			Assert.Contains("class=AEQLtile", html);
			Assert.DoesNotContain("Evaluation Version", html);
		}

		[Fact]
		public void LicenceWrongKeyOrExpiredTrialShowsNoTiles()
		{
			// WrongKey.aspx sets LicenseKey, and Expired.aspx moves InstallDate back to 2020 in
			// Page_Init; both pages come from Site.
			string html = site.Get("WrongKey.aspx");
			Assert.Contains("Invalid License Key", html);
			Assert.Contains("Evaluation Version", html);
			Assert.DoesNotContain("class=AEQLtile", html);
			html = site.Get("Expired.aspx");
			Assert.Contains("30 day Evaluation period has expired!", html);
			Assert.DoesNotContain("class=AEQLtile", html);
		}

		[Fact]
		public void ToolPaneShowsVersionAndLicence()
		{
			string html = site.Get("?ToolPaneView=2");
			Assert.Contains("Version 1.0.29", html);
			Assert.Contains("30 day Evaluation period: 30 days left", html);
		}

		[Fact]
		public void EmbeddingModesAndPageResources()
		{
			string html = site.Get("?ifr=7");
			Assert.Contains("window.parent.document.getElementById('AEIF_7').height=hh", html);
			Assert.Contains("<font color=#c00>Evaluation Version</font>", site.Get("?wp=1"));
			// Taking the text before the first "</head>" confines the check to the page head,
			// where the stylesheet link is added.
			Assert.Contains("font-awesome.min.css", site.Get("").Split("</head>")[0]);
			Assert.DoesNotContain("font-awesome", site.Get("?options=fontawesome=0").Split("</head>")[0]);
			html = site.Get("?options=wpclass=mine%7Ccss=.mine{color:red}");
			Assert.Contains("class=\"mine\"", html);
			Assert.Contains("<style>.mine{color:red} .AEQLtile:hover", html);
			Assert.Contains("<li><b>OnPreRender</b>", site.Get("?AEtrace=1"));
		}

		[Fact]
		public void SharePoint2010GetsTheIE10MetaTag()
		{
			string farm = Path.Combine(site.Root, "App_Data", "farm.xml");
			string data = File.ReadAllText(farm);
			// This turns the build version from 16.x to 14.x. Since the farm file is reloaded on
			// each request, the next request sees it without a restart. The user agent then
			// presents Trident/7.0.
			File.WriteAllText(farm, data.Replace("version=\"16.", "version=\"14."));
			try
			{
				Assert.Contains("<meta http-equiv=\"X-UA-Compatible\" content=\"IE=10\"", site.Get("", "Mozilla/5.0 (Windows NT 6.1; Trident/7.0; rv:11.0) like Gecko"));
			}
			finally
			{
				File.WriteAllText(farm, data);
			}
		}

		[Fact]
		public void ErrorsNameWhatIsMissing()
		{
			// %26 decodes to "&", and each message is expected with that character HTML-encoded.
			Assert.Contains("Sharepoint List not found: <b>R&amp;D</b>", site.Get("?list=R%26D"));
			Assert.Contains("Sharepoint View not found: R&amp;D", site.Get("?view=R%26D"));
			Assert.Contains("Site not found:r&amp;d", site.Get("?site=r%26d"));
			Assert.Contains("Site not found:http://other.example/", site.Get("?site=http://other.example/"));
			Assert.Contains("No Sharepoint List defined!", site.Get("?list="));
		}
	}
}
