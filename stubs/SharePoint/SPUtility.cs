// Stand-in for SharePoint's object model (Microsoft.SharePoint.dll): SPUtility's look-up of a domain
// group's members, over the <user> elements of the farm's data file.
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.Utilities
{
	public enum SPPrincipalType
	{
		User = 1,
		SecurityGroup = 4
	}

	public class SPPrincipalInfo
	{
		internal SPPrincipalInfo(SPUser user)
		{
			LoginName = user.LoginName;
			DisplayName = user.Name;
			PrincipalType = user.IsDomainGroup ? SPPrincipalType.SecurityGroup : SPPrincipalType.User;
		}

		public string LoginName { get; private set; }

		public string DisplayName { get; private set; }

		public SPPrincipalType PrincipalType { get; private set; }
	}

	public static class SPUtility
	{
		// the members of the domain group with that login, at most maxCount of them
		public static SPPrincipalInfo[] GetPrincipalsInGroup(SPWeb web, string input, int maxCount, out bool reachedMaxCount)
		{
			SPUser group = SPFarm.Local.Principal("login", input);
			List<SPPrincipalInfo> members = new List<SPPrincipalInfo>();
			foreach (string login in group.Members)
			{
				members.Add(new SPPrincipalInfo(SPFarm.Local.Principal("login", login)));
			}
			reachedMaxCount = members.Count > maxCount;
			return members.Take(maxCount).ToArray();
		}
	}
}
