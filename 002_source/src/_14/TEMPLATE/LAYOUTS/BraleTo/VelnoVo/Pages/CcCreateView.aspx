<%@ Page Language="C#" Inherits="BraleTo.SharePoint.PeopleDirectory.CcCreateView, BraleTo.SharePoint.PeopleDirectory" MasterPageFile="~/_layouts/application.master" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>

<asp:Content ContentPlaceHolderID="PlaceHolderAdditionalPageHead" runat="server">
    <SharePoint:CssLink ID="CreateView_OwsCssLink" runat="server" />
    <SharePoint:ScriptLink Name="BraleTo/VelnoVo/VelnoVoScript.js" runat="server" />
    <asp:Literal ID="literal" runat="server" />
</asp:Content>

<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">
    <asp:Literal ID="Literal1" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Heading%>" />
</asp:Content>

<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">
    <asp:Literal ID="Literal2" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Heading%>" />
</asp:Content>

<asp:Content ContentPlaceHolderID="PlaceHolderPageDescription" runat="server">
    <asp:Label ID="lblPageDescription" runat="server"><asp:Literal ID="HeadingDescription" runat="server" /></asp:Label>
</asp:Content>

<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <table class="ms-propertysheet" width="100%" cellspacing="0" cellpadding="4">
        <tr>
            <td id="TDPageHeading" runat="server" colspan="2">
                <asp:Label ID="lblExceptionHandlingText" runat="server" ForeColor="Red" Visible="false" />
            </td>
        </tr>
        <tr>
            <td colspan="2" align="right">
                <asp:Button ID="btnTopSubmit" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Button_Ok%>" OnClick="btnSubmit_Click" />
                <asp:Button ID="btnTopDelete" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Button_Delete%>" OnClick="btnDelete_Click" />
                <asp:Button ID="btnTopCancel" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Button_Cancel%>" OnClick="btnCancel_Click" />
            </td>
        </tr>

        <%-- View name and default view --%>
        <tr>
            <td valign="top">
                <h3><asp:Literal ID="Literal3" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_ViewName%>" /></h3>
                <asp:Literal ID="Literal4" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_ViewNameDescription%>" />
                <p><asp:Literal ID="Literal6" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_DefaultViewCannotChangeText%>" /></p>
            </td>
            <td valign="top">
                <asp:Literal ID="Literal5" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_ViewName%>" />:<br />
                <asp:TextBox ID="txtViewName" runat="server" MaxLength="255" Width="300px" /><br />
                <asp:CheckBox ID="chbDefaultView" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_DefaultViewText%>" />
                <asp:Literal ID="litDefaultView" runat="server" Visible="false" Text="<%$Resources:VelnoVo,CreateViewPage_DefaultViewText%>" />
            </td>
        </tr>

        <%-- Data source --%>
        <tr>
            <td valign="top">
                <h3><asp:Literal ID="Literal7" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_DataSource_Heading%>" /></h3>
                <asp:Literal ID="Literal8" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_DataSource_Description%>" />
            </td>
            <td valign="top">
                <asp:RadioButtonList ID="rbDataSource" runat="server" AutoPostBack="true" OnSelectedIndexChanged="rbDataSource_ChechedChanged">
                    <asp:ListItem Value="UserProfile" Selected="True" Text="<%$Resources:VelnoVo,CreateViewPage_DataSource_Profile%>" />
                    <asp:ListItem Value="SharePointList" Text="<%$Resources:VelnoVo,CreateViewPage_DataSource_List%>" />
                </asp:RadioButtonList>
                <asp:TextBox ID="txtUserInfoListUrl" runat="server" Width="300px" Enabled="false" AutoPostBack="true" OnTextChanged="txtUserInfoListUrl_TextChanged" />
                <input type="image" id="btnListPicker" runat="server" disabled="disabled" src="/_layouts/images/browse.gif" alt="Select List" />
            </td>
        </tr>

        <%-- View type --%>
        <tr>
            <td valign="top">
                <h3><asp:Literal ID="Literal9" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_ViewType_Heading%>" /></h3>
                <asp:Literal ID="Literal11" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_ViewType_Description%>" />
            </td>
            <td valign="top">
                <asp:RadioButtonList ID="rBListViewType" runat="server">
                    <asp:ListItem Value="CardView" Selected="True" Text="<%$Resources:VelnoVo,CreateViewPage_ViewType_CardView%>" />
                    <asp:ListItem Value="ListView" Text="<%$Resources:VelnoVo,CreateViewPage_ViewType_ListView%>" />
                </asp:RadioButtonList>
            </td>
        </tr>

        <%-- Displayed columns --%>
        <tr>
            <td valign="top">
                <h3><asp:Literal ID="Literal12" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_ColumnNames_Title%>" /></h3>
                <asp:Literal ID="Literal13" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_ColumnNames_Description%>" />
                <p><a id="aManageProperties" runat="server"><asp:Literal ID="Literal14" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_ManageProperties%>" /></a></p>
            </td>
            <td valign="top">
                <table cellspacing="0" cellpadding="2">
                    <tr>
                        <td><asp:Literal ID="Literal15" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Select_Source_Message%>" /></td>
                        <td></td>
                        <td><asp:Literal ID="Literal16" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Select_Destination_Message%>" /></td>
                        <td></td>
                    </tr>
                    <tr>
                        <td><asp:ListBox ID="listBoxDisplaySource" runat="server" SelectionMode="Multiple" Rows="10" Width="200px" /></td>
                        <td valign="middle">
                            <asp:Button ID="AddDisplayColumnButton" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Add_Column_Text%>" Width="80px" /><br />
                            <asp:Button ID="RemoveDisplayColumnButton" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Remove_Column_Text%>" Width="80px" />
                        </td>
                        <td><asp:ListBox ID="listBoxDisplayDestination" runat="server" SelectionMode="Multiple" Rows="10" Width="200px" /></td>
                        <td valign="middle">
                            <asp:Button ID="UpButtonDisplay" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Move_Column_Up%>" Width="80px" /><br />
                            <asp:Button ID="DownButtonDisplay" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Move_Column_Down%>" Width="80px" />
                        </td>
                    </tr>
                </table>
                <input type="hidden" id="hdnSelectedColumns" runat="server" />
                <input type="hidden" id="hdnExcludeSort" runat="server" />
            </td>
        </tr>

        <%-- Filters --%>
        <tr>
            <td valign="top">
                <h3><asp:Literal ID="Literal17" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Filter_Title%>" /></h3>
                <asp:Literal ID="Literal18" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Filter_Description%>" />
            </td>
            <td valign="top">
                <table cellspacing="0" cellpadding="2">
                    <tr>
                        <td><asp:Literal ID="Literal19" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Filter_Source_Message%>" /></td>
                        <td></td>
                        <td><asp:Literal ID="Literal20" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Filter_Destination_Message%>" /></td>
                        <td></td>
                    </tr>
                    <tr>
                        <td><asp:ListBox ID="listBoxFilterSource" runat="server" SelectionMode="Multiple" Rows="10" Width="200px" /></td>
                        <td valign="middle">
                            <asp:Button ID="AddButtonFilter" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Add_Filter_Text%>" Width="80px" /><br />
                            <asp:Button ID="RemoveButtonFilter" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Remove_Filter_Text%>" Width="80px" />
                        </td>
                        <td><asp:ListBox ID="listBoxFilterDestination" runat="server" SelectionMode="Multiple" Rows="10" Width="200px" /></td>
                        <td valign="middle">
                            <asp:Button ID="UpButtonFilter" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Move_Column_Up%>" Width="80px" /><br />
                            <asp:Button ID="DownButtonFilter" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Move_Column_Down%>" Width="80px" />
                        </td>
                    </tr>
                </table>
                <input type="hidden" id="hdnSelectedFilters" runat="server" />
            </td>
        </tr>

        <%-- Search filter type --%>
        <tr>
            <td valign="top">
                <h3><asp:Literal ID="Literal21" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_SearchFilterType_Heading%>" /></h3>
                <asp:Literal ID="Literal22" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_SearchFilterType_Description%>" />
            </td>
            <td valign="top">
                <asp:RadioButtonList ID="rbSearchFilterType" runat="server">
                    <asp:ListItem Value="List" Selected="True" Text="<%$Resources:VelnoVo,CreateViewPage_SearchFilterType_List%>" />
                    <asp:ListItem Value="FreeText" Text="<%$Resources:VelnoVo,CreateViewPage_SearchFilterType_FreeText%>" />
                </asp:RadioButtonList>
            </td>
        </tr>

        <%-- Sort --%>
        <tr>
            <td valign="top">
                <h3><asp:Literal ID="Literal23" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Sort_Heading%>" /></h3>
                <asp:Literal ID="Literal24" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Sort_Description%>" />
            </td>
            <td valign="top">
                <asp:DropDownList ID="sortDropDownList" runat="server" Width="200px" />
                <input type="hidden" id="hdnSortField" runat="server" />
                <br />
                <asp:Literal ID="Literal25" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Sort_Order%>" />:
                <asp:RadioButtonList ID="rbSortOrder" runat="server" RepeatDirection="Horizontal">
                    <asp:ListItem Value="1" Selected="True" Text="<%$Resources:VelnoVo,Enum_SortOrder_Ascend%>" />
                    <asp:ListItem Value="2" Text="<%$Resources:VelnoVo,Enum_SortOrder_Descend%>" />
                </asp:RadioButtonList>
            </td>
        </tr>

        <%-- Page size --%>
        <tr>
            <td valign="top">
                <h3><asp:Literal ID="Literal26" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_PageSize_Heading%>" /></h3>
                <asp:Literal ID="Literal27" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_PageSize_Description%>" />
            </td>
            <td valign="top">
                <asp:TextBox ID="txtbxPageSize" runat="server" Text="10" MaxLength="4" Width="60px" />
            </td>
        </tr>

        <%-- Online presence --%>
        <tr>
            <td valign="top">
                <h3><asp:Literal ID="Literal28" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_OnlinePresence_Title%>" /></h3>
                <asp:Literal ID="Literal29" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_OnlinePresence_Description%>" />
            </td>
            <td valign="top">
                <asp:CheckBox ID="cbOnlinePresence" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_OnlinePresence_Display%>" />
            </td>
        </tr>

        <%-- Profile picture --%>
        <tr>
            <td valign="top">
                <h3><asp:Literal ID="Literal30" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_ProfilePicture_Heading%>" /></h3>
                <asp:Literal ID="Literal31" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_ProfilePicture_Description%>" />
            </td>
            <td valign="top">
                <asp:CheckBox ID="chbImage" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_ProfilePicture_Title%>" /><br />
                <asp:Literal ID="Literal32" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_ProfilePicture_ImageWidth%>" />:
                <asp:TextBox ID="txtImageWidth" runat="server" Text="50" MaxLength="3" Width="60px" /> px (40 - 100)
            </td>
        </tr>

        <%-- MySite link --%>
        <tr>
            <td valign="top">
                <h3><asp:Literal ID="litMySiteLinkTitle" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_MySiteLink_Title%>" /></h3>
                <asp:Literal ID="liMySiteLinkDescription" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_MySiteLink_Description%>" />
            </td>
            <td valign="top">
                <asp:CheckBox ID="cbMySiteLink" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_MySiteLink_Display%>" />
            </td>
        </tr>

        <%-- Controls the code-behind declares but never reads: kept, not shown --%>
        <asp:PlaceHolder runat="server" Visible="false">
            <asp:Literal ID="Literal33" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_PeopleCard_Heading%>" />
            <asp:Literal ID="Literal34" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_PeopleCard_Description%>" />
            <asp:Literal ID="Literal35" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_PeopleCard_Title%>" />
            <asp:RadioButton ID="rbPeopleCardYes" runat="server" GroupName="PeopleCard" Text="<%$Resources:VelnoVo,Constants_String_Yes%>" />
            <asp:Literal ID="Literal36" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_ProfilePicture_ImageWidth%>" />
            <asp:TextBox ID="tbxPeopleCardWidth" runat="server" />
            <asp:DropDownList ID="ddlPeopleCardWidthUnit" runat="server" />
            <asp:Literal ID="Literal52" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_PeopleCard_No_Description%>" />
            <asp:RadioButton ID="rbPeopleCardNo" runat="server" GroupName="PeopleCard" Text="<%$Resources:VelnoVo,Constants_String_No%>" />
            <asp:Literal ID="Literal53" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_ProfilePicture_PictureDimension%>" />
            <asp:Literal ID="Literal54" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_ProfilePicture_Align%>" />
            <asp:DropDownList ID="ddlLevel" runat="server" />
            <asp:RadioButton ID="rbPersonalView" runat="server" GroupName="ViewAudience" />
            <asp:RadioButton ID="rbPublicView" runat="server" GroupName="ViewAudience" />
            <a id="hLinkToUserProfile" runat="server"></a>
        </asp:PlaceHolder>

        <tr>
            <td colspan="2" align="right">
                <asp:Button ID="btnBottomSubmit" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Button_Ok%>" OnClick="btnSubmit_Click" />
                <asp:Button ID="btnBottomDelete" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Button_Delete%>" OnClick="btnDelete_Click" />
                <asp:Button ID="btnBottomCancel" runat="server" Text="<%$Resources:VelnoVo,CreateViewPage_Button_Cancel%>" OnClick="btnCancel_Click" />
            </td>
        </tr>
    </table>
</asp:Content>
