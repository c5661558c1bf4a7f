<%@ Page Language="C#" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="dalsa" Namespace="DalsaBex" Assembly="DalsaBex" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Quick Links</title></head>
<body>
<form runat="server">
<SharePoint:WebPartZone ID="Zone" runat="server">
	<dalsa:JalleTra ID="QuickLinks" runat="server" Title="Quick Links" ListName="Quick Links" />
</SharePoint:WebPartZone>
</form>
</body>
</html>
