/*
 * Renders a people-directory filter panel as a SharePoint web part. The panel has a toolbar with
 * print and view menus, first- and last-name text boxes with A–Z letter links, and one extra row
 * for each filter field of the current search view, shown as drop-down lists or as text boxes
 * depending on the view's filter type. CreateChildControls builds everything from the view parsed
 * out of the query string and records each extra control in dictionaries keyed by field name.
 * OnPreRender later parses the current query string through SearchInfo and SearchProcessor and
 * fills those controls back in. The letter links and the Filter button collect the posted values
 * with GetFilterValuePairs, add a trailing wildcard, and redirect to the same page with a rebuilt
 * query string, so the active filters are carried in the URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Specialized;
using BraleTo.SharePoint.PeopleDirectory.Common;
using System.Data;
using BraleTo.SharePoint.PeopleDirectory;
using BraleTo.SharePoint.Diagnostics;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Security;
using System.Security.Permissions;
using BraleTo.SPLM2010.LicenseExtensions;
using System.Globalization;

namespace BraleTo.SharePoint.PeopleDirectory.WebParts
{
    /// <summary>
    /// Web part that also implements ILicensable; its product status is checked at the start of
    /// CreateChildControls, before any list is ensured or any filter control is created.
    /// </summary>
    public class PeopleDirectorySearchFilters : Microsoft.SharePoint.WebPartPages.WebPart, ILicensable
    {
        #region "Private Members"

        /// <summary>
        /// Serves as the text of the two "All" letter links, as their command argument meaning "no
        /// name filter", and as the first item of every drop-down; GetFilterValuePairs skips a
        /// drop-down whose posted value equals it.
        /// </summary>
        private const string DEFAULT_FILTER = "All";
        /// <summary>
        /// Appending a letter to these prefixes gives link IDs such as lnkFirstNameA through
        /// lnkFirstNameZ, so all 52 letter links have distinct IDs within the part.
        /// </summary>
        private const string LNK_FIRST_NAME = "lnkFirstName";
        private const string LNK_LAST_NAME = "lnkLastName";        

        private TextBox _txtFirstName;
        private TextBox _txtLastName;
        private Table tblFilter;
        private Button _btnFilter;
        private Button _btnClearAll;
        private ToolBar _ucToolbar;
        private Table _tblMenu;
        private Literal _message;
        /// <summary>
        /// Receives the status HTML built in CreateChildControls; RenderContents writes it ahead of
        /// everything else whenever it is not empty.
        /// </summary>
        private string _trialMessage = null;
        private int _qsViewId = -999;        

        /// <summary>
        /// The view resolved from the query string. It stays null when the product status stops
        /// CreateChildControls early or when parsing finds no view, and OnPreRender and
        /// RenderContents both test for that.
        /// </summary>
        private SearchView _searchView = null;
        /// <summary>
        /// Backing field of ManagaePeople; its trimmed value is passed with the current user's
        /// groups to decide whether the Manage People menu entry appears.
        /// </summary>
        private string _managePeople = null;

        /// <summary>
        /// Reference back to SearchInfo's FilterValuePair
        /// </summary>

        private Dictionary<string, string> filterControlValuePair;
        /// <summary>
        /// Maps each extra filter field's lower-cased name to its control's UniqueID, which
        /// GetFilterValuePairs uses to read the posted value straight from Request.Form.
        /// </summary>
        private Dictionary<string, string> filterControlPair;
        /// <summary>
        /// The view's filter fields, kept so GetFilterValuePairs can walk them in the same order in
        /// which their controls were created.
        /// </summary>
        FieldCollection filters;

        /// <summary>
        /// Render Table
        /// </summary>

        private Dictionary<string, DropDownList> filterDropDownPairs;
        /// <summary>
        /// Counterpart of filterDropDownPairs for every other filter type, holding one text box per
        /// extra filter field.
        /// </summary>
        private Dictionary<string, TextBox> filterTextPairs;

        /// <summary>
        /// Managed-people table loaded in CreateChildControls from user profiles or from a list;
        /// SearchFilters reads it to supply the values of each drop-down.
        /// </summary>
        private DataTable dtManagedPeople;
        private ProductStatus _prodStatus;
        private string _statusHTML;
        #endregion Private Members

        #region  Web Part Properties

        /// <summary>
        /// Shared setting that can be edited in the tool pane; it names the group whose members see
        /// the Manage People menu entry, and no such entry is added while it is empty.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared), WebBrowsable(true)]
        [ResourcesAttribute("ManagePeople", "ManagePeople", "ManagePeople")]
        public string ManagaePeople
        {
            get { return _managePeople; }
            set { _managePeople = value; }
        }

        #endregion
        /// <summary>
        /// Actions to be done during the Creation of child controls
        /// </summary>
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        protected override void CreateChildControls()
        {
            // The message literal is added before anything else, so every early return below still
            // leaves a control that carries a notice or error text to RenderContents.
            _message = new Literal();
            Controls.Add(_message);

            try
            {
                // The status HTML is kept for every status, so even a part that stops at the next
                // check still shows it.
                _prodStatus = this.GetProductStatus();
                _statusHTML = this.GenerateStatusHtml();
                _trialMessage = _statusHTML;
                // Only Valid and Trial continue. For any other status just the status HTML is
                // shown, and _searchView stays null, so OnPreRender returns at once.
                if ((_prodStatus != ProductStatus.Valid) && (_prodStatus != ProductStatus.Trial))
                {
                    // bail out
                    return;
                }

                // These setup calls have their own try, so a failure here shows the exception's
                // own message instead of the generic error text used by the outer catch, and
                // building stops.
                try
                {
                    //Ensure - Prior to anything Else happens - the basic architectures are in Place
                    SearchView.CheckFeatureActivation();
                    // The field, view, people and user-information lists are ensured in this order
                    // before any of them is read below.
                    FieldCollection.EnsureList();
                    SearchView.EnsureList();
                    PeopleManager.EnsureList();
                    UserInfoListManager.EnsureList();

                }
                catch (Exception ex)
                {
                    _message.Text = ex.Message;
                    TraceProvider.WriteTrace(ex, GetType());
                    return;
                }

                // Do Custom Filter Processing
                _searchView = SearchView.Parse(Page.Request.QueryString);              

                // Table Format
                _tblMenu = new Table();
                // The menu is built before the null check on the view, so the print and view menus
                // render even when no view is found; the view menu then shows the localized
                // "select view" caption.
                this.BuildMenuItems();
                Controls.Add(_tblMenu);

                // With no view the part shows a bordered notice linking to CcCreateView.aspx. The
                // encoded current URL is passed as the source-page parameter so that page can send
                // the user back here. No filter table is built.
                if (_searchView == null)
                {
                    string s = SPContext.Current.Web.Url + "/_layouts/" + Constants.LayoutsRootFolder + "/" + Constants.PagesFolder + "/CcCreateView.aspx?" + Constants.QsSourcePage + "=" + Utilities.UrlKeyValueEncode(Page.Request.Url.ToString());
                    _message.Text = "<table cellpadding='3' cellspacing='0' border='1' width='100%' style='border-left:solid 1 red; border-right:solid 1 red ; border-top:solid 1 red; border-bottom:solid 1 red; width:100%; text-align:center; vertical-align:middle;'><tr><td style='text-align:center;'>" + (String)HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Filter_No_Default_View", CultureInfo.CurrentCulture) + "<br /><a href='" + s + "' alt='" + (String)HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Filter_Create_View_Alt_Text", CultureInfo.CurrentCulture) + "'>" + (String)HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Filter_Create_View_Text", CultureInfo.CurrentCulture) + "</a></td></tr></table>";
                    return;
                }

                // Filter Fields
                ListItem li = new ListItem(DEFAULT_FILTER, DEFAULT_FILTER);

                // The view's filter fields drive the extra rows below and are read again by
                // GetFilterValuePairs.
                filters = _searchView.FilterFields;

                // The data source decides where the managed-people table comes from, and the same
                // choice later decides which SearchFilters method supplies drop-down values.
                if (_searchView.DataSource == UserDataSource.UserProfile)
                    dtManagedPeople = SearchProcessor.GetManagePeople();
                else
                    dtManagedPeople = SearchProcessor.GetManagePeopleSPList();

                // Both dictionaries are recreated on each build, so they only ever describe the
                // controls of the current request.
                filterControlValuePair = new Dictionary<string, string>();
                filterControlPair = new Dictionary<string, string>();

                tblFilter = new Table();
                tblFilter.CellPadding = 2;
                tblFilter.CellSpacing = 3;
                // tblFilter joins the part's Controls before its rows are filled, so controls
                // placed in it later are already in the page's naming hierarchy when their
                // UniqueID is read for filterControlPair.
                Controls.Add(tblFilter);

                TableRow tr1 = new TableRow();
                tblFilter.Rows.Add(tr1);

                TableCell tc1 = new TableCell();
                tr1.Cells.Add(tc1);

                // Left cell of the first row holds the bold localized first-name label; the right
                // cell holds a nested table with the text box and the letter links.
                tc1.Controls.Add(new LiteralControl("<b>" + (String)HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Filter_FirstName_Text", CultureInfo.CurrentCulture) + "</b>"));
                tc1.CssClass = "ms-standardheader";
                
                TableCell tc2 = new TableCell();
                tr1.Cells.Add(tc2);

                Table tblChild2 = new Table();
                tc2.Controls.Add(tblChild2);
                tblChild2.CellPadding = 0;
                tblChild2.CellSpacing = 0;

                TableRow trRow1 = new TableRow();
                tblChild2.Rows.Add(trRow1);

                TableCell tcChild1 = new TableCell();
                trRow1.Cells.Add(tcChild1);

                // A fixed ID lets ASP.NET restore the posted text into this box on postback, which
                // the letter handlers and GetFilterValuePairs read through _txtFirstName.Text.
                _txtFirstName = new TextBox();
                _txtFirstName.ID = "txtFirstName";
                _txtFirstName.CssClass = "ms-input";
                tcChild1.Controls.Add(_txtFirstName);

                TableCell tcChild2 = new TableCell();
                trRow1.Cells.Add(tcChild2);

                // Adds a spacing cell between the text box and the letters.
                tcChild2.Controls.Add(new LiteralControl("<td>&nbsp;</td>"));

                // A char loop from 'A' to 'Z' makes 26 links that share lnkFirstName_Command and
                // pass their letter as CommandArgument; clicking "M" sends "M", which the handler
                // turns into "M" plus the wildcard.
                for (char i = 'A'; i <= 'Z'; i++)
                {
                    LinkButton lnk = new LinkButton();
                    lnk.ID = LNK_FIRST_NAME + i;
                    lnk.Text = i.ToString();
                    lnk.Command += new CommandEventHandler(lnkFirstName_Command);
                    lnk.CommandArgument = i.ToString();

                    tcChild2.Controls.Add(new LiteralControl("<td>"));
                    tcChild2.Controls.Add(lnk);
                    tcChild2.Controls.Add(new LiteralControl("</td><td class='ms-globallinks'>&nbsp;|&nbsp;</td>"));
                }

                // The trailing "All" link sends DEFAULT_FILTER, which tells the handler to leave
                // the first-name filter out of the new query.
                LinkButton lnk1 = new LinkButton();
                lnk1.ID = "lnkFirstNameAll";
                lnk1.Text = DEFAULT_FILTER;
                lnk1.Command += new CommandEventHandler(lnkFirstName_Command);
                lnk1.CommandArgument = DEFAULT_FILTER;

                tcChild2.Controls.Add(new LiteralControl("<td>"));
                tcChild2.Controls.Add(lnk1);
                tcChild2.Controls.Add(new LiteralControl("</td>"));

                //2nd Row

                TableRow tr2 = new TableRow();
                // The second row mirrors the first one for last names, with its own text box and
                // its own set of letter links.
                tblFilter.Rows.Add(tr2);

                TableCell tc3 = new TableCell();
                tr2.Cells.Add(tc3);

                tc3.CssClass = "ms-standardheader";
                tc3.Controls.Add(new LiteralControl("<b>" + (String)HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Filter_LastName_Text", CultureInfo.CurrentCulture) + " &nbsp;</b>"));

                TableCell tc4 = new TableCell();
                tr2.Controls.Add(tc4);

                Table tblChild3 = new Table();
                tc4.Controls.Add(tblChild3);
                tblChild3.CellSpacing = 0;
                tblChild3.CellPadding = 0;

                TableRow trRow2 = new TableRow();
                tblChild3.Rows.Add(trRow2);

                TableCell tcChild3 = new TableCell();
                trRow2.Cells.Add(tcChild3);

                // A fixed ID here as well, so the posted last name is restored into _txtLastName
                // on postback.
                _txtLastName = new TextBox();
                _txtLastName.ID = "txtLastName";
                _txtLastName.CssClass = "ms-input";
                tcChild3.Controls.Add(_txtLastName);

                TableCell tcChild4 = new TableCell();
                trRow2.Cells.Add(tcChild4);

                tcChild4.Controls.Add(new LiteralControl("<td>&nbsp;</td>"));

                // Same 26-letter loop, wired to lnkLastName_Command, with IDs lnkLastNameA through
                // lnkLastNameZ.
                for (char i = 'A'; i <= 'Z'; i++)
                {
                    LinkButton lnk = new LinkButton();
                    lnk.ID = LNK_LAST_NAME + i;
                    lnk.Text = i.ToString();
                    lnk.Command += new CommandEventHandler(lnkLastName_Command);
                    lnk.CommandArgument = i.ToString();

                    tcChild4.Controls.Add(new LiteralControl("<td>"));
                    tcChild4.Controls.Add(lnk);
                    tcChild4.Controls.Add(new LiteralControl("</td><td class='ms-globallinks'>&nbsp;|&nbsp;</td>"));
                }

                // The "All" link for last names passes DEFAULT_FILTER, so the handler drops the
                // last-name filter.
                LinkButton lnk2 = new LinkButton();
                lnk2.ID = "lnkLastNameAll";
                lnk2.Text = DEFAULT_FILTER;
                lnk2.Command += new CommandEventHandler(lnkLastName_Command);
                lnk2.CommandArgument = DEFAULT_FILTER;

                tcChild4.Controls.Add(new LiteralControl("<td>"));
                tcChild4.Controls.Add(lnk2);
                tcChild4.Controls.Add(new LiteralControl("</td>"));

                #region FilterFields ( Custom/Configurable Fields )

                // A List filter type gives one drop-down per extra field; any other type gives one
                // text box per extra field.
                if (_searchView != null && _searchView.FilterType == Common.SearchFilterType.List)
                {
                    filterDropDownPairs = new Dictionary<string, DropDownList>();

                    //Create each custom column labels and controls ( common structure with above )
                    for (int i = 0; i < filters.Count; i++)
                    {
                        // First and last name are skipped because they already have their own
                        // rows; the name comparison ignores case.
                        if (!filters[i].Name.Equals(Constants.PropertyNameFirstName, StringComparison.OrdinalIgnoreCase) && !filters[i].Name.Equals(Constants.PropertyNameLastName, StringComparison.OrdinalIgnoreCase))
                        {
                            // Set text for default first
                            DropDownList ddl = new DropDownList();

                            ddl.Visible = true;
                            ddl.Width = Unit.Pixel(300);

                            ddl.DataTextField = filters[i].Name;
                            ddl.DataValueField = filters[i].Name;

                            DataTable table;

                            // With profile data, values are looked up by the field's Name. With
                            // list data, they are looked up by its DisplayName together with the
                            // view's user-information list URL.
                            if (_searchView.DataSource == UserDataSource.UserProfile)
                                table = SearchFilters.GetFilter(filters[i].Name, dtManagedPeople);
                            else
                                table = SearchFilters.GetFilterFromList(filters[i].DisplayName, dtManagedPeople, _searchView.UserInfoListUrl);

                            // A null table leaves the list with only "All". Otherwise only the
                            // first column of each row is used and empty values are dropped, so
                            // the items are the non-empty values in table order.
                            if (table != null)
                            {
                                for (int j = 0; j < table.Rows.Count; j++)
                                {
                                    if (!string.IsNullOrEmpty(table.Rows[j][0].ToString()))
                                        ddl.Items.Add(table.Rows[j][0].ToString());
                                }
                            }

                            // "All" is inserted at index 0 after the values are loaded, so it is
                            // the first item and the default selection.
                            ddl.Items.Insert(0, new ListItem(li.Text, li.Value));

                            TableRow tr3 = new TableRow();
                            TableCell tc5 = new TableCell();
                            tblFilter.Rows.Add(tr3);
                            tr3.Cells.Add(tc5);
                            tc5.CssClass = "ms-standardheader";
                            // Each extra field gets its own row, with the field's DisplayName in
                            // bold as the label.
                            tc5.Controls.Add(new LiteralControl("<b>" + filters[i].DisplayName + "</b>"));

                            TableCell tc6 = new TableCell();
                            tr3.Cells.Add(tc6);
                            tc6.Controls.Add(ddl);

                            // Dictionary.Add throws on a duplicate key, so two filter fields whose
                            // names differ only in case make the outer catch show the standard
                            // error text.
                            filterControlPair.Add(filters[i].Name.ToLowerInvariant(), ddl.UniqueID);
                            // Stored under the original-case Name, which is the key OnPreRender
                            // looks for among the parsed filters.
                            filterDropDownPairs.Add(filters[i].Name, ddl);
                        }
                    }

                }

                else
                {
                    filterTextPairs = new Dictionary<string, TextBox>();

                    //Create each custom column labels and controls ( common structure with above )
                    for (int i = 0; i < filters.Count; i++)
                    {
                        if (!filters[i].Name.Equals(Constants.PropertyNameFirstName, StringComparison.OrdinalIgnoreCase) && !filters[i].Name.Equals(Constants.PropertyNameLastName, StringComparison.OrdinalIgnoreCase))
                        {
                            // Set text for default first
                            TextBox txt = new TextBox();
                            txt.CssClass = "ms-input";
                            txt.Visible = true;

                            TableRow tr3 = new TableRow();
                            TableCell tc5 = new TableCell();
                            tblFilter.Rows.Add(tr3);

                            tr3.Cells.Add(tc5);
                            tc5.CssClass = "ms-standardheader";
                            tc5.Controls.Add(new LiteralControl("<b>" + filters[i].DisplayName + "</b>"));

                            TableCell tc6 = new TableCell();
                            tr3.Cells.Add(tc6);
                            tc6.Controls.Add(txt);

                            //Save the control and it's value for controlling the - restore control value after filtering
                            filterControlValuePair.Add(filters[i].Name.ToLowerInvariant(), txt.Text);
                            // Stores the generated UniqueID under the lower-cased name, just as
                            // the drop-down branch does.
                            filterControlPair.Add(filters[i].Name.ToLowerInvariant(), txt.UniqueID);
                            // Keyed by original-case Name so OnPreRender can put the parsed value
                            // back into the box.
                            filterTextPairs.Add(filters[i].Name, txt);
                        }
                    }
                }

                #endregion

                _btnFilter = new Button();
                _btnFilter.ID = "btnFilter";
                _btnFilter.Text = (String)HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Filter_Filter_Btn_Text", CultureInfo.CurrentCulture);
                _btnFilter.CssClass = "ms-ButtonHeightWidth";

                // The Filter button submits every current filter unchanged through
                // btnFilter_Click.
                _btnFilter.Click += new EventHandler(btnFilter_Click);

                // Filter clear

                _btnClearAll = new Button();
                // The Clear All button returns to the view with no filters at all.
                _btnClearAll.ID = "btnClearAll";
                _btnClearAll.Text = (String)HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Filter_Filter_BtnClear_Text", CultureInfo.CurrentCulture);
                _btnClearAll.CssClass = "ms-ButtonHeightWidth";

                _btnClearAll.Click += new EventHandler(_btnClearAll_Click);

                // Last row: an empty cell under the label column, then a nested one-row table that
                // holds the two buttons side by side.
                TableRow tr4 = new TableRow();
                tblFilter.Rows.Add(tr4);

                TableCell tc8 = new TableCell();
                tr4.Cells.Add(tc8);
                tc8.Controls.Add(new LiteralControl("&nbsp"));

                TableCell tc7 = new TableCell();
                tr4.Cells.Add(tc7);

                Table child = new Table();
                tc7.Controls.Add(child);

                TableRow tblrow = new TableRow();
                TableCell tblcell = new TableCell();
                TableCell tblcell1 = new TableCell();
                tblrow.Cells.Add(tblcell);
                tblrow.Cells.Add(tblcell1);
                tblcell.Controls.Add(_btnFilter);
                tblcell1.Controls.Add(_btnClearAll);
                child.Rows.Add(tblrow);

            }
            catch (Exceptions.MalformedQueryException qe)
            {
                _message.Text = Utilities.GetLocalizedString("ErrorMessage_MalformedQuery");
                TraceProvider.WriteTrace( qe , GetType());
            }
            catch (Exception ex)
            {
                // Any other failure shows the standard error text and is written to the trace;
                // controls already added stay in the tree but are hidden because the message is
                // set.
                _message.Text = (String)HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Result_ErrorMsgStd", CultureInfo.CurrentCulture);
                TraceProvider.WriteTrace(ex, GetType());
            }
        }

        /// <summary>
        /// Returns the entry with the given id from the global resource file for the current
        /// culture; the resource keys named on ManagaePeople are looked up this way.
        /// </summary>
        public override string LoadResource(string id)
        {
            return (String)HttpContext.GetGlobalResourceObject("VelnoVo", id, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The Clear All button is created only after a view was resolved, so _searchView is set
        /// here. Redirecting to the page with only the view id drops every filter and the paging
        /// position.
        /// </summary>
        void _btnClearAll_Click(Object sender, EventArgs e)
        {
            try
            {
                //Form the query string with viewid
                string strRedirecturl = FormQueryStringWithDifferentViewId(_searchView.Id);
                Page.Response.Redirect(strRedirecturl);
            }
            catch (Exception ex)
            {
                TraceProvider.WriteTrace(ex, GetType());
            }
        }

        /// <summary>
        /// Fills the controls back in from the filters encoded in the current query string, so that
        /// after a redirect they show the active search.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {            
            try
            {
                if (_searchView == null)
                    return;

                NameValueCollection qs = Page.Request.QueryString;
                FieldCollection filters = _searchView.FilterFields;

                // SearchInfo.Parse reads the query string against the current view.
                // ParsePredicatesAndFreeText must run before ParsedFilterValuePairs is read,
                // because it fills that dictionary.
                SearchInfo info = SearchInfo.Parse(qs, _searchView);
                SearchProcessor processor = new SearchProcessor(info);

                //Parse and Get Info
                processor.ParsePredicatesAndFreeText();

                Dictionary<string, string> parsedFilterValuePairs = processor.ParsedFilterValuePairs;

                if (parsedFilterValuePairs != null && parsedFilterValuePairs.Count > 0)
                {
                    // Name keys differ by data source: profile property names for user profiles,
                    // list column names otherwise, so each lookup uses the key matching the view.
                    string firstNameFilter = _searchView.DataSource == UserDataSource.UserProfile ? Constants.PropertyNameFirstName : Constants.PropertyNameFirstNameListData;
                    string lastNameFilter = _searchView.DataSource == UserDataSource.UserProfile ? Constants.PropertyNameLastName : Constants.PropertyNameLastNameListData;

                    // TrimEnd with the wildcard's characters strips the wildcard that was added on
                    // submit, so a filter of "Sm" plus the wildcard shows as "Sm" in the box.
                    if (parsedFilterValuePairs.ContainsKey(firstNameFilter))
                        _txtFirstName.Text = parsedFilterValuePairs[firstNameFilter].TrimEnd(Constants.WildCardFreeText.ToCharArray());

                    if (parsedFilterValuePairs.ContainsKey(lastNameFilter))
                        _txtLastName.Text = parsedFilterValuePairs[lastNameFilter].TrimEnd(Constants.WildCardFreeText.ToCharArray());

                    // Only the dictionary for the view's filter type was created, so the same
                    // FilterType test picks which one to walk.
                    if (_searchView.FilterType == Common.SearchFilterType.List)
                    {
                        foreach (string key in filterDropDownPairs.Keys)
                        {
                            if (parsedFilterValuePairs.ContainsKey(key))
                            {
                                string filterValue = parsedFilterValuePairs[key];                                
                                // Setting SelectedValue to a value that is not among the items
                                // throws; that lands in the catch below, which shows the standard
                                // error text.
                                filterDropDownPairs[key].SelectedValue = filterValue.TrimEnd(Constants.WildCardFreeText.ToCharArray());
                            }
                        }
                    }
                    else
                    {
                        foreach (string key in filterTextPairs.Keys)
                        {
                            if (parsedFilterValuePairs.ContainsKey(key))
                            {
                                string filterValue = parsedFilterValuePairs[key];                                
                                filterTextPairs[key].Text = filterValue.TrimEnd(Constants.WildCardFreeText.ToCharArray());
                            }
                        }
                    }

                }              
            }
            catch (Exception ex)
            {
                // Errors while refilling are traced, and the message makes RenderContents show it
                // in place of the filter table.
                _message.Text = (String)HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Result_ErrorMsgStd", CultureInfo.CurrentCulture);
                TraceProvider.WriteTrace(ex, GetType());
            }
        }

        /// <summary>
        /// Actions to be done during the browser rendering
        /// </summary>
        /// <param name="writer"></param>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            try
            {
                // EnsureChildControls makes sure the controls exist even when rendering starts
                // before CreateChildControls has run.
                EnsureChildControls();

                // Status HTML is written first, before the menu and before any message.
                if (!string.IsNullOrEmpty(this._trialMessage))
                {
                    writer.Write(this._trialMessage);
                }

                // The menu renders whenever it was built, including when no view was found.
                if (_tblMenu != null)
                    _tblMenu.RenderControl(writer);

                if (_ucToolbar != null)
                  _ucToolbar.RenderControl(writer);

                // A null view, or any message set while building or refilling, shows the message
                // in place of the filter table; the table renders only when neither applies.
                if (_searchView == null || !string.IsNullOrEmpty(_message.Text))
                {
                    _message.RenderControl(writer);
                    return;
                }


                tblFilter.RenderControl(writer);
            }
            catch (Exception ex)
            {
                // A failure during rendering is traced, and no further output is written for this
                // part.
                _message.Text = (String)HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Result_ErrorMsgStd", CultureInfo.CurrentCulture);
                TraceProvider.WriteTrace(ex, GetType());
            }
        }

        /// <summary>
        /// Tool pane order is product information first, then the custom property part that exposes
        /// ManagaePeople, then the standard web part settings.
        /// </summary>
        public override ToolPart[] GetToolParts()
        {
            ToolPart[] toolparts = new ToolPart[3];
            WebPartToolPart wptp = new WebPartToolPart();
            CustomPropertyToolPart custom = new CustomPropertyToolPart();
            ProductInfoToolPart productInfo = new ProductInfoToolPart();
            toolparts[0] = productInfo;
            toolparts[1] = custom;
            toolparts[2] = wptp;
            return toolparts;
        }

        #region " Control Events "

        /// <summary>
        /// Replaces any last-name filter with the clicked letter plus the wildcard while keeping
        /// the other posted filters; the "All" link drops the last-name filter. The browser is then
        /// redirected to the rebuilt query.
        /// </summary>
        protected void lnkLastName_Command(Object sender, CommandEventArgs e)
        {
            try
            {
                // Clearing the box before GetFilterValuePairs means any typed last name is not
                // collected, so only the clicked letter, or nothing for "All", becomes the
                // last-name filter.
                _txtLastName.Text = null;
                NameValueCollection qs = Page.Request.QueryString;
                SearchInfo info = SearchInfo.Parse(qs, _searchView);
                // StartRecord is reset to 1 so the new filter shows results from the first record.
                info.StartRecord = 1;

                SearchProcessor processor = new SearchProcessor(info);
                Dictionary<string, string> queryStrings = new Dictionary<string, string>();
                // The view id is formatted with the invariant culture so the number carries no
                // culture-specific formatting in the URL.
                queryStrings.Add(Constants.QsViewId, _searchView.Id.ToString(CultureInfo.InvariantCulture));

                Dictionary<string, string> filterValues = GetFilterValuePairs();

                if (e.CommandArgument.ToString() != DEFAULT_FILTER)
                {
                    // Dictionary.Add throws on an existing key, so any earlier last-name entry is
                    // removed before the letter is added.
                    if (filterValues.ContainsKey(Constants.PropertyNameLastName))
                        filterValues.Remove(Constants.PropertyNameLastName);

                    // For example, "K" becomes "K" followed by Constants.WildCardFreeText.
                    filterValues.Add(Constants.PropertyNameLastName, WildCardAppendtoFreeText(e.CommandArgument.ToString()));
                }

                // GetSearchQueryString combines the filter values, the current query string and
                // the extra view-id entry into the new query string.
                string queryString = processor.GetSearchQueryString(filterValues, qs, queryStrings);

                // The URL is rebuilt from scheme, authority and local path, so the old query
                // string is replaced entirely by the new one.
                string strRedirecturl = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority + HttpContext.Current.Request.Url.LocalPath + "?" + queryString;

                Page.Response.Redirect(strRedirecturl);
            }
            catch (Exception ex)
            {
                _message.Text = (String)HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Result_ErrorMsgStd", CultureInfo.CurrentCulture);
                TraceProvider.WriteTrace(ex, GetType());
            }
        }


        /// <summary>
        /// Same steps as lnkLastName_Command, applied to the first-name box and the first-name key.
        /// </summary>
        protected void lnkFirstName_Command(Object sender, CommandEventArgs e)
        {
            try
            {
                // The typed first name is cleared so that only the clicked letter is collected.
                _txtFirstName.Text = null;
                NameValueCollection qs = Page.Request.QueryString;

                SearchInfo info = SearchInfo.Parse(qs, _searchView);
                info.StartRecord = 1;

                SearchProcessor processor = new SearchProcessor(info);
                Dictionary<string, string> queryStrings = new Dictionary<string, string>();
                queryStrings.Add(Constants.QsViewId, _searchView.Id.ToString(CultureInfo.InvariantCulture));

                Dictionary<string, string> filterValues = GetFilterValuePairs();

                if (e.CommandArgument.ToString() != DEFAULT_FILTER)
                {
                    if (filterValues.ContainsKey(Constants.PropertyNameFirstName))
                        filterValues.Remove(Constants.PropertyNameFirstName);

                    filterValues.Add(Constants.PropertyNameFirstName, WildCardAppendtoFreeText(e.CommandArgument.ToString()));
                }

                string queryString = processor.GetSearchQueryString(filterValues, qs, queryStrings);

                string strRedirecturl = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority + HttpContext.Current.Request.Url.LocalPath + "?" + queryString;

                Page.Response.Redirect(strRedirecturl);
            }
            catch (Exception ex)
            {
                _message.Text = (String)HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Result_ErrorMsgStd", CultureInfo.CurrentCulture);
                TraceProvider.WriteTrace(ex, GetType());
            }
        }

        /// <summary>
        /// Submits every current filter as posted, with no letter override, and resets paging to
        /// the first record.
        /// </summary>
        protected void btnFilter_Click(Object sender, EventArgs e)
        {
            try
            {
                NameValueCollection qs = Page.Request.QueryString;

                SearchInfo info = SearchInfo.Parse(qs, _searchView);
                info.StartRecord = 1;

                SearchProcessor processor = new SearchProcessor(info);
                Dictionary<string, string> queryStrings = new Dictionary<string, string>();
                queryStrings.Add(Constants.QsViewId, _searchView.Id.ToString(CultureInfo.InvariantCulture));

                Dictionary<string, string> filterValues = GetFilterValuePairs();

                // The collected values replace the filters in the query string, and the view id
                // goes in through queryStrings.
                string queryString = processor.GetSearchQueryString(filterValues, qs, queryStrings);

                string strRedirecturl = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority + HttpContext.Current.Request.Url.LocalPath + "?" + queryString;

                Page.Response.Redirect(strRedirecturl);
            }
            catch (Exception ex)
            {
                _message.Text = (String)HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Result_ErrorMsgStd", CultureInfo.CurrentCulture);
                TraceProvider.WriteTrace(ex, GetType());
            }
        }
        #endregion
        /// <summary>
        /// Builds one full-width row: the print menu in a 25-pixel left cell, the localized label
        /// right-aligned in the middle, and the view menu in a 25-pixel right cell.
        /// </summary>
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        private void BuildMenuItems()
        {
            _tblMenu.CssClass = "ms-menutoolbar";
            _tblMenu.BorderWidth = 0;
            _tblMenu.CellPadding = 0;
            _tblMenu.CellSpacing = 0;
            _tblMenu.Width = Unit.Percentage(100);
            TableRow tr = new TableRow();

            TableCell tcLeftView = new TableCell();
            tcLeftView.HorizontalAlign = HorizontalAlign.Left;
            tcLeftView.Controls.Add(CreateCustomPrintMenu());
            tcLeftView.Width = Unit.Pixel(25);

            tr.Cells.Add(tcLeftView);

            TableCell tcSelectView = new TableCell();

            tcSelectView.Text = (String)HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Filter_Select_Title", CultureInfo.CurrentCulture) + "&nbsp;";
            tcSelectView.CssClass = "ms-listheaderlabel";
            tcSelectView.HorizontalAlign = HorizontalAlign.Right;
            tr.Cells.Add(tcSelectView);

            TableCell tcRightView = new TableCell();
            tcRightView.HorizontalAlign = HorizontalAlign.Right;
            tcRightView.Controls.Add(CreateMyCustomRightMenu());
            tcRightView.Width = Unit.Pixel(25);
            tr.Cells.Add(tcRightView);
            _tblMenu.Rows.Add(tr);
        }
        /// <summary>
        /// Builds the view menu: one item for each named view, then Modify View, Create View and
        /// Manage People, each shown only when its permission test passes.
        /// </summary>
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        private ToolBarMenuButton CreateMyCustomRightMenu()
        {
            string URL = SPContext.Current.Web.Url;
            string PageURL = Page.Request.Url.ToString();

            // Drops any query string to get the bare page URL, which becomes the source-page
            // parameter of the create, modify and manage links.
            PageURL = PageURL.Contains("?") ? PageURL.Substring(0, PageURL.IndexOf("?", StringComparison.Ordinal)) : PageURL;

            // "Views" menu at the right with the current view highlighted
            ViewMenu rightMenu = new ViewMenu();
            rightMenu.AlignToParent = true;
            rightMenu.ID = "ViewMenuRight";
            rightMenu.MenuControl.ID = "MenuRight";
            // The caption is the current view's name when a view exists and its Id is above -1;
            // otherwise it is the localized "select view" prompt.
            rightMenu.MenuControl.Text = _searchView != null && _searchView.Id > -1 ? _searchView.Name : (String)HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Filter_Select_View", CultureInfo.CurrentCulture);
            rightMenu.ApplyStyleSheetSkin(Page);
            rightMenu.MenuAlignment = MenuAlignment.Right;
            rightMenu.MenuControl.TextCssClass = "ms-listheaderlabel";
            rightMenu.AlignToParent = true;

            //"Views.." list
            List<SearchView> lstc = SearchView.GetAllViews();
            // One counter numbers every item in turn, giving RightMenuItemCreate_0, _1 and so on;
            // it increases only when an item is actually added.
            int i = 0;

            foreach (SearchView item in lstc)
            {
                // Views with an empty name are skipped; each remaining item links to this page
                // with only that view's id.
                if (!string.IsNullOrEmpty(item.Name))
                {
                    string strRedirecturl = FormQueryStringWithDifferentViewId(item.Id);
                    rightMenu.AddMenuItem("RightMenuItemCreate_" + (i++), item.Name, "_layouts/images/blank.gif", "", strRedirecturl, "");
                }
            }

            //Seperator
            bool bIsSeparatorAdded = false;
            // Modify View requires modify permission. It takes the view id from the query string
            // (URL-encoded) when present, and otherwise uses the current view's Id when that is
            // above -1.
            if (UserPermissionVerifier.CheckModifyItemPermission())
            {
                if (Page.Request.QueryString[Constants.QsViewId] != null)
                {                    
                    rightMenu.AddMenuItemSeparator();
                    rightMenu.AddMenuItem("RightMenuItemCreate_" + (i++), (String)HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Filter_ModifyView_Text", CultureInfo.CurrentCulture), "_layouts/images/modifyview.gif", "", URL + "/_layouts/" + Constants.LayoutsRootFolder + "/" + Constants.PagesFolder + "/CcCreateView.aspx?" + Constants.QsViewId + "=" + Utilities.UrlKeyValueEncode(Page.Request.QueryString[Constants.QsViewId]) + "&" + Constants.QsSourcePage + "=" + Utilities.UrlKeyValueEncode(PageURL), "");                    
                    bIsSeparatorAdded = true;
                }
                else if (_searchView != null && _searchView.Id > -1)
                {
                    rightMenu.AddMenuItemSeparator();
                    rightMenu.AddMenuItem("RightMenuItemCreate_" + (i++), (String)HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Filter_ModifyView_Text", CultureInfo.CurrentCulture), "_layouts/images/modifyview.gif", "", URL + "/_layouts/" + Constants.LayoutsRootFolder + "/" + Constants.PagesFolder + "/CcCreateView.aspx?" + Constants.QsViewId + "=" + _searchView.Id + "&" + Constants.QsSourcePage + "=" + Utilities.UrlKeyValueEncode(PageURL), "");
                    bIsSeparatorAdded = true;
                }

            }

            // Create View requires add permission; the separator is added only when the modify
            // branch has not added one already, so at most one separator appears before the
            // actions.
            if (UserPermissionVerifier.CheckAddListItemPermission())
            {
                if (!bIsSeparatorAdded)
                    rightMenu.AddMenuItemSeparator();

                rightMenu.AddMenuItem("RightMenuItemCreate_" + (i++), (String)HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Filter_Create_View_Text", CultureInfo.CurrentCulture), "_layouts/images/createview.gif", "", URL + "/_layouts/" + Constants.LayoutsRootFolder + "/" + Constants.PagesFolder + "/CcCreateView.aspx?" + Constants.QsSourcePage + "=" + Utilities.UrlKeyValueEncode(PageURL), "");
            }

            // Manage People appears only when the property is set, the current user and the user's
            // groups are not null, and the group check passes; it adds no separator of its own.
            if (!string.IsNullOrEmpty(_managePeople))
            {
                if (SPContext.Current.Web.CurrentUser != null && SPContext.Current.Web.CurrentUser.Groups != null)
                {
                    if (Utilities.IsUserPartofGroupandGroupHasPermissions(SPContext.Current.Web.CurrentUser.Groups, _managePeople.Trim()))
                    {
                        rightMenu.AddMenuItem("RightMenuItemCreate_" + (i++), (String)HttpContext.GetGlobalResourceObject("VelnoVo", "ManagePeople", CultureInfo.CurrentCulture), "_layouts/images/createview.gif", "", URL + "/_layouts/" + Constants.LayoutsRootFolder + "/" + Constants.PagesFolder + "/CcManagePeople.aspx?" + Constants.QsSourcePage + "=" + Utilities.UrlKeyValueEncode(PageURL), "");

                    }
                }
            }
            return rightMenu;
        }
        /// <summary>
        /// Builds the print menu, whose entries open CcPrintPeople.aspx in a modal dialog with a
        /// print option in the query string.
        /// </summary>
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        private ToolBarMenuButton CreateCustomPrintMenu()
        {
            ViewMenu leftmenu = new ViewMenu();
            leftmenu.AlignToParent = true;
            leftmenu.ID = "PrintMenuLeft";
            leftmenu.MenuControl.ID = "PrintMenuLeft";
            leftmenu.MenuControl.Text = (String)HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Filter_PrintMenu_Title", CultureInfo.CurrentCulture);
            leftmenu.ApplyStyleSheetSkin(Page);
            leftmenu.MenuAlignment = MenuAlignment.Left;
            leftmenu.MenuControl.TextCssClass = "ms-listheaderlabel";
            leftmenu.AlignToParent = true;

            if (_searchView != null)
            {
                // Printing all items passes the view id, start record 1 and print option 1.
                string querystring = "?" + Constants.QsViewId + "=" + _searchView.Id + "&" + Constants.QsStartRecord + "=1&" + Constants.PrintOption + "=1";

                leftmenu.AddMenuItem("AllItems", (String)HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Filter_PrintMenu_AllItems", CultureInfo.CurrentCulture), null, string.Empty, string.Empty, "javascript:window.showModalDialog('" + SPContext.Current.Web.Url + "/_layouts/BraleTo/VelnoVo/Pages/CcPrintPeople.aspx" + querystring + "','', '')");
            }

            // The current-search entries appear only when the query string has a start-record
            // value; they copy the whole current query string from its '?' and append print option
            // 2 or 3.
            if (Page.Request.QueryString != null && Page.Request.QueryString[Constants.QsStartRecord] != null)
            {
                string query = Page.Request.Url.AbsoluteUri.Substring(Page.Request.Url.AbsoluteUri.IndexOf('?')) + "&" + Constants.PrintOption + "=2";
                string query1 = Page.Request.Url.AbsoluteUri.Substring(Page.Request.Url.AbsoluteUri.IndexOf('?')) + "&" + Constants.PrintOption + "=3";
                // The URL is encoded as an ECMAScript string literal so it can sit inside the
                // single-quoted argument of showModalDialog.
                leftmenu.AddMenuItem("AllResultsinCurrentSearch", (String)HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Filter_PrintMenu_ItemsinCurrentSearch", CultureInfo.CurrentCulture), null, string.Empty, string.Empty, "javascript:window.showModalDialog('" + SPHttpUtility.EcmaScriptStringLiteralEncode(SPContext.Current.Web.Url + "/_layouts/BraleTo/VelnoVo/Pages/CcPrintPeople.aspx" + query) + "','', '')");
                leftmenu.AddMenuItem("ResultsinCurrentPage", (String)HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Filter_PrintMenu_ItemsinCurrentPage", CultureInfo.CurrentCulture), null, string.Empty, string.Empty, "javascript:window.showModalDialog('" + SPHttpUtility.EcmaScriptStringLiteralEncode(SPContext.Current.Web.Url + "/_layouts/BraleTo/VelnoVo/Pages/CcPrintPeople.aspx" + query1) + "','', '')");
            }
            return leftmenu;
        }

        /// <summary>
        /// Cuts the current URL at its first '?' and appends only the view id; for example,
        /// page.aspx?a=1 with viewId 5 becomes page.aspx? followed by Constants.QsViewId and "=5".
        /// </summary>
        private String FormQueryStringWithDifferentViewId(int viewId)
        {
            string strRedirecturl = Page.Request.Url.ToString();
            strRedirecturl = strRedirecturl.Contains("?") ? strRedirecturl.Substring(0, strRedirecturl.IndexOf("?", StringComparison.Ordinal)) : strRedirecturl;
            strRedirecturl = strRedirecturl + "?" + Constants.QsViewId + "=" + viewId;
            return strRedirecturl;
        }

        /// <summary>
        /// WildCard - Append
        /// </summary>
        /// <param name="FreeText"></param>
        /// <returns></returns>
        private String WildCardAppendtoFreeText(String FreeText)
        {
            // The wildcard is appended only when the text does not already end with it, so calling
            // this twice still leaves a single wildcard.
            if (FreeText.EndsWith(Constants.WildCardFreeText))
            {
                return FreeText;
            }
            return FreeText + Constants.WildCardFreeText;
        }

        /// <summary>
        /// Builds the filter dictionary sent to GetSearchQueryString. The name entries use the
        /// profile property keys whatever the data source; the extra fields use their Name, and
        /// each value gets the wildcard.
        /// </summary>
        private Dictionary<string, string> GetFilterValuePairs()
        {
            Dictionary<string, string> filterValuePairs = new Dictionary<string, string>();

            // The test runs before Trim, so a box holding only spaces still passes and yields just
            // the wildcard.
            if (!string.IsNullOrEmpty(_txtFirstName.Text))
                filterValuePairs.Add(Constants.PropertyNameFirstName, WildCardAppendtoFreeText( _txtFirstName.Text.Trim())); 

            if(!string.IsNullOrEmpty(_txtLastName.Text))
                filterValuePairs.Add(Constants.PropertyNameLastName, WildCardAppendtoFreeText(_txtLastName.Text.Trim()));

            // Both branches read values from Request.Form by the stored UniqueID, because that is
            // the only link kept between a field and its control.
            if (_searchView.FilterType == Common.SearchFilterType.List)
            {
                //We need to use the different ddl names since each ddl control id might conflict with search filter properties name.  
                for (int i = 0; i < filters.Count; i++)
                {
                    // Only fields that got a control have a key here; first and last name were
                    // never added, so they are skipped.
                    if (filterControlPair.ContainsKey(filters[i].Name.ToLowerInvariant()))
                    {
                        string filterValue = Page.Request.Form[filterControlPair[filters[i].Name.ToLowerInvariant()]];
                        // Leaving out a drop-down still set to "All" means that field is not
                        // filtered.
                        if (filterValue != DEFAULT_FILTER)
                        {
                            filterValuePairs.Add(filters[i].Name, WildCardAppendtoFreeText(filterValue.Trim()));
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < filters.Count; i++)
                {
                    //Since it may not get added in case of "all " values
                    if (filterControlPair.ContainsKey(filters[i].Name.ToLowerInvariant()))
                    {
                        string filterValue = Page.Request.Form[filterControlPair[filters[i].Name.ToLowerInvariant()]];
                        // An empty text box is left out, so the field adds no filter.
                        if (filterValue != string.Empty)
                        {
                            filterValuePairs.Add(filters[i].Name, WildCardAppendtoFreeText(filterValue.Trim()));
                        }
                    }
                }

            }
            // An empty dictionary means no filters, which clears the filter part of the query
            // string.
            return filterValuePairs;
        }
    }
}
