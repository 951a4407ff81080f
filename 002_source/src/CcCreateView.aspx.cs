/*
 * Backs a SharePoint layouts page where a user creates, edits or deletes a saved people-search
 * view: its name, default flag, filter and display columns, sort, page size, image and presence
 * options, and whether data comes from user profiles or a SharePoint list. On the first request it
 * ensures the backing lists exist and then either loads a stored view (when the view id in the
 * query string is zero or more) or fills the form with default fields. Client script moves items
 * between the source and destination list boxes and records the choices in four hidden inputs. On
 * postback those hidden inputs are the source of truth from which the list boxes and sort dropdown
 * are rebuilt. Submit turns the form into a dictionary of column-name and string pairs for
 * SearchView.CreateView and then redirects back to a checked Source URL.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using System.Globalization;
using System.Text;
using System.Data.SqlClient;
using Microsoft.SharePoint.WebControls; 
using BraleTo.SharePoint.PeopleDirectory.Common;
using BraleTo.SharePoint.Diagnostics;

namespace BraleTo.SharePoint.PeopleDirectory
{
    /// <summary>
    /// Fields below are bound to controls of the same ID in the page markup; the list boxes, sort
    /// dropdown and hidden inputs are the ones this code reads and rebuilds on every postback.
    /// </summary>
    public class CcCreateView : Microsoft.SharePoint.WebControls.LayoutsPageBase
    {
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.WebControls.Literal literal;
        protected Microsoft.SharePoint.WebControls.CssLink CreateView_OwsCssLink;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.Label lblExceptionHandlingText;
        protected System.Web.UI.HtmlControls.HtmlTableCell TDPageHeading;
        protected System.Web.UI.WebControls.Literal Literal1;
        protected System.Web.UI.WebControls.Literal HeadingDescription;
        protected System.Web.UI.WebControls.Literal Literal2;
        protected System.Web.UI.WebControls.Button btnTopDelete;
        protected System.Web.UI.WebControls.Button btnTopSubmit;
        protected System.Web.UI.WebControls.Button AddButtonFilter;
        protected System.Web.UI.WebControls.Button RemoveButtonFilter;
        protected System.Web.UI.WebControls.Button btnTopCancel;
        protected System.Web.UI.WebControls.Literal Literal3;
        protected System.Web.UI.WebControls.Literal Literal4;
        protected System.Web.UI.WebControls.Literal Literal5;
        protected System.Web.UI.WebControls.TextBox txtViewName;
        protected System.Web.UI.WebControls.CheckBox chbDefaultView;
        protected System.Web.UI.WebControls.Literal Literal6;
        protected System.Web.UI.WebControls.Literal Literal7;
        protected System.Web.UI.WebControls.Literal Literal8;
        protected System.Web.UI.WebControls.Literal Literal9;
        protected System.Web.UI.WebControls.RadioButtonList rBListViewType;
        protected System.Web.UI.WebControls.RadioButtonList rbSortOrder;
        protected System.Web.UI.HtmlControls.HtmlAnchor hLinkToUserProfile;
        protected System.Web.UI.WebControls.Literal Literal11;
        protected System.Web.UI.WebControls.Literal Literal12;
        protected System.Web.UI.WebControls.Literal Literal13;
        protected System.Web.UI.WebControls.Literal Literal14;
        protected System.Web.UI.WebControls.Literal Literal15;
        protected System.Web.UI.WebControls.Literal Literal16;
        protected System.Web.UI.WebControls.Literal Literal17;
        protected System.Web.UI.WebControls.Literal Literal18;
        protected System.Web.UI.WebControls.Literal Literal19;
        protected System.Web.UI.WebControls.DropDownList ddlLevel;
        protected System.Web.UI.WebControls.Literal Literal20;
        protected System.Web.UI.WebControls.Literal Literal54;
        protected System.Web.UI.WebControls.Literal Literal21;
        protected System.Web.UI.WebControls.RadioButton rbPeopleCardYes;
        protected System.Web.UI.WebControls.Literal Literal53;
        protected System.Web.UI.WebControls.TextBox tbxPeopleCardWidth;
        protected System.Web.UI.WebControls.DropDownList ddlPeopleCardWidthUnit;
        protected System.Web.UI.WebControls.RadioButton rbPeopleCardNo;
        protected System.Web.UI.WebControls.Literal Literal52;
        protected System.Web.UI.WebControls.Literal Literal22;
        protected System.Web.UI.WebControls.Literal Literal23;
        protected System.Web.UI.WebControls.Literal Literal24;
        protected System.Web.UI.WebControls.Literal Literal25;
        protected System.Web.UI.WebControls.CheckBox cbOnlinePresence;
        protected System.Web.UI.WebControls.Literal Literal26;
        protected System.Web.UI.WebControls.Literal Literal27;
        protected System.Web.UI.WebControls.Literal Literal28;
        protected System.Web.UI.WebControls.Literal Literal29;
        protected System.Web.UI.WebControls.Literal Literal30;
        protected System.Web.UI.WebControls.CheckBox chbImage;
        protected System.Web.UI.WebControls.Literal Literal31;
        protected System.Web.UI.WebControls.Literal Literal32;
        protected System.Web.UI.WebControls.Literal Literal33;
        protected System.Web.UI.WebControls.Literal Literal34;
        protected System.Web.UI.WebControls.RadioButton rbPersonalView;
        protected System.Web.UI.WebControls.Literal Literal35;
        protected System.Web.UI.WebControls.Literal Literal36;
        protected System.Web.UI.WebControls.RadioButton rbPublicView;
        protected System.Web.UI.WebControls.Button btnBottomDelete;
        protected System.Web.UI.WebControls.Button btnBottomSubmit;
        protected System.Web.UI.WebControls.Button btnBottomCancel;
        protected System.Web.UI.WebControls.Button AddDisplayColumnButton;
        protected System.Web.UI.WebControls.Button RemoveDisplayColumnButton;
        protected System.Web.UI.WebControls.Button UpButtonDisplay;
        protected System.Web.UI.WebControls.Button DownButtonDisplay;
        protected System.Web.UI.WebControls.DropDownList sortDropDownList;
        protected System.Web.UI.WebControls.TextBox txtbxPageSize;
        /// <summary>
        /// Filled with display-column candidates by either FillDisplayColumnsSourceDdl overload;
        /// items chosen as display columns are moved out of it into listBoxDisplayDestination.
        /// </summary>
        protected System.Web.UI.WebControls.ListBox listBoxDisplaySource;
        protected System.Web.UI.WebControls.ListBox listBoxDisplayDestination;
        /// <summary>
        /// Filled with filter candidates by the FillFilterSourceDdl overloads; these leave out
        /// fields already listed by default in the destination and fields that are multivalued or
        /// excluded from sorting.
        /// </summary>
        protected System.Web.UI.WebControls.ListBox listBoxFilterSource;
        protected System.Web.UI.WebControls.ListBox listBoxFilterDestination;
        protected System.Web.UI.WebControls.Button UpButtonFilter;
        protected System.Web.UI.WebControls.Button DownButtonFilter;
        /// <summary>
        /// Holds the chosen filter field names joined by ';', kept current by the client filter
        /// scripts and read back by ApplyClientSideChanges and by AddItemToCreateViewList when
        /// saving.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdnSelectedFilters;
        /// <summary>
        /// Holds the chosen display column names joined by ';', written by
        /// FillDisplayColumnsDestinationDdl and GetDisplayFields and kept current by the client
        /// scripts; its value is stored as the view's display fields.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdnSelectedColumns;
        /// <summary>
        /// Holds the sort field chosen in sortDropDownList, updated client-side by
        /// SortSelectionChange, so the selection can be restored after the dropdown is rebuilt on
        /// postback.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdnSortField;
        /// <summary>
        /// Holds the names of fields that may be displayed but not sorted, joined by
        /// Constants.DelimiterDisplayFields; set by the source-fill methods and consulted before
        /// adding a field to the sort dropdown.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdnExcludeSort;
        protected System.Web.UI.WebControls.TextBox txtImageWidth;
        protected System.Web.UI.WebControls.Literal litDefaultView;
        protected System.Web.UI.WebControls.RadioButtonList rbSearchFilterType;
        protected System.Web.UI.WebControls.Literal litMySiteLinkTitle;
        protected System.Web.UI.WebControls.Literal liMySiteLinkDescription;
        protected System.Web.UI.WebControls.CheckBox cbMySiteLink;
        protected System.Web.UI.WebControls.Label lblPageDescription;
        protected System.Web.UI.HtmlControls.HtmlAnchor aManageProperties;
        protected System.Web.UI.WebControls.TextBox txtUserInfoListUrl;
        protected System.Web.UI.HtmlControls.HtmlInputImage btnListPicker;
        /// <summary>
        /// Index 0 selects user profiles and index 1 a SharePoint list; the list-based fill methods
        /// cast SelectedIndex straight to UserDataSource, so the item order must match that enum.
        /// </summary>
        protected System.Web.UI.WebControls.RadioButtonList rbDataSource;

        /// <summary>
        /// Lazily parses the view id from the query string and caches it; callers treat any value
        /// of zero or more as edit mode and -1 as create mode.
        /// </summary>
        public int QueryStringViewId
        {
            get
            {
                // The -999 sentinel means the query string has not been read yet, so the parse
                // runs at most once per request unless the setter overwrites the cache.
                if (_qsViewId == -999)
                {
                    if (Page.Request.QueryString[Constants.QsViewId] != null)
                    {
                        // The result is whatever Utilities.ConvertStringToInt makes of the raw
                        // text; it is not checked for range here.
                        _qsViewId = Utilities.ConvertStringToInt(Page.Request.QueryString[Constants.QsViewId]);
                    }
                    else
                    {
                        // An absent key becomes -1, so btnCancel_Click and
                        // RedirectToCallingPage(int) append no view id in create mode.
                        _qsViewId = -1;
                    }
                }
                return _qsViewId;
            }
            set
            {
                _qsViewId = value;
            }
        }

        /// <summary>
        /// Starts at the sentinel -999 that QueryStringViewId checks to decide whether to read the
        /// query string.
        /// </summary>
        private int _qsViewId = -999;

        /// <summary>
        /// Runs on every request: it sets up the data-source choice, fills the form on the first
        /// request or rebuilds it from the hidden inputs on postback, then wires the client script
        /// handlers and default button and focus. Any exception not handled inside is traced and
        /// its message shown in lblExceptionHandlingText.
        /// </summary>
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // The error label is hidden first so a message only shows when something in this
                // request sets it again.
                lblExceptionHandlingText.Visible = false;
                bool mossInstalled = Utilities.IsMossInstalled;
                try
                {
                    // When Utilities.IsMossInstalled is false the user-profile option is disabled
                    // and the list source is forced, leaving the list URL as a plain editable text
                    // box without the picker button.
                    if (!mossInstalled)
                    {
                        rbDataSource.Items[0].Enabled = false;
                        rbDataSource.SelectedIndex = 1;
                        txtUserInfoListUrl.Enabled = true;
                        btnListPicker.Visible = false;
                        txtUserInfoListUrl.ReadOnly = false;
                    }
                    else
                    {
                        // With profiles available the picker button is shown and its script
                        // registered; the URL box itself is only made editable here through a
                        // readOnly attribute.
                        txtUserInfoListUrl.Attributes.Add("readOnly", "false");
                        btnListPicker.Visible = true;
                        ConfigureListPicker();
                    }
                }
                catch (Exception ex)
                {
                    rbDataSource.Items[0].Enabled = false;
                    rbDataSource.SelectedIndex = 1;
                    TraceProvider.WriteTrace(ex, GetType());
                    lblExceptionHandlingText.Visible = true;
                    lblExceptionHandlingText.Text = ex.Message;
                }
                if (!IsPostBack)
                {
                    // Both backing lists must exist before any view or field is read; if either
                    // step fails, submit and delete are hidden and the method returns before
                    // SetAttributes, so no client handlers are wired for this response.
                    try
                    {
                        SearchView.EnsureList();
                        FieldCollection.EnsureList();
                        CreateListPicker();
                    }
                    catch (Exception ex)
                    {
                        lblExceptionHandlingText.Visible = true;
                        lblExceptionHandlingText.Text = ex.Message;
                        HideDeleteButtons();
                        HideSubmitButtons();
                        TraceProvider.WriteTrace(ex, GetType());
                        return;
                    }
                    // Edit mode: the form is loaded from the stored view, then submit is hidden
                    // without modify permission and delete without delete permission.
                    if (QueryStringViewId >= 0)
                    {
                        HeadingDescription.Text = (string)HttpContext.GetGlobalResourceObject(
                                                        "VelnoVo", "ModifyViewPage_HeadingDescription",
                                                        CultureInfo.CurrentCulture);
                        FillFormForEditMode();
                        if (!UserPermissionVerifier.CheckModifyItemPermission())
                        {
                            HideSubmitButtons();
                        }
                        if (!UserPermissionVerifier.CheckDeleteListItemPermission())
                        {
                            HideDeleteButtons();
                        }
                    }
                    else
                    {
                        HeadingDescription.Text = (string)HttpContext.GetGlobalResourceObject(
                                                        "VelnoVo", "CreateViewPage_HeadingDescription",
                                                        CultureInfo.CurrentCulture);
                        // Create mode fills each source before its destination because
                        // FillDisplayColumnsDestinationDdl moves default columns out of the source
                        // list and reads the hdnExcludeSort value the source fill has just
                        // written.
                        FillFilterSourceDdl();
                        FillFilterDestinationDdl();
                        FillDisplayColumnsSourceDdl();
                        FillDisplayColumnsDestinationDdl();
                        // A view that has not been saved yet cannot be deleted, and without add
                        // permission it cannot be submitted either.
                        HideDeleteButtons();
                        if (!UserPermissionVerifier.CheckAddListItemPermission())
                        {
                            HideSubmitButtons();
                        }
                    }
                }
                else
                {
                    // On postback the client-side moves between list boxes exist only in the
                    // hidden inputs, so the boxes are rebuilt from them before any click handler
                    // reads them.
                    ApplyClientSideChanges();
                }
                SetAttributes();
                SetLinkToManagePropertiesPage();
                // Enter in the form submits through the top submit button and the view name gets
                // initial focus; both are set on the master page's form.
                Page.Master.Page.Form.DefaultButton = btnTopSubmit.UniqueID;
                Page.Master.Page.Form.DefaultFocus = txtViewName.UniqueID;
            }
            catch (Exception ex)
            {
                lblExceptionHandlingText.Visible = true;
                lblExceptionHandlingText.Text = ex.Message;
                TraceProvider.WriteTrace(ex, GetType());
            }
        }

        /// <summary>
        /// Registers SharePoint's PickerTreeDialog.js so the list picker button's client handler
        /// can open the picker dialog.
        /// </summary>
        private void ConfigureListPicker()
        {
            Microsoft.SharePoint.WebControls.ScriptLink.Register(Page, "PickerTreeDialog.js", true);
        }

        /// <summary>
        /// Builds the picker button's onclick call to mso_launchListSmtPicker with the URL text
        /// box's client id, the current web URL, a site-collection URL and this page's ClientID. It
        /// is called only on the first request.
        /// </summary>
        private void CreateListPicker()
        {
            txtUserInfoListUrl.ToolTip = "Select List";
            String SiteCollectionWebUrl = String.Empty;
            string RootWebUrl = SPContext.Current.Site.RootWeb.ServerRelativeUrl;
            // A root web whose server-relative URL is "/" uses its own URL directly; otherwise the
            // base URL is derived by Utilities.GetBaseUrl from the current web's encoded relative
            // and absolute URLs.
            if (RootWebUrl != "/")
            {
                SiteCollectionWebUrl = Utilities.GetBaseUrl(
                    SPHttpUtility.EcmaScriptStringLiteralEncode(SPContext.Current.Web.ServerRelativeUrl),
                     SPHttpUtility.EcmaScriptStringLiteralEncode(SPContext.Current.Web.Url));
            }
            else
            {
                SiteCollectionWebUrl = SPContext.Current.Site.RootWeb.Url;
            }
            // The text box id and the web URL are passed through EcmaScriptStringLiteralEncode so
            // they can sit inside the single-quoted JavaScript string arguments.
            btnListPicker.Attributes.Add("onClick",
            "mso_launchListSmtPicker( '" + SPHttpUtility.EcmaScriptStringLiteralEncode(txtUserInfoListUrl.ClientID) + "', '"
            + SPHttpUtility.EcmaScriptStringLiteralEncode(SPContext.Current.Web.Url) + "', '" + SiteCollectionWebUrl + "', '" + ClientID + "');");
        }

        /// <summary>
        /// Hides both delete buttons, top and bottom, which always appear as a pair.
        /// </summary>
        private void HideDeleteButtons()
        {
            btnBottomDelete.Visible = false;
            btnTopDelete.Visible = false;
        }

        /// <summary>
        /// Hides both submit buttons so the form can still be viewed but not saved.
        /// </summary>
        private void HideSubmitButtons()
        {
            btnBottomSubmit.Visible = false;
            btnTopSubmit.Visible = false;
        }

        /// <summary>
        /// Rebuilds the filter and display list boxes on postback from the hidden inputs the client
        /// script maintained. Each source box is refilled from the current data source first, then
        /// the chosen items are moved across, and finally the sort dropdown selection is restored
        /// from hdnSortField.
        /// </summary>
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        private void ApplyClientSideChanges()
        {
            // A non-empty list URL means the filter candidates come from that SharePoint list;
            // otherwise they come from the profile fields.
            if (!String.IsNullOrEmpty(txtUserInfoListUrl.Text))
            {
                FillFilterSourceDdl(txtUserInfoListUrl.Text);
            }
            else
            {
                FillFilterSourceDdl();
            }
            // The hidden value is split on ';' and the escape token is turned back into ';' in
            // each part, so a field name containing a semicolon survives the split; names are
            // lowercased for a case-insensitive match.
            if (!String.IsNullOrEmpty(hdnSelectedFilters.Value))
            {
                List<string> selectedFilters = new List<string>(hdnSelectedFilters.Value.Split(";".ToCharArray()));
                for (int i = 0; i < selectedFilters.Count; i++)
                {
                    selectedFilters[i] = selectedFilters[i].Replace("!@#EscapeQM#@!", ";").ToLowerInvariant();
                }
                string selectedFilterFields = Constants.PropertyNameFirstName.ToLowerInvariant() + ";" + Constants.PropertyNameLastName.ToLowerInvariant();
                // The destination is reset to the default filters and matching items are moved
                // from the source, so the rebuilt order follows the source box rather than the
                // order held in the hidden input.
                FillFilterDestinationDdl();
                for (int j = 0; (j < listBoxFilterSource.Items.Count) && (listBoxFilterSource.Items.Count > 0); j++)
                {
                    ListItem item = listBoxFilterSource.Items[j];
                    if (selectedFilters.Contains(item.Value.ToLowerInvariant()))
                    {
                        listBoxFilterSource.Items.Remove(item);
                        listBoxFilterDestination.Items.Add(item);
                        selectedFilterFields = selectedFilterFields + ";" + item.Value;
                        // Moving an item out shifts the next one into index j, so j is stepped
                        // back. With source [a, b, c] and a and b selected: j=0 moves a and
                        // becomes -1, the loop brings it back to 0, b is now at index 0 and is
                        // moved too, and then c is checked.
                        j--;
                    }
                }
            }
            // Display candidates follow the same data-source rule as the filter candidates above.
            if (!String.IsNullOrEmpty(txtUserInfoListUrl.Text))
            {
                FillDisplayColumnsSourceDdl(txtUserInfoListUrl.Text);
            }
            else
            {
                FillDisplayColumnsSourceDdl();
            }
            // Display columns are only rebuilt when something was chosen and there are candidates;
            // unlike the filters, the destination starts empty rather than with the defaults.
            if (!String.IsNullOrEmpty(hdnSelectedColumns.Value) && listBoxDisplaySource.Items.Count > 0)
            {
                List<string> selectedDisplayFields = new List<string>(hdnSelectedColumns.Value.Split(";".ToCharArray()));
                for (int i = 0; i < selectedDisplayFields.Count; i++)
                {
                    selectedDisplayFields[i] = selectedDisplayFields[i].Replace("!@#EscapeQM#@!", ";").ToLowerInvariant();
                }
                int j = 0;
                listBoxDisplayDestination.Items.Clear();
                // The exclude list and each candidate name are wrapped in the delimiter so only
                // whole names match. For example, a field whose name is part of a longer excluded
                // name is not treated as excluded.
                string displayFieldsExcludeSort = Constants.DelimiterDisplayFields + hdnExcludeSort.Value.ToLowerInvariant() + Constants.DelimiterDisplayFields;
                for (; j < listBoxDisplaySource.Items.Count; j++)
                {
                    ListItem item = listBoxDisplaySource.Items[j];
                    if (selectedDisplayFields.Contains(item.Value.ToLowerInvariant()))
                    {
                        listBoxDisplaySource.Items.Remove(item);
                        listBoxDisplayDestination.Items.Add(item);
                        // The FindByValue check stops a column already present in the sort
                        // dropdown from being added a second time.
                        if (!displayFieldsExcludeSort.Contains(Constants.DelimiterDisplayFields + item.Value.ToLowerInvariant() + Constants.DelimiterDisplayFields) && sortDropDownList.Items.FindByValue(item.Value) == null)
                        {
                            sortDropDownList.Items.Add(item);
                        }
                        // Same index step-back as in the filter loop, because Remove shifts the
                        // remaining items down by one.
                        j--;
                    }
                }
            }
            // The saved sort choice is applied only when display columns exist and a non-blank
            // sort field was posted.
            if (!String.IsNullOrEmpty(hdnSelectedColumns.Value) && !String.IsNullOrEmpty(hdnSortField.Value.Trim()))
            {
                sortDropDownList.SelectedValue = hdnSortField.Value;
            }
        }

        /// <summary>
        /// Wires each button and the dropdown to client functions, passing the client ids of the
        /// boxes and hidden inputs that each one reads or updates. It runs on every request that
        /// gets past the list setup, so the handlers are present after postbacks too.
        /// </summary>
        private void SetAttributes()
        {
            // The add and remove handlers return the script's result, so a false return cancels
            // the postback and the move happens only in the browser.
            AddButtonFilter.Attributes.Add("onclick", "return AddItemToFilterDestination('" + listBoxFilterSource.ClientID +
                                                        "','" + listBoxFilterDestination.ClientID + "','" + hdnSelectedFilters.ClientID + "');");
            RemoveButtonFilter.Attributes.Add("onclick", "return RemoveItemFromFilterDestination('" + listBoxFilterSource.ClientID + "','" +
                                                         listBoxFilterDestination.ClientID + "','" + hdnSelectedFilters.ClientID + "');");
            // The up and down handlers pass the number of default fields as their third argument
            // and end with return false, so reordering never posts back.
            UpButtonFilter.Attributes.Add("onclick", "MoveItemUp('" + listBoxFilterDestination.ClientID + "','" + hdnSelectedFilters.ClientID +
                                                        "','" + Constants.DefaultFilterFields.Count + "'); return false;");
            DownButtonFilter.Attributes.Add("onclick", "MoveItemDown('" + listBoxFilterDestination.ClientID + "','" + hdnSelectedFilters.ClientID +
                                                        "','" + Constants.DefaultFilterFields.Count + "'); return false;");
            UpButtonDisplay.Attributes.Add("onclick", "MoveItemUp('" + listBoxDisplayDestination.ClientID + "','" + hdnSelectedColumns.ClientID +
                                                        "','" + Constants.DefaultDisplayFields.Count + "'); return false;");
            DownButtonDisplay.Attributes.Add("onclick", "MoveItemDown('" + listBoxDisplayDestination.ClientID + "','" + hdnSelectedColumns.ClientID +
                                                        "','" + Constants.DefaultDisplayFields.Count + "'); return false;");
            // Adding a display column also needs the sort dropdown, the sort hidden input and the
            // exclude list, so the script can offer the new column for sorting unless it is
            // excluded.
            AddDisplayColumnButton.Attributes.Add("onclick", "return AddItemToDisplayDestination('" + listBoxDisplaySource.ClientID +
                                                        "','" + listBoxDisplayDestination.ClientID + "','" + sortDropDownList.ClientID + "','" +
                                                        hdnSelectedColumns.ClientID + "','" + hdnSortField.ClientID + "','" + hdnExcludeSort.ClientID + "');");
            RemoveDisplayColumnButton.Attributes.Add("onclick", "return RemoveItemFromDisplayDestination('" + listBoxDisplaySource.ClientID +
                                                        "','" + listBoxDisplayDestination.ClientID + "','" + sortDropDownList.ClientID +
                                                        "','" + hdnSelectedColumns.ClientID + "','" + hdnSortField.ClientID + "');");
            sortDropDownList.Attributes.Add("onchange", "return SortSelectionChange(this, '" + hdnSortField.ClientID + "');");
            // Both submit buttons run validateControls on the name, default flag, display columns,
            // image width and page size; a false result stops the submit before it reaches
            // btnSubmit_Click.
            btnBottomSubmit.Attributes.Add("onclick", "return validateControls('" + txtViewName.ClientID + "','" + chbDefaultView.ClientID +
                                                        "','" + listBoxDisplayDestination.ClientID + "','" + txtImageWidth.ClientID + "','" + txtbxPageSize.ClientID + "');");
            btnTopSubmit.Attributes.Add("onclick", "return validateControls('" + txtViewName.ClientID + "','" + chbDefaultView.ClientID +
                                                        "','" + listBoxDisplayDestination.ClientID + "','" + txtImageWidth.ClientID + "','" + txtbxPageSize.ClientID + "');");
            btnTopDelete.Attributes.Add("onclick", "return ConfirmForDelete();");
            btnBottomDelete.Attributes.Add("onclick", "return ConfirmForDelete();");
            // Enables or disables the image width box in the browser as the image checkbox
            // changes, and focuses the box when it is checked.
            chbImage.Attributes.Add("onclick", "document.getElementById('" + txtImageWidth.ClientID + "').disabled = !this.checked; if(this.checked) document.getElementById('" + txtImageWidth.ClientID + "').focus();");
        }

       /// <summary>
       /// Loads the stored view named by the query string id into every control, then fills the
       /// source boxes and moves the stored filter and display fields across. A non-numeric id
       /// makes int.Parse throw; the catch below shows that message instead of the form.
       /// </summary>
       [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
       [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        private void FillFormForEditMode()
        {
            try
            {
                string queryStringViewId = Request.QueryString[Constants.QsViewId];
                string viewName;
                FieldCollection defaultFilters;
                FieldCollection defaultDisplayFields;
                // The default field sets are chosen from the data-source selection as it stands on
                // entry, before the view's own data source is applied further down.
                defaultFilters = rbDataSource.SelectedIndex == 0 ? Constants.DefaultFilterFields : Constants.DefaultFilterFieldsListData;
                defaultDisplayFields = rbDataSource.SelectedIndex == 0 ? Constants.DefaultDisplayFields : Constants.DefaultDisplayFieldsListData;
                SearchView viewItem = new SearchView(int.Parse(queryStringViewId, CultureInfo.InvariantCulture));

                // An Id of -1 on the loaded view is treated as not found.
                if (viewItem != null && viewItem.Id != -1)
                {
                    viewName = viewItem.Name;
                    // Saving replaces Constants.InvalidChar with Constants.ReplacingChar, so this
                    // reverses that swap for display.
                    if (viewName.IndexOf(Constants.ReplacingChar, StringComparison.Ordinal) != -1)
                    {
                        viewName = viewName.Replace(Constants.ReplacingChar, Constants.InvalidChar);
                    }
                    txtViewName.Text = viewName;
                    // The loaded name is kept in view state so btnSubmit_Click can skip the
                    // duplicate check when the view is saved under its own name again.
                    if (ViewState["ViewName"] != null)
                    {
                        ViewState["ViewName"] = viewName;
                    }
                    else
                    {
                        ViewState.Add("ViewName", viewName);
                    }
                    // For the default view the checkbox is hidden, the literal is shown instead
                    // and both delete buttons are hidden, so the default view cannot be deleted or
                    // un-defaulted from this page.
                    chbDefaultView.Checked = viewItem.IsDefaultView;
                    litDefaultView.Visible = viewItem.IsDefaultView;
                    chbDefaultView.Visible = !viewItem.IsDefaultView;
                    btnTopDelete.Visible = !viewItem.IsDefaultView;
                    btnBottomDelete.Visible = !viewItem.IsDefaultView;
                    // A ViewType of None leaves the radio list at its markup default.
                    if (viewItem.ViewType != SearchResultViewType.None)
                    {
                        rBListViewType.SelectedValue = viewItem.ViewType.ToString();
                    }
                    cbOnlinePresence.Checked = viewItem.ShowOnlinePresence;
                    // The image width box is enabled only when the profile image is shown,
                    // matching the client toggle wired in SetAttributes.
                    if (viewItem.ShowMySiteImage)
                    {
                        chbImage.Checked = true;
                        txtImageWidth.Enabled = true;
                    }
                    else
                    {
                        chbImage.Checked = false;
                        txtImageWidth.Enabled = false;
                    }
                    txtImageWidth.Text = viewItem.ImageDimension.ToString(CultureInfo.InvariantCulture); 

                    //Setting the UserDataSourceType
                    if (viewItem.DataSource.Equals(UserDataSource.UserProfile))
                    {
                        rbDataSource.SelectedIndex = 0; //UserProfile
                        txtUserInfoListUrl.Enabled = false;
                        btnListPicker.Disabled = true;
                        FillDisplayColumnsSourceDdl();
                        FillFilterSourceDdl();
                    }
                    else
                    {
                        // For list data the stored list URL is trimmed into the text box and used
                        // to fetch the list's candidate fields.
                        rbDataSource.SelectedIndex = 1; //SharePointList
                        txtUserInfoListUrl.Enabled = true;
                        btnListPicker.Disabled = false;
                        if (viewItem.UserInfoListUrl != null)
                        {
                            txtUserInfoListUrl.Text = viewItem.UserInfoListUrl.Trim();
                        }
                        FillDisplayColumnsSourceDdl(viewItem.UserInfoListUrl.Trim());
                        FillFilterSourceDdl(viewItem.UserInfoListUrl.Trim());
                    }
                    // Display fields go before filters; GetDisplayFields also fills the sort
                    // dropdown and restores the sort field and order.
                    GetDisplayFields(defaultDisplayFields, viewItem);
                    GetFilters(defaultFilters, viewItem);
                    txtbxPageSize.Text = viewItem.PageSize.ToString(CultureInfo.InvariantCulture);
                    cbMySiteLink.Checked = viewItem.ShowMySiteLink;
                    // A filter type of List selects the first option; every other type selects the
                    // second.
                    if (viewItem.FilterType == SearchFilterType.List)
                    {
                        rbSearchFilterType.SelectedIndex = 0;
                    }
                    else
                    {
                        rbSearchFilterType.SelectedIndex = 1;
                    }
                }
                else
                {
                    // When no view is found, a startup alert is registered and the form keeps its
                    // markup defaults.
                    var checkComponentMessage = "ViewPage_ViewNotFound";
                    Page.ClientScript.RegisterStartupScript(Page.GetType(), "CheckForDupliateViewName", "<script language=javascript>alert('" + checkComponentMessage + "');</script>");
                }
            }
            catch (Exception ex)
            {
                lblExceptionHandlingText.Visible = true;
                lblExceptionHandlingText.Text = ex.Message;
                TraceProvider.WriteTrace(ex, GetType());
            }
        }

        /// <summary>
        /// Fills the display candidates from the profile's indexed fields and rebuilds
        /// hdnExcludeSort. Values are lowercased names, and display text gets "**" for multivalued
        /// or sort-excluded fields and "*" for default display columns. When there are no fields at
        /// all, every display control is disabled.
        /// </summary>
        private void FillDisplayColumnsSourceDdl()
        {
            FieldCollection profileIndexedFields = FieldCollection.GetProfileIndexedFields();
            listBoxDisplaySource.Items.Clear();
            string displayFieldsExcludeSort = String.Empty;
            // The exclude list starts with every DefaultSortExcludeFields name joined by the
            // delimiter; multivalued fields are appended inside the loop below.
            foreach (Field field in Constants.DefaultSortExcludeFields)
            {
                if (String.IsNullOrEmpty(displayFieldsExcludeSort))
                {
                    displayFieldsExcludeSort = field.Name;
                }
                else
                {
                    displayFieldsExcludeSort = displayFieldsExcludeSort + Constants.DelimiterDisplayFields + field.Name;
                }
            }
            if (profileIndexedFields != null)
            {
                foreach (Field field in profileIndexedFields)
                {
                    // The "**" test is applied before the "*" test, so a field that is both a
                    // default column and multivalued shows only "**".
                    if (field.IsMultivalued || Constants.DefaultSortExcludeFields.Contains(field.Name))
                    {
                        listBoxDisplaySource.Items.Add(new ListItem(field.DisplayName + "**",
                            field.Name.ToLowerInvariant()));
                    }
                    else
                        if (Constants.DefaultDisplayFields.Contains(field.Name))
                        {
                            listBoxDisplaySource.Items.Add(new ListItem(field.DisplayName + "*",
                                field.Name.ToLowerInvariant()));
                        }
                        else
                        {
                            listBoxDisplaySource.Items.Add(new ListItem(field.DisplayName,
                                field.Name.ToLowerInvariant()));
                        }
                    // Multivalued fields cannot be sorted on, so they are added to the exclude
                    // list. With exclude fields [X] and multivalued M, the value becomes X, the
                    // delimiter, then M.
                    if (field.IsMultivalued)
                    {
                        if (String.IsNullOrEmpty(displayFieldsExcludeSort))
                        {
                            displayFieldsExcludeSort = field.Name;
                        }
                        else
                        {
                            displayFieldsExcludeSort = displayFieldsExcludeSort + Constants.DelimiterDisplayFields + field.Name;
                        }
                    }
                }
            }
            listBoxDisplaySource.SelectionMode = ListSelectionMode.Multiple;
            // The client AddItemToDisplayDestination script and the destination fill both read
            // this value to decide which columns may be offered for sorting.
            hdnExcludeSort.Value = displayFieldsExcludeSort;
            if (profileIndexedFields.Count == 0)
            {
                listBoxDisplaySource.Enabled = false;
                listBoxDisplayDestination.Enabled = false;
                AddDisplayColumnButton.Enabled = false;
                RemoveDisplayColumnButton.Enabled = false;
                UpButtonDisplay.Enabled = false;
                DownButtonDisplay.Enabled = false;
            }
        }

        /// <summary>
        /// List-data version of the display fill: candidates come from
        /// FieldCollection.GetAllIndexedFields for the chosen data source and list URL.
        /// Sort-excluded fields are left out of the box entirely, values keep their original case,
        /// and the controls are not disabled when the list has no fields.
        /// </summary>
        private void FillDisplayColumnsSourceDdl(string strUserInfoListUrl)
        {
            UserDataSource userDataSourceType = (UserDataSource)rbDataSource.SelectedIndex;
            FieldCollection userInfoListIndexedFields = FieldCollection.GetAllIndexedFields(userDataSourceType, true, strUserInfoListUrl);
            listBoxDisplaySource.Items.Clear();
            bool isSpListData = true;
            string displayFieldsExcludeSort = String.Empty;
            foreach (Field field in Constants.DefaultSortExcludeFields)
            {
                if (String.IsNullOrEmpty(displayFieldsExcludeSort))
                {
                    displayFieldsExcludeSort = field.Name;
                }
                else
                {
                    displayFieldsExcludeSort = displayFieldsExcludeSort + Constants.DelimiterDisplayFields + field.Name;
                }
            }
            if (userInfoListIndexedFields != null)
            {
                foreach (Field field in userInfoListIndexedFields)
                {
                    // isSpListData is worked out again for each field, so only the current field's
                    // exclude status decides whether it is listed.
                    if (Constants.DefaultSortExcludeFields.Contains(field.Name))
                    {
                        isSpListData = false;
                    }
                    else
                    {
                        isSpListData = true;
                    }
                    if (isSpListData)
                    {
                        // The same "**" and "*" markers as the profile version, except that
                        // sort-excluded fields never reach this point.
                        if (field.IsMultivalued)
                        {
                            listBoxDisplaySource.Items.Add(new ListItem(field.DisplayName + "**",
                             field.Name));
                        }
                        else
                            if (Constants.DefaultDisplayFields.Contains(field.Name))
                            {
                                listBoxDisplaySource.Items.Add(new ListItem(field.DisplayName + "*",
                                    field.Name));
                            }
                            else
                            {
                                listBoxDisplaySource.Items.Add(new ListItem(field.DisplayName,
                                    field.Name));
                            }
                        // Only multivalued fields are appended here, because the sort-excluded
                        // names were already put in the exclude list before the loop.
                        if (field.IsMultivalued)
                        {
                            if (String.IsNullOrEmpty(displayFieldsExcludeSort))
                            {
                                displayFieldsExcludeSort = field.Name;
                            }
                            else
                            {
                                displayFieldsExcludeSort = displayFieldsExcludeSort + Constants.DelimiterDisplayFields + field.Name;
                            }
                        }
                    }
                }
            }
            listBoxDisplaySource.SelectionMode = ListSelectionMode.Multiple;
            hdnExcludeSort.Value = displayFieldsExcludeSort;
        }

        /// <summary>
        /// Moves every source item whose value is in Constants.DefaultDisplayFields into the
        /// destination, adds each movable one to the sort dropdown, and writes the moved names to
        /// hdnSelectedColumns. It must run after a source fill so hdnExcludeSort is current;
        /// callers that rebuild from scratch clear the sort dropdown first.
        /// </summary>
        private void FillDisplayColumnsDestinationDdl()
        {
            listBoxDisplayDestination.Items.Clear();
            string displayFields = String.Empty;
            int i = 0;
            string displayFieldsExcludeSort = Constants.DelimiterDisplayFields + hdnExcludeSort.Value.ToLowerInvariant() + Constants.DelimiterDisplayFields;
            for (; i < listBoxDisplaySource.Items.Count; i++)
            {
                ListItem item = listBoxDisplaySource.Items[i];
                if (Constants.DefaultDisplayFields.Contains(item.Value))
                {
                    listBoxDisplaySource.Items.Remove(item);
                    listBoxDisplayDestination.Items.Add(item);
                    // Same whole-name delimiter match as in ApplyClientSideChanges, so an excluded
                    // column is displayed but not offered for sorting.
                    if (!displayFieldsExcludeSort.Contains(Constants.DelimiterDisplayFields + item.Value.ToLowerInvariant() + Constants.DelimiterDisplayFields))
                    {
                        sortDropDownList.Items.Add(item);
                    }
                    // The names are joined with ';' in source order. For example, a source of a,
                    // b, c where a and c are defaults gives "a;c".
                    displayFields = String.IsNullOrEmpty(displayFields) ? item.Value : displayFields + ";" + item.Value;
                    // Steps back because the removed item's successor has moved into index i.
                    i--;
                }
            }
            hdnSelectedColumns.Value = displayFields;
            listBoxDisplayDestination.SelectionMode = ListSelectionMode.Multiple;
        }

        /// <summary>
        /// Resets the filter destination to Constants.DefaultFilterFields, marking each with "*";
        /// it leaves hdnSelectedFilters alone, so callers that need the hidden value to match set
        /// it themselves.
        /// </summary>
        private void FillFilterDestinationDdl()
        {
            listBoxFilterDestination.Items.Clear();
            foreach (Field defaultFilter in Constants.DefaultFilterFields)
            {
                listBoxFilterDestination.Items.Add(new ListItem(defaultFilter.DisplayName + "*", defaultFilter.Name));
            }
            listBoxFilterDestination.SelectionMode = ListSelectionMode.Multiple;
        }

        /// <summary>
        /// Fills the filter candidates from the profile's indexed fields, leaving out the default
        /// filters (already in the destination), multivalued fields and sort-excluded fields; when
        /// there are no fields, every filter control is disabled.
        /// </summary>
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        private void FillFilterSourceDdl()
        {
            listBoxFilterSource.Items.Clear();
            FieldCollection profileIndexedFields = FieldCollection.GetProfileIndexedFields();
            // profileIndexedFields is used without a null check, so a null result throws and the
            // caller's catch shows the message.
            for (int i = 0; i < profileIndexedFields.Count; i++)
            {
                bool isSpListData = true;
                if (Constants.DefaultFilterFields.Contains(profileIndexedFields[i].Name) || profileIndexedFields[i].IsMultivalued || Constants.DefaultSortExcludeFields.Contains(profileIndexedFields[i].Name))
                {
                    isSpListData = false;
                }
                if (isSpListData)
                {
                    listBoxFilterSource.Items.Add(new ListItem(profileIndexedFields[i].DisplayName, profileIndexedFields[i].Name));
                }
            }
            listBoxFilterSource.SelectionMode = ListSelectionMode.Multiple;
            if (profileIndexedFields.Count == 0)
            {
                listBoxFilterSource.Enabled = false;
                listBoxFilterDestination.Enabled = false;
                AddButtonFilter.Enabled = false;
                RemoveButtonFilter.Enabled = false;
                UpButtonFilter.Enabled = false;
                DownButtonFilter.Enabled = false;
            }
        }

        /// <summary>
        /// List-data version of the filter fill: it uses FieldCollection.GetIndexedFields rather
        /// than GetAllIndexedFields, leaves out DefaultFilterFieldsListData in place of the profile
        /// defaults, and does not disable the controls when nothing is found.
        /// </summary>
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        private void FillFilterSourceDdl(string strUserInfoListUrl)
        {
            UserDataSource userDataSourceType = (UserDataSource)rbDataSource.SelectedIndex;
            listBoxFilterSource.Items.Clear();
            FieldCollection userInfoListIndexedFields = FieldCollection.GetIndexedFields(userDataSourceType, true, strUserInfoListUrl);
            for (int i = 0; i < userInfoListIndexedFields.Count; i++)
            {
                bool isSpListData = true;
                if (Constants.DefaultFilterFieldsListData.Contains(userInfoListIndexedFields[i].Name) || userInfoListIndexedFields[i].IsMultivalued || Constants.DefaultSortExcludeFields.Contains(userInfoListIndexedFields[i].Name))
                {
                    isSpListData = false;
                }
                if (isSpListData)
                {
                    listBoxFilterSource.Items.Add(new ListItem(userInfoListIndexedFields[i].DisplayName, userInfoListIndexedFields[i].Name));
                }
            }
            listBoxFilterSource.SelectionMode = ListSelectionMode.Multiple;
        }

        /// <summary>
        /// Deletes the view named by the query string and goes back to the calling page; nothing
        /// happens without the id key, and an id below zero shows a localized message instead.
        /// </summary>
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        protected void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                if (Request.QueryString[Constants.QsViewId] != null)
                {
                    // QueryStringViewId is -1 both for an absent key and for a value
                    // ConvertStringToInt turned negative, and the check above already requires the
                    // key.
                    if (QueryStringViewId >= 0)
                    {
                        //Delete from SPList
                        SearchView.DeleteView(QueryStringViewId);
                        RedirectToCallingPage();
                    }
                    else
                    {
                        lblExceptionHandlingText.Visible = true;
                        lblExceptionHandlingText.Text = (string)HttpContext.GetGlobalResourceObject("VelnoVo",
                                                       "CreateViewPage_CantDeleteViewInvalid", CultureInfo.CurrentCulture);
                    }
                }
            }
            catch (Exception ex)
            {
                lblExceptionHandlingText.Visible = true;
                lblExceptionHandlingText.Text = ex.Message;
                TraceProvider.WriteTrace(ex, GetType());
            }
        }

        /// <summary>
        /// Saves the form when the name is unchanged from the loaded view (compared trimmed and
        /// case-insensitively) or is not already used, then redirects with the resulting id; any
        /// other name shows the duplicate-name message.
        /// </summary>
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                if ((ViewState["ViewName"] != null && (ViewState["ViewName"].ToString().ToLower() == txtViewName.Text.Trim().ToLower())) || (!CheckForDuplicateViewName()))
                {
                    int viewId = AddItemToCreateViewList();
                    // AddItemToCreateViewList returns -1 after it has already shown its own error,
                    // so the page stays put to display it.
                    if (viewId > -1)
                    {
                        RedirectToCallingPage(viewId);
                    }
                }
                else
                {
                    lblExceptionHandlingText.Visible = true;
                    lblExceptionHandlingText.Text = (string)HttpContext.GetGlobalResourceObject("VelnoVo", "CreateViewPage_DuplicateViewName",
                                                                                                CultureInfo.CurrentCulture);
                }
            }
            catch (Exception ex)
            {
                lblExceptionHandlingText.Visible = true;
                lblExceptionHandlingText.Text = ex.Message;
                TraceProvider.WriteTrace(ex, GetType());
            }
        }

        /// <summary>
        /// To add item to SPList to save information about the CreateView page
        /// </summary>
        /// <returns></returns>
        private int AddItemToCreateViewList()
        {
            // Values are gathered as strings into searchViewItem, keyed by the Constants list
            // column names, and the whole dictionary is passed to SearchView.CreateView. A
            // validation failure or any exception returns -1 after setting the error label.
            string queryStringViewId;
            string viewName;
            bool defaultView;
            bool isProfileImageRequired;
            SearchResultViewType searchResultViewType;
            string filterProperties = string.Empty;
            string displayProperties = string.Empty;
            string sortProperty;
            SortOrder sortOrder;
            int pageSize;
            SearchFilterType searchFilterType;

            UserDataSource dataSource;
            string strUserInfoListUrl = String.Empty;
            try
            {
                bool showOnlinePresence;

                //Getting all values in the Add Item operation as Dictionary

                Dictionary<string, string> searchViewItem = new Dictionary<string, string>();

                // Getting QueryString
                if (Request.QueryString[Constants.QsViewId] != null)
                {
                    // In create mode the id column is written as an empty string.
                    queryStringViewId = Request.QueryString[Constants.QsViewId];
                }
                else
                {
                    queryStringViewId = string.Empty;
                }
                //Writing ViewID
                searchViewItem.Add(Constants.ListColumnNameId, queryStringViewId);
                viewName = txtViewName.Text.Trim();
                // Constants.InvalidChar is stored as Constants.ReplacingChar; FillFormForEditMode
                // swaps it back when loading.
                if (viewName.IndexOf(Constants.InvalidChar, StringComparison.Ordinal) != -1)
                {
                    viewName = viewName.Replace(Constants.InvalidChar, Constants.ReplacingChar);
                }
                searchViewItem.Add(Constants.ListColumnNameViewName, viewName);

                //Writing DefaultView
                if (chbDefaultView.Enabled)
                {
                    // A disabled default checkbox always saves false, whatever its checked state.
                    defaultView = chbDefaultView.Checked;
                }
                else
                {
                    defaultView = false;
                }
                searchViewItem.Add(Constants.ListColumnNameIsDefaultView, defaultView.ToString());
                showOnlinePresence = cbOnlinePresence.Checked;

                //Writing ShowOnlinePresence
                searchViewItem.Add(Constants.ListColumnNameShowOnlinePresence, showOnlinePresence.ToString());
                
                //Writing ShowProfileImage
                if (chbImage.Checked)
                {
                    // Checked images store the bool's ToString value; unchecked images store the
                    // literal "false".
                    isProfileImageRequired = chbImage.Checked;
                    searchViewItem.Add(Constants.ListColumnNameShowMySiteImage, isProfileImageRequired.ToString());
                }
                else
                {
                    searchViewItem.Add(Constants.ListColumnNameShowMySiteImage, "false");
                }
                
                //Writing ImageDimension
                int imageWidth = Utilities.ConvertStringToInt(txtImageWidth.Text);
                // Widths from 40 to 100 inclusive are accepted. For example, 120 returns -1 with
                // the range message and nothing is saved, and so does any text that
                // ConvertStringToInt does not turn into a number in that range.
                if (imageWidth >= 40 && imageWidth <= 100)
                {
                    searchViewItem.Add(Constants.ListColumnNameImageDimension, imageWidth.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    lblExceptionHandlingText.Text = (string)HttpContext.GetGlobalResourceObject("VelnoVo", "CreateViewPage_ImageWidthRange", CultureInfo.CurrentCulture);
                    lblExceptionHandlingText.Visible = true;
                    return -1;
                }

                // Getting List ViewType
                if (rBListViewType != null)
                {
                    // The selected radio value is parsed as a SearchResultViewType name and stored
                    // as its integer value; if no item is selected, SelectedItem is null, the
                    // catch below reports the error and -1 is returned.
                    searchResultViewType = (SearchResultViewType)Enum.Parse(typeof(SearchResultViewType), rBListViewType.SelectedItem.Value);

                    //Writing ViewType
                    searchViewItem.Add(Constants.ListColumnNameViewType, ((int)searchResultViewType).ToString(CultureInfo.InvariantCulture));
                }

                //Writing FilterProperties
                if ((listBoxFilterDestination != null) && (listBoxFilterDestination.Items != null) && (listBoxFilterDestination.Items.Count > 0))
                {
                    // With exactly two filters listed, the hidden value is rebuilt from
                    // Constants.DefaultFilterFields. For example, defaults A and B give "A", the
                    // delimiter, "B", the delimiter, and TrimEnd then strips the trailing
                    // delimiter characters.
                    if (listBoxFilterDestination.Items.Count == 2)
                    {
                        StringBuilder selectedFilterFields = new StringBuilder();
                        foreach (Field field in Constants.DefaultFilterFields)
                        {
                            selectedFilterFields.Append(field.Name).Append(Constants.DelimiterFilterFields);
                        }
                        hdnSelectedFilters.Value = selectedFilterFields.ToString().TrimEnd(Constants.DelimiterFilterFields.ToCharArray());
                    }

                    // In every other case the hidden value the client maintained is stored as it
                    // is, and no filters at all store an empty string.
                    filterProperties = hdnSelectedFilters.Value;
                }
                else
                {
                    filterProperties = string.Empty;
                }
                searchViewItem.Add(Constants.ListColumnNameFilterFields, filterProperties);

                // Getting DisplayProperties
                if ((listBoxDisplayDestination != null) && (listBoxDisplayDestination.Items != null))
                {
                    // The display columns stored are the ';'-joined hidden value, not the items of
                    // the destination box.
                    displayProperties = hdnSelectedColumns.Value;
                }

                //Writing DisplayProperties
                searchViewItem.Add(Constants.ListColumnNameDisplayFields, displayProperties);

                // Getting SortProperty
                if ((sortDropDownList != null) && (sortDropDownList.Items != null) && (sortDropDownList.SelectedIndex != -1))
                {
                    // An empty sort property is stored when the dropdown has no selection.
                    sortProperty = sortDropDownList.SelectedValue;
                }
                else
                {
                    sortProperty = string.Empty;
                }

                //Getting SortOrder
                sortOrder = Utilities.ConvertStringToSortOrder(rbSortOrder.SelectedValue);

                //Writing SortProperty
                searchViewItem.Add(Constants.ListColumnNameSortField, sortProperty);

                //Writing SortOrder
                searchViewItem.Add(Constants.ListColumnNameSortOrder, ((int)sortOrder).ToString(CultureInfo.InvariantCulture));

                // Getting PageSize
                if ((txtbxPageSize != null) && (!string.IsNullOrEmpty(txtbxPageSize.Text.Trim())))
                {
                    // Blank or non-numeric text falls back to Constants.DefaultPageSize; any text
                    // int.TryParse accepts is stored as is. For example, "abc" gives the default,
                    // while "0" or "-5" are stored unchanged.
                    if (!(int.TryParse(txtbxPageSize.Text.Trim(), out pageSize)))
                    {
                        pageSize = Constants.DefaultPageSize;
                    }
                }
                else
                {
                    pageSize = Constants.DefaultPageSize;
                }

                //Writing PageSize
                searchViewItem.Add(
                    Constants.ListColumnNamePageSize, pageSize.ToString(CultureInfo.InvariantCulture));

                //Writing ShowMySiteLink
                if (cbMySiteLink.Checked)
                {
                    // Stored as lowercase literals rather than bool.ToString values.
                    searchViewItem.Add(Constants.ListColumnNameShowMySiteLink, "true");
                }
                else
                {
                    searchViewItem.Add(Constants.ListColumnNameShowMySiteLink, "false");
                }

                // Getting FilterType
                if (rbSearchFilterType != null)
                {
                    // Parsed and stored the same way as the view type, with the same null
                    // SelectedItem behaviour.
                    searchFilterType = (SearchFilterType)Enum.Parse(typeof(SearchFilterType), rbSearchFilterType.SelectedItem.Value);

                    //Writing FilterType
                    searchViewItem.Add(Constants.ListColumnNameFilterType, ((int)searchFilterType).ToString(CultureInfo.InvariantCulture));
                }

                //Writing DataSourceType
                if (rbDataSource.SelectedIndex == 1)
                    {
                        dataSource = UserDataSource.SharePointList;
                        strUserInfoListUrl = txtUserInfoListUrl.Text.Trim();
                        searchViewItem.Add(Constants.ListColumnNameDataSourceType, ((int)dataSource).ToString());
                        searchViewItem.Add(Constants.ListColumnNameUserInfoListUrl, strUserInfoListUrl);
                    }
                    else if (rbDataSource.SelectedIndex == 0)
                    {
                        dataSource = UserDataSource.UserProfile;
                        searchViewItem.Add(Constants.ListColumnNameDataSourceType, ((int)dataSource).ToString());
                        searchViewItem.Add(Constants.ListColumnNameUserInfoListUrl, strUserInfoListUrl);
                    }
                // The id SearchView.CreateView returns is handed to btnSubmit_Click, which
                // redirects only when it is above -1.
                return SearchView.CreateView(searchViewItem);
            }
            catch (Exception ex)
            {
                lblExceptionHandlingText.Visible = true;
                lblExceptionHandlingText.Text = ex.Message;
                TraceProvider.WriteTrace(ex, GetType());
                return -1;
            }

        }

        /// <summary>
        /// Check for duplicate view name in the list.
        /// </summary>
        /// <returns></returns>
        private bool CheckForDuplicateViewName()
        {
            try
            {
                // Applies the same character swap as saving, so the name is compared in the form
                // it would be stored in.
                string viewName = txtViewName.Text.Trim();
                if (viewName.IndexOf(Constants.InvalidChar, StringComparison.Ordinal) != -1)
                {
                    viewName = viewName.Replace(Constants.InvalidChar, Constants.ReplacingChar);
                }
                return SearchView.CheckForDuplicateViewName(viewName);
            }
            catch (Exception ex)
            {
                TraceProvider.WriteTrace(ex, GetType());
                // Rethrows after tracing so btnSubmit_Click's catch shows the message and no save
                // is attempted.
                throw;
            }
        }

        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // In create mode QueryStringViewId is -1, so no id is appended to the return URL.
            RedirectToCallingPage(QueryStringViewId);
        }

        /// <summary>
        /// Goes to the Source query value only when it is non-empty and passes IsLocalRedirectUrl;
        /// otherwise it goes to the current web's URL.
        /// </summary>
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        private void RedirectToCallingPage()
        {
            if (Request.QueryString["Source"] != null && Request.QueryString["Source"] != string.Empty && IsLocalRedirectUrl(Request.QueryString["Source"]))
            {
                Response.Redirect(Request.QueryString["Source"]);
            }
            else
            {
                Response.Redirect(SPContext.Current.Web.Url);
            }
        }

        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        private void RedirectToCallingPage(int viewId)
        {
            // Same Source checks as the parameterless overload, plus the saved view's id is
            // appended to the return URL.
            if (!string.IsNullOrEmpty(Request.QueryString["Source"]) && IsLocalRedirectUrl(Request.QueryString["Source"]))
            {
                // The separator depends on whether Source already has a query. For example, Source
                // "/p.aspx?x=1" with id 5 gets "&", the QsViewId key and "=5"; an id of -1 appends
                // nothing.
                string queryString = viewId > -1 ? (Request.QueryString["Source"].Contains("?") ? "&" : "?") + Constants.QsViewId + "=" + viewId : string.Empty;
                Response.Redirect(Request.QueryString["Source"] + queryString);
            }
            else
            {
                Response.Redirect(SPContext.Current.Web.Url);
            }
        }

        /// <summary>
        /// Accepts a redirect target only if it has no control characters, parses as a URI, and is
        /// either an absolute http or https URL on the current request's host (compared
        /// case-insensitively) or a relative path.
        /// </summary>
        private bool IsLocalRedirectUrl(string url)
        {
            // The control-character scan runs on the untrimmed text, so a leading or trailing
            // newline also rejects the URL.
            foreach (char c in url)
            {
                if (char.IsControl(c))
                {
                    return false;
                }
            }
            string candidate = url.Trim();
            Uri target;
            if (!Uri.TryCreate(candidate, UriKind.RelativeOrAbsolute, out target))
            {
                return false;
            }
            if (target.IsAbsoluteUri)
            {
                return (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)
                    && string.Equals(target.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
            }
            // Relative candidates starting with "//", "/\" or "\" are rejected, because those
            // forms can be read as pointing at another host.
            return !candidate.StartsWith("//", StringComparison.Ordinal)
                && !candidate.StartsWith("/\\", StringComparison.Ordinal)
                && !candidate.StartsWith("\\", StringComparison.Ordinal);
        }

        /// <summary>
        /// Points the manage-properties link at CcManageProperties.aspx, passing the current page
        /// URL, encoded by Utilities.UrlKeyValueEncode, under the Constants.QsSourcePage key.
        /// </summary>
        private void SetLinkToManagePropertiesPage()
        {
            aManageProperties.HRef = "CcManageProperties.aspx?" + Constants.QsSourcePage + "="
                                     + Utilities.UrlKeyValueEncode(Page.Request.Url.ToString());
        }

        /// <summary>
        /// Reacts to a change of data source by reloading the candidate boxes for that source. In
        /// edit mode, switching back to the view's stored source restores its saved fields and
        /// settings; switching to any other source resets the destinations and hidden inputs to
        /// that source's defaults.
        /// </summary>
        protected void rbDataSource_ChechedChanged(object sender, EventArgs e)
        {
            try
            {
                // The sort dropdown is cleared first because every path below re-adds its items
                // through the destination fills.
                sortDropDownList.Items.Clear();
                bool isSameDataSource = false;
                SearchView viewItem = null;
                FieldCollection defaultDisplayFields = rbDataSource.SelectedIndex == 0 ? Constants.DefaultDisplayFields : Constants.DefaultDisplayFieldsListData;
                FieldCollection defaultFilters = rbDataSource.SelectedIndex == 0 ? Constants.DefaultFilterFields : Constants.DefaultFilterFieldsListData;
                if (QueryStringViewId >= 0)
                {
                    string queryStringViewId = Request.QueryString[Constants.QsViewId];
                    viewItem = new SearchView(int.Parse(queryStringViewId, CultureInfo.InvariantCulture));
                    // Compares the stored UserDataSource name with the selected radio value
                    // ignoring case, so the radio values must be the enum names.
                    if (viewItem.DataSource.ToString().ToLowerInvariant().Equals(rbDataSource.SelectedValue.ToString().ToLowerInvariant()))
                    {
                        isSameDataSource = true;
                    }
                }
                if (rbDataSource.SelectedIndex == 0)
                {
                    txtUserInfoListUrl.Enabled = false;
                    btnListPicker.Disabled = true;
                    FillDisplayColumnsSourceDdl();
                    FillFilterSourceDdl();
                    // A different source resets both destinations and rebuilds each hidden value
                    // from the chosen default set. For example, defaults A and B give "A;B".
                    if (!isSameDataSource)
                    {
                        FillDisplayColumnsDestinationDdl();
                        FillFilterDestinationDdl();
                        hdnSelectedFilters.Value = null;
                        hdnSelectedColumns.Value = null;
                        for (int index = 0; index < defaultFilters.Count; index++)
                        {
                            hdnSelectedFilters.Value = !String.IsNullOrEmpty(hdnSelectedFilters.Value) ? hdnSelectedFilters.Value + ";" + defaultFilters[index].Name : defaultFilters[index].Name;
                        }
                        for (int index = 0; index < defaultDisplayFields.Count; index++)
                        {
                            hdnSelectedColumns.Value = !String.IsNullOrEmpty(hdnSelectedColumns.Value) ? hdnSelectedColumns.Value + ";" + defaultDisplayFields[index].Name : defaultDisplayFields[index].Name;
                        }
                    }
                }
                else
                {
                    txtUserInfoListUrl.Enabled = true;
                    btnListPicker.Disabled = false;
                    // For list data the URL comes from the stored view when it has one, and
                    // otherwise from Utilities.GetUserInfoListUrl.
                    if (viewItem != null)
                    {
                        if (!String.IsNullOrEmpty(viewItem.UserInfoListUrl))
                        {
                            txtUserInfoListUrl.Text = viewItem.UserInfoListUrl.Trim();
                        }
                        else
                        {
                            txtUserInfoListUrl.Text = Utilities.GetUserInfoListUrl();
                        }
                    }
                    else
                    {
                        txtUserInfoListUrl.Text = Utilities.GetUserInfoListUrl();
                    }
                    FillDisplayColumnsSourceDdl(txtUserInfoListUrl.Text.Trim());
                    FillFilterSourceDdl(txtUserInfoListUrl.Text.Trim());
                    if (!isSameDataSource)
                    {
                        FillDisplayColumnsDestinationDdl();
                        FillFilterDestinationDdl();
                        hdnSelectedFilters.Value = null;
                        hdnSelectedColumns.Value = null;
                        for (int index = 0; index < defaultFilters.Count; index++)
                        {
                            hdnSelectedFilters.Value = !String.IsNullOrEmpty(hdnSelectedFilters.Value) ? hdnSelectedFilters.Value + ";" + defaultFilters[index].Name : defaultFilters[index].Name;
                        }
                        for (int index = 0; index < defaultDisplayFields.Count; index++)
                        {
                            hdnSelectedColumns.Value = !String.IsNullOrEmpty(hdnSelectedColumns.Value) ? hdnSelectedColumns.Value + ";" + defaultDisplayFields[index].Name : defaultDisplayFields[index].Name;
                        }
                    }
                }
                // The stored fields, sort, filter type, image, view type and other settings are
                // reapplied only when the selected source matches the view's own source.
                if (isSameDataSource)
                {
                    GetDisplayFields(defaultDisplayFields, viewItem);
                    GetFilters(defaultFilters, viewItem);
                    GetOtherViewProperties(viewItem);
                    GetFilterType(viewItem);
                    GetProfileImage(viewItem);
                    GetViewType(viewItem);
                }
            }
            catch (Exception ex)
            {
                lblExceptionHandlingText.Visible = true;
                lblExceptionHandlingText.Text = ex.Message;
                TraceProvider.WriteTrace(ex, GetType());
            }
        }

        /// <summary>
        /// A non-empty list URL reloads both candidate boxes from that list and resets both
        /// destinations to the defaults, filling each source before its destination. An empty URL
        /// runs ValidateControls, which alerts when the list source is selected.
        /// </summary>
        protected void txtUserInfoListUrl_TextChanged(object sender, EventArgs e)
        {
            try
            {
                if (!String.IsNullOrEmpty(txtUserInfoListUrl.Text))
                {
                    sortDropDownList.Items.Clear();
                    FillDisplayColumnsSourceDdl(txtUserInfoListUrl.Text.Trim());
                    FillDisplayColumnsDestinationDdl();
                    FillFilterSourceDdl(txtUserInfoListUrl.Text.Trim());
                    FillFilterDestinationDdl();
                }
                else
                {
                    ValidateControls();
                }
            }
            catch (Exception ex)
            {
                TraceProvider.WriteTrace(ex, GetType());
                lblExceptionHandlingText.Text = ex.Message;
                lblExceptionHandlingText.Visible = true;
            }
        }

        /// <summary>
        /// Returns false and registers an alert with the localized message when the list source is
        /// selected but no URL is given; otherwise it returns true.
        /// </summary>
        private bool ValidateControls()
        {
            if (rbDataSource.SelectedIndex == 1 && String.IsNullOrEmpty(txtUserInfoListUrl.Text))
            {
                string checkComponentMessage = (string)HttpContext.GetGlobalResourceObject("VelnoVo", "CreateViewPage_UserInfoListUrlEmpty");
                Page.ClientScript.RegisterStartupScript(GetType(), "CheckForUserInfoListUrlEmpty", "<script language=javascript>alert('" + checkComponentMessage + "');</script>");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts from the default display columns, then moves each stored display field out of the
        /// source box into the destination and, where sortable, into the sort dropdown. It rebuilds
        /// hdnSelectedColumns in the stored order and restores the sort field and order.
        /// </summary>
        private void GetDisplayFields(FieldCollection defaultDisplayFields, SearchView ViewItem)
        {
            FillDisplayColumnsDestinationDdl();
            if (ViewItem.DisplayFields != null && ViewItem.DisplayFields.Count > 0)
            {
                string displayFields = String.Empty;
                foreach (Field field in ViewItem.DisplayFields)
                {
                    string selectedDisplayField = field.Name;
                    string selectedDisplayFieldDisplayName = string.Empty;
                    // The lookup returns the matching item's index and its display text, and the
                    // source item's own value is kept so the casing stays the same as in the box.
                    int intListItemIndex = Utilities.GetListItemIndexByValueInvariant(listBoxDisplaySource, selectedDisplayField, out selectedDisplayFieldDisplayName);

                    if (intListItemIndex > -1)
                    {
                        selectedDisplayField = listBoxDisplaySource.Items[intListItemIndex].Value;
                        listBoxDisplaySource.Items.RemoveAt(intListItemIndex);
                    }

                    // Multivalued or sort-excluded fields are shown with "**"; defaults are
                    // skipped here because FillDisplayColumnsDestinationDdl has already placed
                    // them.
                    if (field.IsMultivalued || Constants.DefaultSortExcludeFields.Contains(field.Name))
                    {
                        listBoxDisplayDestination.Items.Add(new ListItem(field.DisplayName + "**", selectedDisplayField));
                    }
                    else
                        if (!defaultDisplayFields.Contains(field.Name))
                        {
                            listBoxDisplayDestination.Items.Add(new ListItem(selectedDisplayFieldDisplayName, selectedDisplayField));
                        }

                    // Only fields that are sortable and not defaults are added to the sort
                    // dropdown, since the default sortable columns were added by the destination
                    // fill.
                    if (!field.IsMultivalued && !Constants.DefaultSortExcludeFields.Contains(field.Name) && !defaultDisplayFields.Contains(field.Name))
                    {
                        sortDropDownList.Items.Add(new ListItem(selectedDisplayFieldDisplayName, selectedDisplayField));
                    }

                    displayFields = String.IsNullOrEmpty(displayFields) ? selectedDisplayField : displayFields + ";" + selectedDisplayField;
                }

                //Set the db(Destination) control value
                hdnSelectedColumns.Value = null;
                // The hidden value was just cleared, so this always takes the first branch and
                // stores displayFields alone.
                hdnSelectedColumns.Value = String.IsNullOrEmpty(hdnSelectedColumns.Value) ? displayFields : hdnSelectedColumns.Value + ";" + displayFields;
            }
            // The sort field and sort order are restored only when the view has a sort field, and
            // each only if the matching option exists.
            if (!String.IsNullOrEmpty(ViewItem.SortField))
            {
                if (sortDropDownList.Items != null && sortDropDownList.Items.Count > 0 && sortDropDownList.Items.FindByValue(ViewItem.SortField) != null)
                {
                    sortDropDownList.SelectedValue = sortDropDownList.Items.FindByValue(ViewItem.SortField).Value;
                    hdnSortField.Value = sortDropDownList.SelectedValue;
                }
                if (rbSortOrder.Items.FindByValue(((int)ViewItem.SortOrder).ToString(CultureInfo.InvariantCulture)) != null)
                {
                    rbSortOrder.SelectedValue = ((int)ViewItem.SortOrder).ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Rebuilds the filter destination from the view's stored filters alone, with no defaults
        /// added first. Each stored field is removed from the source box, defaults are labelled
        /// with their DisplayName and "*", and the others with the text the lookup returned.
        /// </summary>
        private void GetFilters(FieldCollection defaultFilters, SearchView ViewItem)
        {
            listBoxFilterDestination.Items.Clear();
            // A view with no stored filters leaves the destination empty and hdnSelectedFilters
            // unchanged.
            if (ViewItem.FilterFields != null && ViewItem.FilterFields.Count > 0)
            {
                string filterFields = String.Empty;
                foreach (Field field in ViewItem.FilterFields)
                {
                    // Filter values are lowercased here, so the hidden value and the destination
                    // items hold lowercase names.
                    string selectedFilterField = field.Name.ToLowerInvariant();
                    string selectedFilterFieldValue = String.Empty;
                    int intListItemIndex = Utilities.GetListItemIndexByValueInvariant(listBoxFilterSource, selectedFilterField, out selectedFilterFieldValue);
                    if (intListItemIndex > -1)
                    {
                        listBoxFilterSource.Items.RemoveAt(intListItemIndex);
                    }

                    if (defaultFilters.Contains(field.Name))
                    {
                        listBoxFilterDestination.Items.Add(new ListItem(field.DisplayName + "*", selectedFilterField));
                    }
                    else
                    {
                        listBoxFilterDestination.Items.Add(new ListItem(selectedFilterFieldValue, selectedFilterField));
                    }
                    filterFields = String.IsNullOrEmpty(filterFields) ? selectedFilterField : filterFields + ";" + selectedFilterField;
                }

                //Set the db(Destination) control value
                hdnSelectedFilters.Value = null;
                hdnSelectedFilters.Value = filterFields;
            }
        }

        /// <summary>
        /// Same mapping as in FillFormForEditMode: List selects the first option and any other type
        /// the second.
        /// </summary>
        private void GetFilterType(SearchView ViewItem)
        {
            if (ViewItem.FilterType == SearchFilterType.List)
            {
                rbSearchFilterType.SelectedIndex = 0;
            }
            else
            {
                rbSearchFilterType.SelectedIndex = 1;
            }
        }

        /// <summary>
        /// A ViewType of None leaves the current radio selection as it is.
        /// </summary>
        private void GetViewType(SearchView ViewItem)
        {
            if (ViewItem.ViewType != SearchResultViewType.None)
            {
                rBListViewType.SelectedValue = ViewItem.ViewType.ToString();
            }
        }

        /// <summary>
        /// Keeps the width box's enabled state in step with the image checkbox, as
        /// FillFormForEditMode does.
        /// </summary>
        private void GetProfileImage(SearchView ViewItem)
        {
            if (ViewItem.ShowMySiteImage)
            {
                chbImage.Checked = true;
                txtImageWidth.Enabled = true;
            }
            else
            {
                chbImage.Checked = false;
                txtImageWidth.Enabled = false;
            }
        }

        /// <summary>
        /// Restores page size, image width, presence, profile site link and the default-view
        /// display rules, including hiding both delete buttons for the default view.
        /// </summary>
        private void GetOtherViewProperties(SearchView ViewItem)
        {
            txtbxPageSize.Text = ViewItem.PageSize.ToString(CultureInfo.InvariantCulture);
            txtImageWidth.Text = ViewItem.ImageDimension.ToString(CultureInfo.InvariantCulture);
            cbOnlinePresence.Checked = ViewItem.ShowOnlinePresence;
            cbMySiteLink.Checked = ViewItem.ShowMySiteLink;
            chbDefaultView.Checked = ViewItem.IsDefaultView;
            litDefaultView.Visible = ViewItem.IsDefaultView;
            chbDefaultView.Visible = !ViewItem.IsDefaultView;
            btnTopDelete.Visible = !ViewItem.IsDefaultView;
            btnBottomDelete.Visible = !ViewItem.IsDefaultView;
        }
    }
}
