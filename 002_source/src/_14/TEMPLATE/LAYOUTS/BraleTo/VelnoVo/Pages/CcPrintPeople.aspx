<%@ Assembly Name="BraleTo.SharePoint.PeopleDirectory" %>
<%@ Page Language="C#" Inherits="BraleTo.SharePoint.PeopleDirectory.CcPrintPeople, BraleTo.SharePoint.PeopleDirectory" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title><asp:Literal runat="server" Text="<%$ Resources:VelnoVo, WebPart_Filter_PrintMenu_Title %>" /></title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Button ID="btnprint" runat="server" Text="<%$ Resources:VelnoVo, WebPart_Filter_PrintMenu_Title %>" OnClientClick="window.print(); return false;" />
        <SharePoint:SPGridView ID="grvPrintPeople" runat="server" AutoGenerateColumns="false" />
        <div id="divCardView" runat="server"></div>
    </form>
</body>
</html>
