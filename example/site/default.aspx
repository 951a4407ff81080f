<%@ Page Language="C#" %>
<%@ Register TagPrefix="WebPartPages" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="PeopleDirectory" Namespace="BraleTo.SharePoint.PeopleDirectory.WebParts" Assembly="BraleTo.SharePoint.PeopleDirectory" %>
<%-- The example site's web part page: the People Directory's two web parts as a site owner places them; ?ToolPaneView=2 opens the tool pane of each. --%>
<script runat="server">
    /// <summary>Shows the tool pane when the page is opened with ToolPaneView=2.</summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        this.ToolPaneHolder.Visible = this.Request.QueryString["ToolPaneView"] == "2";
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>People Directory</title>
</head>
<body>
    <form id="aspnetForm" runat="server">
        <table width="100%" cellpadding="0" cellspacing="0">
            <tr>
                <td valign="top" id="WebPartZone">
                    <div class="ms-WPBody">
                        <PeopleDirectory:PeopleDirectorySearchFilters ID="SearchFilters" runat="server" Title="People Directory Search Filters" ManagaePeople="Contoso Owners" />
                    </div>
                    <div class="ms-WPBody">
                        <PeopleDirectory:PeopleDirectorySearchResults ID="SearchResults" runat="server" Title="People Directory Search Results" />
                    </div>
                </td>
                <asp:PlaceHolder ID="ToolPaneHolder" runat="server" Visible="false">
                <td valign="top" width="280" class="ms-ToolPaneOuter">
                    <WebPartPages:ToolPane ID="FiltersToolPane" runat="server" WebPartId="SearchFilters" />
                    <WebPartPages:ToolPane ID="ResultsToolPane" runat="server" WebPartId="SearchResults" />
                </td>
                </asp:PlaceHolder>
            </tr>
        </table>
    </form>
</body>
</html>
