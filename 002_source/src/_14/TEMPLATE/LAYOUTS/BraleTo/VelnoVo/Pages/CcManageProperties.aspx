<%@ Assembly Name="BraleTo.SharePoint.PeopleDirectory" %>
<%@ Page Language="C#" MasterPageFile="~/_layouts/application.master" Inherits="BraleTo.SharePoint.PeopleDirectory.Pages.CCManageProperties, BraleTo.SharePoint.PeopleDirectory" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>

<asp:Content ID="PageTitle" ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">
    <asp:Literal runat="server" Text="<%$ Resources:VelnoVo, ManagePropertiesPage_Heading %>" />
</asp:Content>

<asp:Content ID="PageHead" ContentPlaceHolderID="PlaceHolderAdditionalPageHead" runat="server">
    <SharePoint:ScriptLink Name="BraleTo/VelnoVo/VelnoVoScript.js" runat="server" />
</asp:Content>

<asp:Content ID="PageTitleInTitleArea" ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">
    <asp:Literal runat="server" Text="<%$ Resources:VelnoVo, ManagePropertiesPage_Heading %>" />
</asp:Content>

<asp:Content ID="PageDescription" ContentPlaceHolderID="PlaceHolderPageDescription" runat="server">
    <asp:Literal runat="server" Text="<%$ Resources:VelnoVo, ManagePropertiesPage_HeadingDescription %>" />
</asp:Content>

<asp:Content ID="Main" ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <asp:Label ID="lblExceptionHandlingText" runat="server" CssClass="ms-error" Visible="false" />
    <table class="ms-propertysheet" cellspacing="0" cellpadding="4">
        <tr>
            <td class="ms-sectionheader" valign="top">
                <h3><asp:Literal runat="server" Text="<%$ Resources:VelnoVo, ManageProperties_PropertyName_Heading %>" /></h3>
                <asp:Literal ID="litEnterPeopleDescription" runat="server" Text="<%$ Resources:VelnoVo, ManageProperties_PropertyName_Description %>" />
            </td>
            <td valign="top">
                <asp:Label runat="server" AssociatedControlID="txtPropertyName" Text="<%$ Resources:VelnoVo, ManageProperties_PropertyName_Title %>" /><br />
                <asp:TextBox ID="txtPropertyName" runat="server" />
            </td>
        </tr>
        <tr>
            <td class="ms-sectionheader" valign="top">
                <h3><asp:Literal runat="server" Text="<%$ Resources:VelnoVo, ManageProperties_PropertyDisplayName_Heading %>" /></h3>
                <asp:Literal runat="server" Text="<%$ Resources:VelnoVo, ManageProperties_PropertyDisplayName_Description %>" />
            </td>
            <td valign="top">
                <asp:Label runat="server" AssociatedControlID="txtDisplayName" Text="<%$ Resources:VelnoVo, ManageProperties_DisplayName_Title %>" /><br />
                <asp:TextBox ID="txtDisplayName" runat="server" />
            </td>
        </tr>
        <tr>
            <td class="ms-sectionheader" valign="top">
                <h3><asp:Literal runat="server" Text="<%$ Resources:VelnoVo, ManageProperties_IsMultiValued_Heading %>" /></h3>
                <asp:Literal runat="server" Text="<%$ Resources:VelnoVo, ManageProperties_IsMultiValued_Description %>" />
            </td>
            <td valign="top">
                <asp:CheckBox ID="chkIsMultiValued" runat="server" Text="<%$ Resources:VelnoVo, ManageProperties_IsMultiValued_ChekBox_Title %>" />
            </td>
        </tr>
        <tr>
            <td></td>
            <td>
                <asp:Button ID="btnAddProperty" runat="server" Text="<%$ Resources:VelnoVo, ManageProperties_AddButtonText %>" OnClick="btnAddProperty_Click" />
            </td>
        </tr>
        <tr>
            <td class="ms-sectionheader" valign="top">
                <h3><asp:Literal runat="server" Text="<%$ Resources:VelnoVo, ManagePropertiesPage_List_Heading %>" /></h3>
                <asp:Literal runat="server" Text="<%$ Resources:VelnoVo, ManagePropertiesPage_List_Description %>" />
            </td>
            <td valign="top">
                <asp:Button ID="btnRemoveTop" runat="server" Text="<%$ Resources:VelnoVo, ManagePropertiesPage_RemoveButton_Text %>" OnClick="btnRemove_Click" />
                <SharePoint:SPGridView ID="gvManageProperties" runat="server" AutoGenerateColumns="false">
                    <Columns>
                        <asp:TemplateField>
                            <ItemTemplate>
                                <asp:CheckBox ID="chkColumn" runat="server" />
                            </ItemTemplate>
                        </asp:TemplateField>
                        <asp:BoundField DataField="PropertyName" HeaderText="<%$ Resources:VelnoVo, ManageProperties_Grid_PropertyName_Head %>" />
                        <asp:BoundField DataField="DisplayName" HeaderText="<%$ Resources:VelnoVo, ManageProperties_Grid_DisplayName_Head %>" />
                        <asp:BoundField DataField="IsMultiValued" HeaderText="<%$ Resources:VelnoVo, ManageProperties_Grid_IsMultiValued_Head %>" />
                    </Columns>
                    <EmptyDataTemplate>
                        <asp:Label ID="lblEmptyProperties" runat="server" Text="<%$ Resources:VelnoVo, ManagePropertiesPage_List_EmptyText %>" />
                    </EmptyDataTemplate>
                </SharePoint:SPGridView>
                <asp:Button ID="btnRemoveBottom" runat="server" Text="<%$ Resources:VelnoVo, ManagePropertiesPage_RemoveButton_Text %>" OnClick="btnRemove_Click" />
            </td>
        </tr>
        <tr>
            <td></td>
            <td>
                <asp:Button ID="btnCancel" runat="server" Text="<%$ Resources:VelnoVo, ManagePropertiesPage_CancelButtonText %>" OnClick="btnCancel_Click" />
            </td>
        </tr>
    </table>
</asp:Content>
