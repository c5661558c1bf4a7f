// Stand-in for SharePoint's object model (Microsoft.SharePoint.dll), which only runs inside a SharePoint farm.
// The farm's content is one XML file whose ~/ path the web app's appSetting "FarmData" names; it is read
// once a request. This file: the farm, its site collections and webs, users and groups, and the sign-in.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.Administration
{
	public class SPFarm
	{
		string path;
		internal XElement Data;

		SPFarm(string path)
		{
			this.path = path;
			Data = XDocument.Load(path, LoadOptions.PreserveWhitespace).Root;
		}

		public static SPFarm Local
		{
			get
			{
				HttpContext context = HttpContext.Current;
				SPFarm farm = (SPFarm)context.Items[typeof(SPFarm)];
				if (farm == null)
				{
					farm = new SPFarm(context.Server.MapPath(ConfigurationManager.AppSettings["FarmData"]));
					context.Items[typeof(SPFarm)] = farm;
				}
				return farm;
			}
		}

		public Version BuildVersion
		{
			get { return new Version((string)Data.Attribute("version")); }
		}

		internal void Save()
		{
			Data.Document.Save(path, SaveOptions.DisableFormatting);
		}

		// a user or domain group of the farm by id or login (logins match in any case)
		internal SPUser Principal(string attribute, string value)
		{
			XElement user = Data.Elements("user").FirstOrDefault(u => string.Equals((string)u.Attribute(attribute), value, StringComparison.OrdinalIgnoreCase));
			return user == null ? null : new SPUser(user);
		}

		// the values of a "a;b;c" attribute
		internal static string[] Split(XElement element, string attribute)
		{
			return ((string)element.Attribute(attribute) ?? "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}

namespace Microsoft.SharePoint
{
	public class SPContext
	{
		public static SPContext Current
		{
			get { return new SPContext(); }
		}

		public SPSite Site
		{
			get { return new SPSite(HttpContext.Current.Request.Url.AbsoluteUri); }
		}

		public SPWeb Web
		{
			get { return Site.OpenWeb(); }
		}
	}

	public class SPSite : IDisposable
	{
		internal XElement Data;
		internal string Authority;

		// the site collection of this web application that holds the URL
		public SPSite(string requestUrl)
		{
			Uri url = new Uri(requestUrl);
			Authority = url.GetLeftPart(UriPartial.Authority);
			string path = url.AbsolutePath.TrimEnd('/') + "/";
			if (string.Equals(Authority, HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority), StringComparison.OrdinalIgnoreCase))
			{
				Data = SPFarm.Local.Data.Elements("site").Where(s => path.StartsWith(((string)s.Attribute("url")).TrimEnd('/') + "/")).OrderByDescending(s => ((string)s.Attribute("url")).Length).FirstOrDefault();
			}
			if (Data == null)
			{
				throw new FileNotFoundException("The site " + requestUrl + " could not be found in the Web application.");
			}
		}

		public SPWeb OpenWeb()
		{
			return new SPWeb(this, Data);
		}

		public SPWeb OpenWeb(string strUrl)
		{
			XElement web = Data.Descendants("web").FirstOrDefault(w => (string)w.Attribute("url") == strUrl.Trim('/'));
			if (web == null)
			{
				throw new FileNotFoundException("There is no Web named \"" + strUrl + "\".");
			}
			return new SPWeb(this, web);
		}

		public void Dispose()
		{
		}
	}

	public class SPWeb : IDisposable
	{
		internal XElement Data;
		SPSite site;

		internal SPWeb(SPSite site, XElement data)
		{
			this.site = site;
			Data = data;
		}

		internal string ServerRelativeUrl
		{
			get
			{
				string url = ((string)site.Data.Attribute("url")).TrimEnd('/');
				if (Data != site.Data)
				{
					url += "/" + (string)Data.Attribute("url");
				}
				return url;
			}
		}

		public string Url
		{
			get { return site.Authority + ServerRelativeUrl; }
		}

		public SPListCollection Lists
		{
			get { return new SPListCollection(this); }
		}

		public bool AllowUnsafeUpdates { get; set; }

		// the signed-in user, null for an anonymous request
		public SPUser CurrentUser
		{
			get
			{
				IPrincipal user = HttpContext.Current.User;
				if (user == null || !user.Identity.IsAuthenticated)
				{
					return null;
				}
				return SPFarm.Local.Principal("login", user.Identity.Name);
			}
		}

		public SPGroupCollection SiteGroups
		{
			get { return new SPGroupCollection(); }
		}

		public bool IsCurrentUserMemberOfGroup(int groupId)
		{
			SPUser user = CurrentUser;
			return user != null && SiteGroups.GetByID(groupId).Members.Contains(user.ID.ToString());
		}

		public void Dispose()
		{
		}
	}

	// a person or a domain group
	public class SPUser
	{
		XElement data;

		internal SPUser(XElement data)
		{
			this.data = data;
		}

		internal int ID
		{
			get { return (int)data.Attribute("id"); }
		}

		public string Name
		{
			get { return (string)data.Attribute("name"); }
		}

		public string LoginName
		{
			get { return (string)data.Attribute("login"); }
		}

		public bool IsDomainGroup
		{
			get { return (bool?)data.Attribute("domaingroup") ?? false; }
		}

		// a domain group's member logins
		internal string[] Members
		{
			get { return SPFarm.Split(data, "members"); }
		}
	}

	public class SPGroup
	{
		XElement data;

		internal SPGroup(XElement data)
		{
			this.data = data;
		}

		public int ID
		{
			get { return (int)data.Attribute("id"); }
		}

		// the member users' ids
		internal string[] Members
		{
			get { return SPFarm.Split(data, "members"); }
		}
	}

	public class SPGroupCollection
	{
		public SPGroup GetByID(int id)
		{
			XElement group = SPFarm.Local.Data.Elements("group").FirstOrDefault(g => (int)g.Attribute("id") == id);
			if (group == null)
			{
				throw new ArgumentException("Group cannot be found.");
			}
			return new SPGroup(group);
		}
	}

	// signs each request in as the user whose login the farm data's "signedin" names; none: anonymous
	public class SPSignInModule : IHttpModule
	{
		public void Init(HttpApplication application)
		{
			application.AuthenticateRequest += delegate
			{
				string login = (string)SPFarm.Local.Data.Attribute("signedin");
				if (!string.IsNullOrEmpty(login))
				{
					HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(login), new string[0]);
				}
			};
		}

		public void Dispose()
		{
		}
	}
}
