<%@ Page Language="C#" %>
<%@ Assembly Name="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.WebControls" %>
<%-- The example site's picker page (the host's stand-in for SharePoint's _layouts/Picker.aspx): shows the picker dialog an entity editor's Browse link asks for. --%>
<script runat="server">
    /// <summary>Adds the picker dialog named by the query string (PickerDialogType, MultiSelect, EditorId).</summary>
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        this.DialogHolder.Controls.Add(PickerDialog.FromQueryString(this.Request.QueryString));
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Select People</title>
</head>
<body>
    <form id="pickerForm" runat="server">
        <asp:PlaceHolder ID="DialogHolder" runat="server" />
    </form>
</body>
</html>
