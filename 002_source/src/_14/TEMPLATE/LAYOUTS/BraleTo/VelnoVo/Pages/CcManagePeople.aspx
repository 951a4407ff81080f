<%@ Assembly Name="BraleTo.SharePoint.PeopleDirectory" %>
<%@ Page Language="C#" MasterPageFile="~/_layouts/application.master" Inherits="BraleTo.SharePoint.PeopleDirectory.CcManagePeople, BraleTo.SharePoint.PeopleDirectory" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="PeopleDirectory" Namespace="BraleTo.SharePoint.PeopleDirectory.Controls" Assembly="BraleTo.SharePoint.PeopleDirectory" %>

<asp:Content ID="PageTitle" ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">
    <asp:Literal runat="server" Text="<%$ Resources:VelnoVo, ManagePeople %>" />
</asp:Content>

<asp:Content ID="PageTitleInTitleArea" ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">
    <asp:Literal runat="server" Text="<%$ Resources:VelnoVo, ManagePeople %>" />
</asp:Content>

<asp:Content ID="PageDescription" ContentPlaceHolderID="PlaceHolderPageDescription" runat="server">
    <asp:Label ID="lblPageDescription" runat="server" Text="<%$ Resources:VelnoVo, ManagePeoplePage_HeadingDescription %>" />
</asp:Content>

<asp:Content ID="Main" ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <asp:Label ID="lblExceptionHandlingText" runat="server" CssClass="ms-error" Visible="false" />
    <table class="ms-propertysheet" cellspacing="0" cellpadding="4">
        <tr>
            <td class="ms-sectionheader" valign="top">
                <h3><asp:Literal runat="server" Text="<%$ Resources:VelnoVo, ManagePeople_SelectDataSource_Heading %>" /></h3>
                <asp:Literal runat="server" Text="<%$ Resources:VelnoVo, ManagePeople_SelectDataSource_Description %>" />
            </td>
            <td valign="top">
                <asp:Literal runat="server" Text="<%$ Resources:VelnoVo, ManagePeople_SelectDataSource_Title %>" /><br />
                <asp:RadioButtonList ID="rblDataSource" runat="server" AutoPostBack="true" OnSelectedIndexChanged="rblDataSource_SelectedIndexChanged">
                    <asp:ListItem Value="0" Selected="True" Text="<%$ Resources:VelnoVo, CreateViewPage_DataSource_Profile %>" />
                    <asp:ListItem Value="1" Text="<%$ Resources:VelnoVo, CreateViewPage_DataSource_List %>" />
                </asp:RadioButtonList>
            </td>
        </tr>
        <tr>
            <td class="ms-sectionheader" valign="top">
                <h3><asp:Literal runat="server" Text="<%$ Resources:VelnoVo, ManagePeople_EnterPeople_Heading1 %>" /></h3>
                <asp:Literal runat="server" Text="<%$ Resources:VelnoVo, ManagePeople_EnterPeople_Description1 %>" />
            </td>
            <td valign="top">
                <PeopleDirectory:CustomEntityEditor ID="entityPickerCustom" runat="server" MultiSelect="true" />
                <asp:TextBox ID="txtManagePeople" runat="server" TextMode="MultiLine" Rows="3" Columns="40" Visible="false" ToolTip="<%$ Resources:VelnoVo, ManagePeople_EnterPeople_Description %>" />
                <asp:Label ID="lblEmptyUsers" runat="server" CssClass="ms-error" /><br />
                <asp:Button ID="btnManagePeople" runat="server" Text="<%$ Resources:VelnoVo, ManagePeople_AddButton_Text %>" OnClick="btnManagePeople_Click" CausesValidation="false" />
            </td>
        </tr>
        <tr>
            <td class="ms-sectionheader" valign="top">
                <h3><asp:Literal runat="server" Text="<%$ Resources:VelnoVo, ManagePeople_List_Heading %>" /></h3>
                <asp:Literal runat="server" Text="<%$ Resources:VelnoVo, ManagePeople_List_Description %>" />
            </td>
            <td valign="top">
                <asp:Button ID="btnRemoveTop" runat="server" Text="<%$ Resources:VelnoVo, ManagePeople_RemoveButton_Text %>" OnClick="btnUnhidePeople_Click" CausesValidation="false" />
                <SharePoint:SPGridView ID="gvManagePeople" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="20">
                    <Columns>
                        <asp:TemplateField>
                            <ItemTemplate>
                                <asp:CheckBox ID="chkColumn" runat="server" />
                            </ItemTemplate>
                        </asp:TemplateField>
                    </Columns>
                </SharePoint:SPGridView>
                <SharePoint:SPGridViewPager ID="gvManagePeoplePager" runat="server" GridViewId="gvManagePeople" OnClickPrevious="spGridPagerClickPrevious" OnClickNext="spGridPagerClickNext" />
                <asp:Button ID="btnRemoveBottom" runat="server" Text="<%$ Resources:VelnoVo, ManagePeople_RemoveButton_Text %>" OnClick="btnUnhidePeople_Click" CausesValidation="false" />
            </td>
        </tr>
        <tr>
            <td></td>
            <td>
                <asp:Button ID="btnCancel" runat="server" Text="<%$ Resources:VelnoVo, ManagePeoplePage_CancelButtonText %>" OnClick="btnCancel_Click" CausesValidation="false" />
            </td>
        </tr>
    </table>
</asp:Content>
