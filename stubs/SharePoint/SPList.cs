// Stand-in for SharePoint's object model (Microsoft.SharePoint.dll): lists, their fields, forms, views
// and items, over the <list> elements of the farm's data file. An item's value for a field is the
// item's attribute named as SharePoint names the field internally (XmlConvert: spaces are _x0020_).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
	/// <summary>
	/// Lists, fields, views, forms and items are read from a web's &lt;list&gt; elements, and
	/// SPView.Update is the one place that writes the farm file back. Where SharePoint applies a
	/// CAML Where, Select ignores it: only OrderBy and RowLimit act.
	/// </summary>
	public enum SPListTemplateType
	{
		GenericList = 100,
		Links = 103
	}

	public enum SPFieldType
	{
		Text,
		Note,
		Choice,
		Boolean,
		URL,
		User
	}

	public enum SPViewScope
	{
		Default,
		Recursive,
		RecursiveAll,
		FilesOnly
	}

	public enum PAGETYPE
	{
		PAGE_EDITFORM = 6,
		PAGE_NEWFORM = 8
	}

	[Flags]
	public enum SPBasePermissions : ulong
	{
		AddListItems = 2
	}

	public class SPListCollection
	{
		SPWeb web;

		internal SPListCollection(SPWeb web)
		{
			this.web = web;
		}

		public SPList this[string strListName]
		{
			get
			{
				XElement list = web.Data.Elements("list").FirstOrDefault(l => (string)l.Attribute("title") == strListName);
				if (list == null)
				{
					throw new ArgumentException("List '" + strListName + "' does not exist at site with URL '" + web.Url + "'.");
				}
				return new SPList(web, list);
			}
		}
	}

	public class SPList
	{
		SPWeb web;
		XElement data;

		internal SPList(SPWeb web, XElement data)
		{
			this.web = web;
			this.data = data;
		}

		public SPFolder RootFolder
		{
			get { return new SPFolder((string)data.Attribute("name")); }
		}

		public SPListTemplateType BaseTemplate
		{
			get { return (SPListTemplateType)(int)data.Attribute("template"); }
		}

		public SPFieldCollection Fields
		{
			get { return new SPFieldCollection(data); }
		}

		// AddListItems is granted to the users whose ids the list's "adders" names
		public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
		{
			SPUser user = web.CurrentUser;
			// Any other mask gives false here, whereas SharePoint checks the user's actual rights
			// for each permission.
			return permissionMask == SPBasePermissions.AddListItems && user != null && SPFarm.Split(data, "adders").Contains(user.ID.ToString());
		}

		public string DefaultViewUrl
		{
			get { return web.ServerRelativeUrl + "/" + RootUrl + "AllItems.aspx"; }
		}

		string RootUrl
		{
			get { return "Lists/" + RootFolder.Name + "/"; }
		}

		public Dictionary<PAGETYPE, SPForm> Forms
		{
			get
			{
				Dictionary<PAGETYPE, SPForm> forms = new Dictionary<PAGETYPE, SPForm>();
				forms[PAGETYPE.PAGE_NEWFORM] = new SPForm(RootUrl + "NewForm.aspx");
				forms[PAGETYPE.PAGE_EDITFORM] = new SPForm(RootUrl + "EditForm.aspx");
				return forms;
			}
		}

		public SPViewCollection Views
		{
			get { return new SPViewCollection(data); }
		}

		// the root folder's items and folders
		public SPListItemCollection Items
		{
			get { return Collect(RootEntries); }
		}

		IEnumerable<XElement> RootEntries
		{
			get { return data.Elements().Where(e => e.Name == "item" || e.Name == "folder"); }
		}

		// a Recursive view's items from every folder, else the root folder's; no folders
		public SPListItemCollection GetItems(SPView view)
		{
			return Select(view.Scope == SPViewScope.Recursive ? data.Descendants("item") : data.Elements("item"), view.Query, view.RowLimit);
		}

		public SPListItemCollection GetItems(SPQuery query)
		{
			return Select(RootEntries, query.Query, query.RowLimit);
		}

		// the items in the order of the query's OrderBy, at most rowLimit of them (0: all)
		SPListItemCollection Select(IEnumerable<XElement> items, string query, uint rowLimit)
		{
			XElement orderBy = XElement.Parse("<Query>" + query + "</Query>").Descendants("OrderBy").Elements("FieldRef").FirstOrDefault();
			if (orderBy != null)
			{
				string field = XmlConvert.EncodeLocalName((string)orderBy.Attribute("Name"));
				if (string.Equals((string)orderBy.Attribute("Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase))
				{
					// Values are sorted as text, so "10" comes before "9", unlike SharePoint,
					// which sorts numbers and dates by the field's type.
					items = items.OrderByDescending(i => (string)i.Attribute(field));
				}
				else
				{
					items = items.OrderBy(i => (string)i.Attribute(field));
				}
			}
			if (rowLimit > 0)
			{
				items = items.Take((int)rowLimit);
			}
			return Collect(items);
		}

		SPListItemCollection Collect(IEnumerable<XElement> items)
		{
			SPListItemCollection collection = new SPListItemCollection();
			foreach (XElement item in items)
			{
				collection.Add(new SPListItem(this, item));
			}
			return collection;
		}
	}

	public class SPFolder
	{
		internal SPFolder(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	public class SPForm
	{
		internal SPForm(string url)
		{
			Url = url;
		}

		public string Url { get; private set; }
	}

	public class SPField
	{
		XElement data;

		internal SPField(XElement data)
		{
			this.data = data;
		}

		public SPFieldType Type
		{
			get { return (SPFieldType)Enum.Parse(typeof(SPFieldType), (string)data.Attribute("type")); }
		}
	}

	public class SPFieldCollection
	{
		XElement list;

		internal SPFieldCollection(XElement list)
		{
			this.list = list;
		}

		public bool ContainsField(string fieldName)
		{
			return Find(fieldName) != null;
		}

		public SPField this[string strDisplayName]
		{
			get
			{
				XElement field = Find(strDisplayName);
				if (field == null)
				{
					throw new ArgumentException("Field '" + strDisplayName + "' does not exist.");
				}
				return new SPField(field);
			}
		}

		XElement Find(string name)
		{
			return list.Elements("field").FirstOrDefault(f => (string)f.Attribute("name") == name);
		}
	}

	public class SPViewCollection
	{
		XElement list;

		internal SPViewCollection(XElement list)
		{
			this.list = list;
		}

		public SPView this[string strViewName]
		{
			get
			{
				XElement view = list.Elements("view").FirstOrDefault(v => (string)v.Attribute("name") == strViewName);
				if (view == null)
				{
					throw new ArgumentException("View '" + strViewName + "' does not exist.");
				}
				return new SPView(view);
			}
		}
	}

	// a <view>: its CAML query is its content, its fields a "a;b" attribute
	public class SPView
	{
		XElement data;

		internal SPView(XElement data)
		{
			this.data = data;
			ViewFields = new SPViewFieldCollection(SPFarm.Split(data, "fields"));
		}

		public string Query
		{
			get { return string.Concat(data.Elements()); }
		}

		public uint RowLimit
		{
			get { return (uint?)data.Attribute("rowlimit") ?? 0; }
		}

		public SPViewScope Scope
		{
			get { return (SPViewScope)Enum.Parse(typeof(SPViewScope), (string)data.Attribute("scope") ?? "Default"); }
		}

		public SPViewFieldCollection ViewFields { get; private set; }

		public void Update()
		{
			data.SetAttributeValue("fields", string.Join(";", ViewFields));
			SPFarm.Local.Save();
		}
	}

	public class SPViewFieldCollection : List<string>
	{
		internal SPViewFieldCollection(IEnumerable<string> fields) : base(fields)
		{
		}
	}

	public class SPQuery
	{
		public string Query { get; set; }

		public uint RowLimit { get; set; }
	}

	public class SPListItemCollection : List<SPListItem>
	{
	}

	public class SPListItem
	{
		SPList list;
		XElement data;

		internal SPListItem(SPList list, XElement data)
		{
			this.list = list;
			this.data = data;
		}

		public int ID
		{
			get { return (int)data.Attribute("ID"); }
		}

		public string Title
		{
			get { return (string)data.Attribute("Title"); }
		}

		public string Name
		{
			get { return Title; }
		}

		public SPFolder Folder
		{
			get { return data.Name == "folder" ? new SPFolder(Title) : null; }
		}

		public SPFieldCollection Fields
		{
			get { return list.Fields; }
		}

		// the value as text, a Boolean field's as bool; null where the item has none
		public object this[string fieldName]
		{
			get
			{
				// A field the item does not hold gives null here, unlike SharePoint, whose indexer
				// throws ArgumentException for a field that does not exist.
				string value = (string)data.Attribute(XmlConvert.EncodeLocalName(fieldName));
				if (value != null && Fields.ContainsField(fieldName) && Fields[fieldName].Type == SPFieldType.Boolean)
				{
					return XmlConvert.ToBoolean(value);
				}
				return value;
			}
		}
	}

	// "url, description"
	public class SPFieldUrlValue
	{
		public SPFieldUrlValue(string fieldValue)
		{
			int comma = fieldValue.IndexOf(", ");
			Url = comma < 0 ? fieldValue : fieldValue.Substring(0, comma);
			Description = comma < 0 ? fieldValue : fieldValue.Substring(comma + 2);
		}

		public string Url { get; private set; }

		public string Description { get; private set; }
	}

	public class SPFieldUserValue
	{
		string name;

		internal SPFieldUserValue(int id, string name)
		{
			LookupId = id;
			this.name = name;
			User = SPFarm.Local.Principal("id", id.ToString());
		}

		public int LookupId { get; private set; }

		// the person or domain group with that id; null for a SharePoint group
		public SPUser User { get; private set; }

		public override string ToString()
		{
			return LookupId + ";#" + name;
		}
	}

	// "id;#name;#id;#name..."
	public class SPFieldUserValueCollection : List<SPFieldUserValue>
	{
		public SPFieldUserValueCollection(SPWeb web, string fieldValue)
		{
			string[] parts = fieldValue.Split(new string[] { ";#" }, StringSplitOptions.None);
			for (int i = 0; i + 1 < parts.Length; i += 2)
			{
				Add(new SPFieldUserValue(int.Parse(parts[i]), parts[i + 1]));
			}
		}
	}
}
