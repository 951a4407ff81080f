/*
 * Builds the people search results shown on a SharePoint web part page. CreateChildControls checks
 * the product status, makes sure the supporting lists exist, and reads the view and search
 * settings from the query string. It then runs the search through SearchProcessor and builds
 * paging links, followed by either an SPGridView fed through an ObjectDataSource (list view) or an
 * XSLT-transformed HTML literal (card view). Render writes a table with a result-range line,
 * pagination bars above and below, and the grid or card content, or only the message literal when
 * it holds text. Paging and sort state travel in the query string: the AppendCurrentPageinfoToUrl
 * overloads build every link and redirect, and dsFilterValues_Selecting reads that state back when
 * the grid selects data. All stages share _message to report errors and notices.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Web;
using System.Globalization;
using System.Threading;
using System.Security.Permissions;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using BraleTo.SharePoint.Diagnostics;
using BraleTo.SharePoint.PeopleDirectory.Common;
using System.Xml.Xsl;
using Microsoft.SharePoint.Security;
using System.Collections.Generic;
using BraleTo.SPLM2010.LicenseExtensions;
using System.Collections.Specialized;
using System.Text;

namespace BraleTo.SharePoint.PeopleDirectory.WebParts
{
    /// <summary>
    /// PeopleDirectorySearchResult WebPart renders the search results. It will render in two different views that is Card View  and List View
    /// Card view will be shown when search source is other than SharePoint List and List View is rendered for sharepoint list search
    /// </summary>
    public class PeopleDirectorySearchResults : Microsoft.SharePoint.WebPartPages.WebPart, ILicensable
    {
        /// <summary>
        /// Status delimiter constant
        /// </summary>
        private const string STATUS_DELIMITER = "$";

        /// <summary>
        /// Current view property
        /// </summary>
        private SearchView _currentView;

        /// <summary>
        /// search context
        /// </summary>
        private SearchInfo _searchInfo;

        /// <summary>
        /// holds search results / persondata
        /// </summary>
        private SearchProcessor _receiver;

        /// <summary>
        /// holds the previous link
        /// </summary>
        private HyperLink _hlPrev;

        /// <summary>
        /// hyper link field
        /// </summary>
        private HyperLink _hlNext;

        /// <summary>
        /// holds the current page number
        /// </summary>
        private Label _lblCurrentPage;

        /// <summary>
        /// holds information message
        /// </summary>
        private Literal _message;

        /// <summary>
        /// Holds the sharepoint grid view control
        /// </summary>
        private SPGridView _searchResultsList;

        /// <summary>
        /// holds the pager
        /// </summary>
        private SPGridViewPager _pager;

        /// <summary>
        /// Holds the button print
        /// </summary>
        private Button _btnPrint;

        /// <summary>
        ///current page no 
        /// </summary>
        private int _currentPageNo;

        /// <summary>
        /// total pages
        /// </summary>
        private int _totalPages;

        /// <summary>
        /// Card View holding literal object
        /// </summary>
        private Literal _cardViewContent;

        /// <summary>
        /// previous page link name
        /// </summary>
        private string _previousLinkName = (string)(HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Result_Pagination_PrevPage_Text", CultureInfo.CurrentCulture));

        /// <summary>
        /// next page hyperlink
        /// </summary>
        private string _nextLinkName = (string)(HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Result_Pagination_NextPage_Text", CultureInfo.CurrentCulture));

        /// <summary>
        /// no of pages links to show prior to current displayed page
        /// </summary>
        private int _maxPageLinksBeforeCurrent = 5;

        /// <summary>
        /// no of pages links to show after to displayed page
        /// </summary>
        private int _maxPageLinksAfterCurrent = 4;

        /// <summary>
        /// online presence string
        /// </summary>
        private string _strOnlinePresenceImage;

        /// <summary>
        /// Holds all the page indics link's that has to be rendered before current page index
        /// </summary>
        private Dictionary<string, string> _pageLinksBeforeCurrent;

        /// <summary>
        /// Holds all the page index links that has to be rendered after current page index.
        /// </summary>
        private Dictionary<string, string> _pageLinksAfterCurrent;

        /// <summary>
        /// To know whether user is sorting or not
        /// </summary>
        private bool _isSorting;

        /// <summary>
        /// index value of the work email column
        /// </summary>
        private int _workEmailColumnID = -1;

        /// <summary>
        /// isWorkEmailPresent or not. Changes the workemail column index accordingly
        /// </summary>
        private bool _isWorkEmailPresent;

        /// <summary>
        /// Product status
        /// </summary>
        private ProductStatus _prodStatus;

        /// <summary>
        /// SharePoint current page
        /// </summary>
        private int _currentPage = 1;

        /// <summary>
        /// no of links to show to left side of currently displayed page
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        [ResourcesAttribute("WP_Result_Properties_MaxPageLinkBefore_FN", "WP_Result_Properties_MaxPageLinkBefore_Cat", "WP_Result_Properties_MaxPageLinkBefore_Desc")]
        [System.ComponentModel.DefaultValue(5)]
        [WebBrowsable(true)]
        public int MaxPageLinksBeforeCurrent
        {
            // Read only by the numbered user-profile paging in CreateChildControls. Page i before
            // the current page gets a link when i is at least the current page minus this value.
            // With current page 8 and the default 5, pages 3 to 7 are linked.
            get { return this._maxPageLinksBeforeCurrent; }
            set { this._maxPageLinksBeforeCurrent = value; }
        }


        /// <summary>
        /// no of links to show to right side of current page
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        [System.ComponentModel.DefaultValue(4)]
        [ResourcesAttribute("WP_Result_Properties_MaxPageLinkAfter_FN", "WP_Result_Properties_MaxPageLinkAfter_Cat", "WP_Result_Properties_MaxPageLinkAfter_Desc")]
        [WebBrowsable(true)]
        public int MasPageLinksAfterCurrent
        {
            // Read only by the numbered user-profile paging. Links are added for pages after the
            // current one up to the current page plus this value, but never past the total page
            // count. With current page 3, a value of 4 and 5 total pages, pages 4 and 5 are
            // linked.
            get { return this._maxPageLinksAfterCurrent; }
            set { this._maxPageLinksAfterCurrent = value; }
        }


        /// <summary>
        /// link text for previous page
        /// </summary>
        [ResourcesAttribute("WP_Result_Properties_PrevLinkName_FN", "WP_Result_Properties_PrevLinkName_Cat", "WP_Result_Properties_PrevLinkName_Desc")]
        [Personalizable(PersonalizationScope.Shared)]
        [System.ComponentModel.DefaultValue("&lt;Prev")]
        [WebBrowsable(true)]
        public string PreviousLinkName
        {
            // Starts as the localized text from the global resource file and can be replaced
            // through shared personalization. CreateChildControls assigns it as the previous
            // link's text in both paging modes.
            get { return this._previousLinkName; }
            set { this._previousLinkName = value; }
        }


        /// <summary>
        /// link text for next page      
        /// </summary>
        [ResourcesAttribute("WP_Result_Properties_NextLinkName_FN", "WP_Result_Properties_NextLinkName_Cat", "WP_Result_Properties_NextLinkName_Desc")]
        [System.ComponentModel.DefaultValue("Next&gt;")]
        [WebBrowsable(true)]
        [Personalizable(PersonalizationScope.Shared)]
        public string NextLinkName
        {
            // Starts as the localized text from the global resource file and can be replaced
            // through shared personalization. CreateChildControls assigns it as the next link's
            // text in both paging modes.
            get { return this._nextLinkName; }
            set { this._nextLinkName = value; }
        }

        /// <summary>
        /// initializes the web part
        /// </summary>
        /// <param name="e">event parameter</param>
        protected override void OnInit(EventArgs e)
        {
            // Only the base initialization runs here. All controls are built later, in
            // CreateChildControls.
            base.OnInit(e);
        }

        /// <summary>
        /// create child controls
        /// </summary>
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        protected override void CreateChildControls()
        {
            // A new literal is created on every call. Every later stage writes its error or notice
            // into this instance, and Render checks it before writing any result layout.
            this._message = new Literal();
            // Only the grid's Sorting handler sets this flag. dsFilterValues_Selecting reads it to
            // force the start row to 1 after a sort in the same request.
            this._isSorting = false;
            // Add this control first so that in case of error in try block, it will display the error.
            this.Controls.Add(this._message);
            try
            {
                // For any status other than FreeEdition or Licensed, no result controls are built
                // and _currentView stays null. Render then writes only the message literal, which
                // is empty in that case.
                this._prodStatus = this.GetProductStatus();
                //we will show search result only if this webpart has been licensed
                if (this._prodStatus == ProductStatus.FreeEdition || this._prodStatus == ProductStatus.Licensed)
                {

                    try
                    {
                        // The setup calls run in this order inside their own try block. The first
                        // one that throws puts its raw exception text into the message and returns
                        // before the query string is read, so no search runs.
                        SearchView.CheckFeatureActivation();
                        //ensure custom SharePoint List that holds object model definition for people profile fields.
                        FieldCollection.EnsureList();

                        //ensure custom SharePoint List that holds pre-configured views.
                        SearchView.EnsureList();

                        PeopleManager.EnsureList();

                        //ensures that lists are in place
                        UserInfoListManager.EnsureList();
                    }
                    catch (Exception ex)
                    {
                        // The user sees the exception's own text here. The outer catch adds the
                        // standard error text in front of it instead.
                        this._message.Text = ex.Message;
                        TraceProvider.WriteTrace(ex, this.GetType());
                        return;
                    }

                    //ok, we are set to create the web part now!
                    //continue below to retrieve information and create the web child controls contained in this web part:
                    if (this.Page.Request.QueryString[Constants.QsSearchKey] != null || this.Page.Request.QueryString[Constants.QsStartRecord] != null)
                    {
                        // Results are built only when the query string carries the search key or a
                        // start record; otherwise the select-filter notice is shown. A null view
                        // from SearchView.Parse means no view could be resolved from the query
                        // string, so a table-wrapped create-view notice is shown and building
                        // stops.
                        this._currentView = SearchView.Parse(this.Page.Request.QueryString);
                        if (this._currentView == null)
                        {
                            this._message.Text = "<table cellpadding='0' cellspacing='0' border='0' style='width:100%;'><tr><td>" + (string)(HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Result_CreateView_Msg", CultureInfo.CurrentCulture)) + "</td></tr></table>";
                            this.Controls.Add(this._message);
                            return;
                        }

                        // The search settings are parsed after the view because the parser takes
                        // the view as input. Their StartRecord, PageSize and SortField drive all
                        // the paging arithmetic below.
                        this._searchInfo = SearchInfo.Parse(this.Page.Request.QueryString, this._currentView);

                        try
                        {
                            // The scope is always overwritten with the people scope, whatever the
                            // query string contained.
                            this._searchInfo.Scope = Common.Constants.PeopleScope;

                            // search routine and receiever rendering
                            this._receiver = new SearchProcessor(this._searchInfo);
                            // This first Search call fills TotalRecordCount, SearchResult and
                            // IsEndOfList, which the paging code reads next. Card view calls
                            // Search again later with a writer to get its content.
                            this._receiver.Search();


                            // Paging controls are built only when the total is larger than the
                            // view's page size. A total of one page or less gets just a
                            // page-number label, and a total of zero gets nothing.
                            if (this._receiver.TotalRecordCount > this._currentView.PageSize)
                            {
                                // Page numbers are 1-based and come from StartRecord by integer
                                // division. With PageSize 10, StartRecord 21 gives 21/10+1 = 3 and
                                // StartRecord 1 gives page 1. The total rounds up, so 45 records
                                // at 10 per page give 5 pages.
                                this._currentPageNo = this._searchInfo.StartRecord / this._searchInfo.PageSize + 1;
                                this._totalPages = (int)Math.Ceiling((double)this._receiver.TotalRecordCount / this._searchInfo.PageSize);

                                // User-profile results use numbered paging driven by start record.
                                // Any other data source takes the else branch, which pages a list
                                // with position tokens and shows only previous and next links.
                                if (this._currentView.DataSource == Common.UserDataSource.UserProfile)
                                {
                                    this._hlPrev = new HyperLink();
                                    // The previous link is hidden on page 1. Its target start
                                    // record is StartRecord minus PageSize, clamped to 1. With
                                    // PageSize 10, StartRecord 21 gives 11 and StartRecord 5 gives
                                    // 1.
                                    this._hlPrev.Visible = this._currentPageNo > 1;
                                    this._hlPrev.Text = this._previousLinkName;
                                    this._hlPrev.NavigateUrl = this._currentPageNo < 1 ? string.Empty : AppendCurrentPageinfoToUrl(this.Page.Request.QueryString, (this._searchInfo.StartRecord - this._searchInfo.PageSize <= 0 ? 1 : this._searchInfo.StartRecord - this._searchInfo.PageSize));
                                    this.Controls.Add(this._hlPrev);

                                    this._hlNext = new HyperLink();
                                    // The next link is hidden on the last page. When StartRecord
                                    // plus PageSize does not exceed the total, the link targets
                                    // that sum, for example 21+10 = 31. Otherwise it targets
                                    // TotalRecordCount minus (total pages times PageSize plus 1).
                                    this._hlNext.Visible = this._currentPageNo < this._totalPages;
                                    this._hlNext.Text = this._nextLinkName;
                                    this._hlNext.NavigateUrl = this._currentPageNo > this._totalPages ? string.Empty : AppendCurrentPageinfoToUrl(this.Page.Request.QueryString, this._searchInfo.StartRecord + this._searchInfo.PageSize > this._receiver.TotalRecordCount ? this._receiver.TotalRecordCount - ((this._totalPages * this._searchInfo.PageSize) + 1) : this._searchInfo.StartRecord + this._searchInfo.PageSize);
                                    this.Controls.Add(this._hlNext);

                                    // Keys are page numbers as invariant-culture strings, and
                                    // values are URLs whose start record is (i-1)*PageSize+1.
                                    // Entries are added in ascending page order, and both
                                    // pagination bars read them back by enumerating Keys.
                                    this._pageLinksBeforeCurrent = new Dictionary<string, string>();
                                    for (int i = 1; i < this._currentPageNo; i++)
                                    {
                                        // Only the nearest pages before the current one are
                                        // linked, up to the configured limit. With current page 8
                                        // and limit 5, pages 3 to 7 are linked. Page 3 at PageSize
                                        // 10 maps to start record (3-1)*10+1 = 21.
                                        if (i >= this._currentPageNo - this._maxPageLinksBeforeCurrent)
                                        {
                                            int j = ((i - 1) * this._searchInfo.PageSize) + 1;

                                            this._pageLinksBeforeCurrent.Add(i.ToString(CultureInfo.InvariantCulture), i > this._totalPages ? string.Empty : AppendCurrentPageinfoToUrl(this.Page.Request.QueryString, j));
                                        }
                                    }

                                    this._pageLinksAfterCurrent = new Dictionary<string, string>();
                                    // The loop ends at the total page count or once it passes the
                                    // current page plus the limit, whichever comes first. With
                                    // current page 3, limit 4 and 5 pages, it adds pages 4 and 5
                                    // with start records 31 and 41 at PageSize 10.
                                    for (int i = this._currentPageNo + 1; i <= this._totalPages; i++)
                                    {
                                        if (i > this._currentPageNo + this._maxPageLinksAfterCurrent)
                                        {
                                            break;

                                        }
                                        else
                                        {
                                            int j = ((i - 1) * this._searchInfo.PageSize) + 1;
                                            this._pageLinksAfterCurrent.Add(i.ToString(CultureInfo.InvariantCulture), i > this._totalPages ? string.Empty : AppendCurrentPageinfoToUrl(this.Page.Request.QueryString, j));
                                        }
                                    }


                                    // The current page number becomes a label. Both pagination
                                    // bars write it in bold between the two link sets, without a
                                    // link.
                                    this._lblCurrentPage = new Label();
                                    this._lblCurrentPage.Text = this._currentPageNo.ToString(CultureInfo.InvariantCulture);
                                    this.Controls.Add(this._lblCurrentPage);

                                }
                                else
                                {
                                    //View based paging with previous and next links only

                                    DataTable searchResult = this._receiver.SearchResult;

                                    // Load search results
                                    string pagingInfo = string.Empty;
                                    string prevPagingInfo = string.Empty;
                                    int requestedPage;

                                    if (!string.IsNullOrEmpty(this._searchInfo.SortField))
                                    {
                                        // The next-page token records the sort-field value and ID
                                        // of this page's last row, plus the ID of its first row,
                                        // as tilde-separated pairs. The next request can then
                                        // continue after that position. The sort value is
                                        // URI-escaped because it is embedded inside the token.
                                        // Without a sort field, only the IDs are recorded.
                                        pagingInfo = string.Format("Paged=TRUE~p_{0}={1}~p_ID={2}~PageFirstRow={3}", this._searchInfo.SortField,
                                                           Uri.EscapeDataString(searchResult.Rows[searchResult.Rows.Count - 1][this._searchInfo.SortField].ToString()),
                                                           searchResult.Rows[searchResult.Rows.Count - 1]["ID"],
                                                           searchResult.Rows[0]["ID"]);
                                    }
                                    else
                                    {
                                        pagingInfo = string.Format("Paged=TRUE~p_ID={0}~PageFirstRow={1}",
                                                           searchResult.Rows[searchResult.Rows.Count - 1]["ID"],
                                                           searchResult.Rows[0]["ID"]);
                                    }

                                    // The page number comes from the page query parameter. When
                                    // that parameter is missing or not an integer, _currentPage
                                    // keeps its default of 1.
                                    if (int.TryParse(this.Page.Request.QueryString[Common.Constants.QsPage], out requestedPage))
                                    {
                                        this._currentPage = requestedPage;
                                    }

                                    // From page 2 onward, the previous-page token adds
                                    // PagedPrev=TRUE and is anchored on the sort value and ID of
                                    // this page's first row, plus the last row's ID. Below page 2
                                    // the token is just Paged=TRUE.
                                    if (_currentPage >= 2)
                                    {
                                        if (!string.IsNullOrEmpty(this._searchInfo.SortField))
                                        {
                                            prevPagingInfo = string.Format("Paged=TRUE~PagedPrev=TRUE~p_{0}={1}~p_ID={2}~PageLasttRow={3}", this._searchInfo.SortField,
                                                           Uri.EscapeDataString(searchResult.Rows[0][this._searchInfo.SortField].ToString()),
                                                           searchResult.Rows[0]["ID"],
                                                           searchResult.Rows[searchResult.Rows.Count - 1]["ID"]);
                                        }
                                        else
                                        {
                                            prevPagingInfo = string.Format("Paged=TRUE~PagedPrev=TRUE~p_ID={0}~PageLasttRow={1}",
                                                           searchResult.Rows[0]["ID"],
                                                           searchResult.Rows[searchResult.Rows.Count - 1]["ID"]);
                                        }
                                    }
                                    else
                                    {
                                        prevPagingInfo = "Paged=TRUE";
                                    }
                                    // No previous link is created on page 1. The target page index
                                    // is one less than the current page but never below 1, so page
                                    // 2 leads to 1 and page 5 leads to 4.
                                    if (this._currentPage != 1)
                                    {
                                        this._hlPrev = new HyperLink();
                                        this._hlPrev.Visible = true;
                                        this._hlPrev.Text = this._previousLinkName;
                                        int prevPageIndex = this._currentPage <= 2 ? 1 : this._currentPage - 1;
                                        string prevPageUrl = this._currentPage < 1 ? string.Empty : AppendCurrentPageinfoToUrl(this.Page.Request.QueryString, prevPagingInfo, prevPageIndex);

                                        this._hlPrev.NavigateUrl = prevPageUrl;
                                        this.Controls.Add(this._hlPrev);
                                    }

                                    // The next link exists only while the processor does not
                                    // report the end of the list. It carries the last-row token
                                    // built above and the current page number plus one.
                                    if (!this._receiver.IsEndOfList)
                                    {
                                        this._hlNext = new HyperLink();
                                        this._hlNext.Visible = true;
                                        this._hlNext.Text = this._nextLinkName;
                                        string nextPageUrl = this._currentPage > this._totalPages ? string.Empty : AppendCurrentPageinfoToUrl(this.Page.Request.QueryString, pagingInfo, this._currentPage + 1);
                                        this._hlNext.NavigateUrl = nextPageUrl;
                                        this.Controls.Add(this._hlNext);
                                    }


                                    // Used in case of list search.Hide the Page number information
                                    this._pageLinksBeforeCurrent = new Dictionary<string, string>();
                                    // Both dictionaries are left empty so that the pagination
                                    // loops still run but write no numbered links in this mode.
                                    // _lblCurrentPage stays null, so no page number is written
                                    // either.
                                    this._pageLinksAfterCurrent = new Dictionary<string, string>();
                                }
                            }
                            else if (this._receiver.TotalRecordCount > 0)
                            {
                                // A single page of results gets only a page-number label. No
                                // previous or next link is created, so both pagination bars are
                                // skipped at render time and the page-link dictionaries are never
                                // read.
                                this._currentPageNo = 1;
                                this._totalPages = 1;
                                this._lblCurrentPage = new Label();
                                this._lblCurrentPage.Text = this._currentPageNo.ToString(CultureInfo.InvariantCulture);
                                this.Controls.Add(this._lblCurrentPage);
                            }


                            //Render Html Resuts
                            if (this._currentView.ViewType == SearchResultViewType.ListView)
                            {
                                DataTable searchResult = this._receiver.SearchResult;

                                FieldCollection displayFields = this._currentView.DisplayFields;


                                // The wrapper instance is used only for its assembly-qualified
                                // type name. The ObjectDataSource creates its own instance from
                                // that name and calls GetData and GetCount with the parameters
                                // added in dsFilterValues_Selecting.
                                DataTableWrapper dataTableWrapper = new DataTableWrapper();


                                ObjectDataSource dsFilterValues = new ObjectDataSource();
                                // This ID must match the DataSourceID given to the grid below. The
                                // grid finds its data through that ID when it binds.
                                dsFilterValues.ID = "dsFilterValues";
                                //objectDatasource to retrieve Distinct Column values as per your requirement.
                                dsFilterValues.TypeName = dataTableWrapper.GetType().AssemblyQualifiedName;
                                dsFilterValues.SelectMethod = "GetData";

                                //intercept the objectdatasource
                                dsFilterValues.Selecting += new ObjectDataSourceSelectingEventHandler(this.dsFilterValues_Selecting);
                                dsFilterValues.SelectCountMethod = "GetCount";

                                this.Controls.Add(dsFilterValues);


                                // Columns are added by hand because AutoGenerateColumns is off.
                                // _workEmailColumnID starts at -1 and goes up once for each column
                                // added up to and including the work email column, so it ends as
                                // that column's zero-based index. For example, picture, name,
                                // Department and WorkEmail columns give -1+4 = 3.
                                this._searchResultsList = new SPGridView();
                                this._searchResultsList.AutoGenerateColumns = false;

                                // Added Filter arrow for assigning the value from Related Web Controls by this mechanism

                                this._searchResultsList.AllowFiltering = true;
                                this._searchResultsList.AllowFiltering = false;

                                //sorting turned on:
                                this._searchResultsList.AllowSorting = true;
                                // RowDataBound fills in presence markup, the My Site link, the
                                // picture size and the mail link for each row. Sorting turns a
                                // header click into a redirect that carries the new sort.
                                this._searchResultsList.RowDataBound += new GridViewRowEventHandler(this._searchResultsList_RowDataBound);
                                this._searchResultsList.Sorting += new GridViewSortEventHandler(this._searchResultsList_Sorting);
                                this._searchResultsList.ID = "searchResultsList";
                                this._searchResultsList.DataSourceID = "dsFilterValues";

                                // When the view asks for it, the picture column is added first. It
                                // uses the view's ImageDimension for both width and height.
                                if (this._currentView.ShowMySiteImage)
                                {
                                    TemplateField templateFieldPictureColumnTemplate = new TemplateField();
                                    templateFieldPictureColumnTemplate.ItemTemplate = new CustomGridViewTemplate(Common.Constants.PropertyDisplayNamePicture, "Image", this._currentView.ImageDimension, this._currentView.ImageDimension);

                                    templateFieldPictureColumnTemplate.HeaderText = Common.Constants.PropertyDisplayNamePicture;
                                    templateFieldPictureColumnTemplate.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
                                    this._searchResultsList.Columns.Add(templateFieldPictureColumnTemplate);
                                    this._workEmailColumnID++;
                                }

                                TemplateField templateFieldColumnTemplate = new TemplateField();
                                // The name column is always added. It uses the preferred-name
                                // template with or without a My Site link, depending on the view.
                                // Its header text differs between user-profile and list sources,
                                // but its sort expression is always the preferred-name property.
                                if (this._currentView.ShowMySiteLink)
                                {
                                    templateFieldColumnTemplate.ItemTemplate = new CustomGridViewTemplate(Common.Constants.PropertyDisplayNamePreferredName, "OPandName");
                                }
                                else
                                {
                                    templateFieldColumnTemplate.ItemTemplate = new CustomGridViewTemplate(Common.Constants.PropertyDisplayNamePreferredName, "OPandNameWithOutLink");
                                }
                                templateFieldColumnTemplate.HeaderText = (this._searchInfo.DataSourceType == Common.UserDataSource.UserProfile ? Common.Constants.PropertyDisplayNamePreferredName : Common.Constants.PropertyDisplayNamePreferredNameInList);
                                templateFieldColumnTemplate.SortExpression = Common.Constants.PropertyNamePreferredName;
                                templateFieldColumnTemplate.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
                                this._searchResultsList.Columns.Add(templateFieldColumnTemplate);
                                this._workEmailColumnID++;

                                // filterFields builds a comma-separated list that starts with the
                                // preferred name. Inside the loop, the preferred-name and URL
                                // fields are skipped, so they get neither a bound column nor a
                                // second filter entry.
                                StringBuilder filterFields = new StringBuilder();
                                filterFields.Append(Common.Constants.PropertyNamePreferredName).Append(",");
                                foreach (Field field in displayFields)
                                {
                                    if (string.Compare(field.Name, Common.Constants.PropertyNamePreferredName, StringComparison.OrdinalIgnoreCase) != 0 && string.Compare(field.Name, Common.Constants.PropertyNameUrl, StringComparison.OrdinalIgnoreCase) != 0)
                                    {
                                        filterFields.Append(field.Name).Append(",");
                                        BoundField boundField = new BoundField();
                                        boundField.DataField = field.Name;
                                        // Multivalued fields and fields listed in
                                        // DefaultSortExcludeFields get no sort expression, so
                                        // their headers cannot be clicked to sort.
                                        if (!field.IsMultivalued && !Common.Constants.DefaultSortExcludeFields.Contains(field.Name))
                                        {
                                            boundField.SortExpression = field.Name;
                                        }

                                        boundField.HeaderText = field.DisplayName;
                                        boundField.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
                                        boundField.HeaderStyle.Wrap = false;
                                        this._searchResultsList.Columns.Add(boundField);
                                        // The index counter stops once the work email column has
                                        // been counted. The flag is set after the increment, so
                                        // that column's own position is included in the index.
                                        if (!this._isWorkEmailPresent)
                                        {
                                            this._workEmailColumnID++;
                                        }

                                        if (string.Compare(field.Name, Common.Constants.PropertyNameWorkEmail, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            this._isWorkEmailPresent = true;
                                        }

                                    }
                                }
                                // Drops the trailing comma; the preferred name is always appended
                                // first, so there is always at least one character to remove. In
                                // the format set below, {1} takes the filtered field's name and
                                // {0} the chosen value, producing expressions such as Department=
                                // 'Sales'.
                                filterFields.Remove(filterFields.Length - 1, 1);
                                //The list of fields that we wants to display in FilterDropDown.
                                this._searchResultsList.FilterDataFields = filterFields.ToString();

                                //custom event created to handle the selection of filter values.
                                this._searchResultsList.FilteredDataSourcePropertyName = "FilterExpression";
                                //Custom format for filtered data
                                this._searchResultsList.FilteredDataSourcePropertyFormat = "{1}= '{0}'";

                                this.Controls.Add(this._searchResultsList);
                                // databind search results
                                if (!this.Page.IsPostBack)
                                {

                                    // The sort state comes from listsortfield and listsortorder,
                                    // which the sorting redirect writes. The value "2" means
                                    // descending; any other value, or none, means ascending. Sort
                                    // raises the grid's Sorting event, but that handler acts only
                                    // on postbacks, so no redirect happens on this first request.
                                    string sortInfo = this.Page.Request.QueryString["listsortorder"];
                                    string sortField = this.Page.Request.QueryString["listsortfield"];


                                    SortDirection direction;
                                    if (sortInfo == "2")
                                    {
                                        direction = SortDirection.Descending;
                                    }
                                    else
                                    {
                                        direction = SortDirection.Ascending;
                                    }
                                    this._searchResultsList.Sort(sortField, direction);
                                    this._searchResultsList.DataBind();
                                }
                            }


                            else
                            {
                                // Card view runs Search a second time, writing its output into a
                                // StringWriter. The output is transformed with the view's XSLT and
                                // an argument list built from the view. Empty output sets the
                                // no-data notice instead, which makes Render show only that
                                // notice.
                                this._cardViewContent = new Literal();
                                using (StringWriter resultWriter = new StringWriter(CultureInfo.InvariantCulture))
                                {
                                    this._receiver.Search(resultWriter);
                                    string pagedCardViewContent = resultWriter.ToString();
                                    if (!string.IsNullOrEmpty(pagedCardViewContent))
                                    {
                                        XsltArgumentList argList = XsltTransformation.CreateXsltArgumentList(this._currentView);
                                        this._cardViewContent.Text = XsltTransformation.GetTransformedHtml(pagedCardViewContent, this._currentView.Xslt, argList);
                                    }
                                    else
                                    {
                                        this._message.Text = (string)(HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Result_NoDataToDisplay_Msg", CultureInfo.CurrentCulture));
                                    }
                                }
                            }


                        }
                        catch (Exception ex)
                        {
                            // Any failure in search, paging or grid setup shows a fixed red error
                            // span. Controls already added stay in Controls, but Render sees the
                            // message and writes only the message.
                            this._message.Text = string.Format(CultureInfo.InvariantCulture, "<span style='color:red'>{0}</span>", Common.Constants.ErrorMsgStd);
                            TraceProvider.WriteTrace(ex, this.GetType());
                        }
                    }
                    else
                    {
                        // No search key and no start record in the query string means no search
                        // has been requested yet, so only the select-filter notice is shown.
                        this._message.Text = (string)(HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Result_SelectFilter_Msg", CultureInfo.CurrentCulture));
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures that reach this outer catch, including errors from the licensing check,
                // show the standard error text followed by the exception's own message.
                this._message.Text = (string)(HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Result_ErrorMsgStd", CultureInfo.CurrentCulture)) + ".<br />Details: " + ex.Message;
                TraceProvider.WriteTrace(ex, this.GetType());
            }
        }

        /// <summary>
        /// Builds the page url with the paging information and page number
        /// </summary>
        /// <param name="queryStringCollection"></param>
        /// <param name="pagingInfo"></param>
        /// <param name="currentPage"></param>
        /// <returns></returns>
        private string AppendCurrentPageinfoToUrl(NameValueCollection queryStringCollection, string pagingInfo, int currentPage)
        {
            // Rebuilds the current query string, leaving out the start-record and page keys. It
            // then appends the encoded paging token as the start record and the page number as the
            // page key. Each kept key and value is encoded with UrlKeyValueEncode. Only
            // list-source paging uses this overload.
            StringBuilder sb = new StringBuilder();
            bool first = true;
            foreach (string key in queryStringCollection.Keys)
            {
                if (!key.ToLowerInvariant().Equals(Constants.QsStartRecord) && !key.ToLowerInvariant().Equals(Constants.QsPage.ToLowerInvariant()))
                {
                    sb.Append(first ? string.Empty : "&");
                    sb.Append(Utilities.UrlKeyValueEncode(key));
                    sb.Append("=");
                    sb.Append(Utilities.UrlKeyValueEncode(queryStringCollection[key]));
                    first = false;
                }
            }
            sb.Append(first ? string.Empty : "&");
            sb.Append(Constants.QsStartRecord);
            sb.Append("=");
            sb.Append(Utilities.UrlKeyValueEncode(pagingInfo));
            sb.Append("&");
            sb.Append(Constants.QsPage);
            sb.Append("=");
            sb.Append(currentPage);
            // The base is everything up to and including the first '?'. If the URL had no '?',
            // IndexOf returns -1 and Substring(0, 0) gives an empty base, so only the query text
            // would be returned.
            string path = this.Page.Request.Url.ToString();
            int index = path.IndexOf("?", StringComparison.Ordinal);
            string returnUrl = path.Substring(0, index + 1);
            return returnUrl + sb.ToString();
        }

        /// <summary>
        /// Set to Javascript links and CSS Links
        /// </summary>
        /// <param name="e">Event Arguments</param>
        [AspNetHostingPermission(SecurityAction.LinkDemand, Level = AspNetHostingPermissionLevel.Minimal)]
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        [AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal)]
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        protected override void OnPreRender(EventArgs e)
        {
            try
            {
                // A script link and a stylesheet link are added on each request. The stylesheet
                // path uses the current UI culture's LCID, so 1033 gives
                // /_layouts/1033/styles/Themable/search.css. Adding to Page.Header needs a
                // server-side head element; if anything here throws, the catch sets the standard
                // error text, and Render then shows only that text.
                base.OnPreRender(e);
                ScriptLink script = new ScriptLink();
                script.Language = "javascript";
                script.Name = "BraleTo/VelnoVo/VelnoVoScript.js";
                this.Controls.Add(script);

                // Dynamic addition of css link with current currentUICulture information
                string strCSS = "/_layouts/" + Thread.CurrentThread.CurrentUICulture.LCID + "/styles/Themable/search.css";
                HtmlLink link = new HtmlLink();
                link.Attributes.Add("type", "text/css");
                link.Attributes.Add("rel", "stylesheet");
                link.Attributes.Add("href", strCSS);
                this.Page.Header.Controls.Add(link);
            }
            catch (Exception ex)
            {
                this._message.Text = ((string)(HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Result_ErrorMsgStd", CultureInfo.CurrentCulture)));
                TraceProvider.WriteTrace(ex, this.GetType());
            }
        }

        /// <summary>
        /// Looks up a key in the global resource file using the current culture. This lets the
        /// ResourcesAttribute keys on the properties above be resolved to localized names,
        /// categories and descriptions.
        /// </summary>
        public override string LoadResource(string id)
        {
            return (string)(HttpContext.GetGlobalResourceObject("VelnoVo", id, CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// render the webpart
        /// </summary>
        /// <param name="writer">HtmlTextWriter object</param>
        protected override void Render(HtmlTextWriter writer)
        {
            try
            {
                // EnsureChildControls makes sure CreateChildControls has run. A missing view or
                // any message text means only the message is written, so every error or notice
                // path above replaces the whole result layout.
                this.EnsureChildControls();
                if (this._currentView == null || !string.IsNullOrEmpty(this._message.Text))
                {
                    this._message.RenderControl(writer);
                    return;
                }
                writer.Write("<table cellpadding='0' cellspacing='5' style='margin-bottom:10px; width:100%;'>");

                // When there are results, the statistics row opens a nested table. The end of
                // Render closes it under the same condition, after the pagination and content.
                if (this._receiver != null && this._receiver.TotalRecordCount > 0)
                {
                    writer.Write("<tr><td><table cellpadding='0' cellspacing='5' style='margin-bottom:10px; width:100%;'>"
                        + "<tr><td class='srch-stats'>");
                    if (this._receiver != null)
                    {
                        writer.Write("&nbsp;");


                        // For SharePoint list sources, the range comes from the page number and
                        // the item count of this page: page 3 at 10 per page with 7 items shows
                        // 21-27. For other sources, the range runs from StartRecord to
                        // StartRecord+PageSize-1, capped at the total: start 21, size 10, total 45
                        // shows 21-30, and start 41 shows 41-45. A start of 0 or less is shown as
                        // 1.
                        if (this._searchInfo.DataSourceType == Common.UserDataSource.SharePointList)
                        {
                            int currentpagefirstrow = 0;
                            int currentpagelastrow = 0;
                            GetFirstandLastItemNumber(this._currentPage - 1, this._receiver.ItemsInCurrentSearch, this._searchInfo.PageSize, out currentpagefirstrow, out currentpagelastrow);
                            writer.Write((string)(HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Result_Results_Text", CultureInfo.CurrentCulture)) + " <b>" + currentpagefirstrow
                                + "-" + currentpagelastrow + "</b>");
                        }
                        else
                        {   
                        writer.Write((string)(HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Result_Results_Text", CultureInfo.CurrentCulture)) + " <b>" + (this._searchInfo.StartRecord <= 0 ? 1 : this._searchInfo.StartRecord)
                            + "-" + (this._searchInfo.StartRecord + this._searchInfo.PageSize > this._receiver.TotalRecordCount ? this._receiver.TotalRecordCount : this._searchInfo.StartRecord + this._searchInfo.PageSize - 1) + "</b>");
                        }
                    }
                    writer.Write("</td></tr>"
                        + "<tr><td height='5px'></td></tr>");

                }

                // List view always writes both pagination bars around the grid. Card view writes
                // the bars too, but writes its content row only when the literal was built.
                if (this._currentView.ViewType == SearchResultViewType.ListView)
                {
                    this.RenderPaginationTop(writer);
                    writer.Write("<tr><td style='height:5px;'></td></tr>");
                    writer.Write("<tr><td>");
                    this._searchResultsList.RenderControl(writer);
                    writer.Write("</td></tr>"
                        + "<tr><td style='height:5px;'></td></tr>");
                    this.RenderPaginationBottom(writer);
                }
                if (this._currentView.ViewType == SearchResultViewType.CardView)
                {
                    this.RenderPaginationTop(writer);
                    if (this._cardViewContent != null)
                    {
                        writer.Write("<tr><td style='height:5px;'></td></tr>");
                        writer.Write("<tr><td>");
                        this._cardViewContent.RenderControl(writer);
                        writer.Write("</td></tr>");
                        writer.Write("<tr><td style='height:5px;'></td></tr>");
                    }
                    this.RenderPaginationBottom(writer);
                }
                writer.Write("</table>");
                // Closes the nested table opened in the statistics block. The condition matches
                // the one that opened it.
                if (this._receiver != null && this._receiver.TotalRecordCount > 0)
                {
                    writer.Write("</td></tr></table>");
                }

            }
            catch (Exception ex)
            {
                this._message.Text = (string)(HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Result_ErrorMsgStd", CultureInfo.CurrentCulture));
                this._message.RenderControl(writer);
                TraceProvider.WriteTrace(ex, this.GetType());
            }
        }

        /// <summary>
        /// Builds the page url with the start record
        /// </summary> 
        /// <param name="queryStringCollection"></param>
        /// <param name="startAt"></param>
        private string AppendCurrentPageinfoToUrl(NameValueCollection queryStringCollection, int startAt)
        {
            StringBuilder sb = new StringBuilder();
            bool first = true;
            foreach (string key in queryStringCollection.Keys)
            {
                if (!key.ToLowerInvariant().Equals(Constants.QsStartRecord))
                {
                    sb.Append(first ? string.Empty : "&");
                    sb.Append(Utilities.UrlKeyValueEncode(key));
                    sb.Append("=");
                    sb.Append(Utilities.UrlKeyValueEncode(queryStringCollection[key]));
                    first = false;
                }
            }
            sb.Append(first ? string.Empty : "&");
            sb.Append(Constants.QsStartRecord);
            sb.Append("=");
            sb.Append(startAt);
            string path = this.Page.Request.Url.ToString();
            int index = path.IndexOf("?", StringComparison.Ordinal);
            string returnUrl = path.Substring(0, index + 1);
            return returnUrl + sb.ToString();
        }

        /// <summary>
        /// Builds the page url with the start record and the list sort field and order
        /// </summary>
        /// <param name="queryStringCollection"></param>
        /// <param name="startAt"></param>
        /// <param name="listSortField"></param>
        /// <param name="listSortOrder"></param>
        private string AppendCurrentPageinfoToUrl(NameValueCollection queryStringCollection, int startAt, string listSortField, SortOrder listSortOrder)
        {
            // Rebuilds the current query string, leaving out the start-record, sort-field and
            // sort-order keys. It then appends the given start record, the encoded sort field and
            // the numeric value of the sort order. The Sorting handler calls it with start 1, so a
            // new sort always goes back to the first page.
            StringBuilder sb = new StringBuilder();
            bool first = true;
            foreach (string key in queryStringCollection.Keys)
            {
                if (!key.ToLowerInvariant().Equals(Constants.QsStartRecord) && !key.ToLowerInvariant().Equals(Constants.QsListSortField) && !key.ToLowerInvariant().Equals(Constants.QsListSortOrder))
                {
                    sb.Append(first ? string.Empty : "&").Append(Utilities.UrlKeyValueEncode(key)).Append("=").Append(Utilities.UrlKeyValueEncode(queryStringCollection[key]));
                    first = false;
                }
            }

            sb.Append(first ? string.Empty : "&").Append(Constants.QsStartRecord).Append("=").Append(startAt);
            sb.Append("&").Append(Constants.QsListSortField).Append("=").Append(Utilities.UrlKeyValueEncode(listSortField));
            sb.Append("&").Append(Constants.QsListSortOrder).Append("=").Append((int)listSortOrder);

            string path = this.Page.Request.Url.ToString();
            int index = path.IndexOf("?", StringComparison.Ordinal);
            string returnUrl = path.Substring(0, index + 1);
            return returnUrl + sb.ToString();
        }

        /// <summary>
        /// To calculate start row index and last row index to display sort results
        /// </summary>
        /// <param name="PageIndex">PageIndex</param>
        /// <param name="ItemsCount">Record Count Index</param>
        /// <param name="PageSize">Page Size</param>
        /// <param name="currentPageFirstRow">CurrentPageFirstRow</param>
        /// <param name="currentPageLastRow">return Current Page _Last row index</param>
        internal static void GetFirstandLastItemNumber(int PageIndex, int ItemsCount, int PageSize, out int currentPageFirstRow, out int currentPageLastRow)
        {
            // PageIndex is zero-based, so index 2 with size 10 gives a first row of 21. A short
            // page (ItemsCount below PageSize) ends at first+ItemsCount-1, otherwise at
            // first+PageSize-1. With zero items, the last row comes out one less than the first.
            currentPageFirstRow = ((PageIndex) * PageSize) + 1;
            if (ItemsCount < PageSize)
            {
                currentPageLastRow = currentPageFirstRow + ItemsCount - 1;
            }
            else
            {
                currentPageLastRow = currentPageFirstRow + PageSize - 1;
            }
        }

        /// <summary>
        /// method from which a modified way of searching and view rendering is done
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event parameter</param>
        private void _searchResultsList_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                // Clearing the header row's CSS class removes the grid's default header styling.
                if (e.Row.RowType == DataControlRowType.Header)
                {
                    e.Row.CssClass = string.Empty;
                }

                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // Online presence needs both the view option and an lblOPField control from
                    // the name template. The label receives markup from GetOnlinePresenceString,
                    // built from the row's work email and row index, and is left unchanged when
                    // the email is empty.
                    if (this._currentView.ShowOnlinePresence && e.Row.FindControl("lblOPField") != null)
                    {
                        Label lblOp = (Label)e.Row.FindControl("lblOPField");
                        if (lblOp != null)
                        {
                            DataRowView drv = ((DataRowView)e.Row.DataItem);

                            // retrieves work email
                            string workEmail = drv[Common.Constants.PropertyNameWorkEmail].ToString();

                            if (!string.IsNullOrEmpty(workEmail))
                            {
                                string rowIndex = e.Row.RowIndex.ToString();

                                // creates online presence image and work email link
                                lblOp.Text = Common.Utilities.GetOnlinePresenceString(string.Empty, workEmail, rowIndex);
                            }

                            //Set the nowrap attribute for the table cell, which is the parent, so that the heading wont  be wrapped.

                            TableCell cell = lblOp.Parent as TableCell;
                            if (cell != null)
                            {
                                cell.Attributes.Add("nowrap", string.Empty);
                            }
                        }
                    }
                    if (this._currentView.ShowMySiteLink && e.Row.FindControl("hypMySiteLink") != null)
                    {
                        // The URL and preferred-name column names depend on whether the view's
                        // data source is the user profile store or a list. The row values found
                        // under those names overwrite the link's target and text.
                        string urlPropertyName = (this._currentView.DataSource == Common.UserDataSource.UserProfile ? Common.Constants.PropertyNameUrl : Common.Constants.PropertyNameUrlListData);
                        string preferedNamePropertyName = (this._currentView.DataSource == Common.UserDataSource.UserProfile ? Common.Constants.PropertyNamePreferredName : Common.Constants.PropertyNamePreferredNameListData);

                        HyperLink hyperlink = (HyperLink)e.Row.FindControl("hypMySiteLink");
                        if (hyperlink != null)
                        {
                            DataRowView drv = ((DataRowView)e.Row.DataItem);
                            if (drv[urlPropertyName] != null)
                            {
                                hyperlink.NavigateUrl = drv[urlPropertyName].ToString();
                            }
                            if (drv[preferedNamePropertyName] != null)
                            {
                                hyperlink.Text = drv[preferedNamePropertyName].ToString();
                            }
                        }
                    }

                    //setting up the Image Width and Height.
                    if (e.Row.FindControl("imgProfilePicture") != null)
                    {
                        // Each row's picture is sized in pixels from the view's ImageDimension,
                        // the same value given to the picture template.
                        Image image = (Image)e.Row.FindControl("imgProfilePicture");
                        if (image != null)
                        {
                            image.Width = Unit.Pixel(this._currentView.ImageDimension);
                            image.Height = Unit.Pixel(this._currentView.ImageDimension);
                        }
                    }

                    // makes work email hyperlink
                    if (this._isWorkEmailPresent && (this._workEmailColumnID < e.Row.Cells.Count))
                    {
                        // The cell is found by the work email column index worked out during
                        // column setup. The check against Cells.Count skips rows that have fewer
                        // cells. The cell's text becomes both the mailto target, after trimming,
                        // and the visible link text.
                        e.Row.Cells[this._workEmailColumnID].Text = "<a href=\"mailto:" + e.Row.Cells[this._workEmailColumnID].Text.Trim() + "\" >" + e.Row.Cells[this._workEmailColumnID].Text + "</a>";
                    }
                }

            }
            catch (Exception ex)
            {
                // A failure in any row sets the standard error text. When this happens during
                // binding before rendering, Render shows only that text.
                this._message.Text = (string)(HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Result_ErrorMsgStd", CultureInfo.CurrentCulture));
                TraceProvider.WriteTrace(ex, this.GetType());
            }
        }

        /// <summary>
        /// method to implement paging by setting new page index
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event parameter</param>
        private void _searchResultsList_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                // Copies the requested page index onto the grid. Any exception sets the standard
                // error text.
                this._searchResultsList.PageIndex = e.NewPageIndex;
            }
            catch (Exception ex)
            {
                this._message.Text = (string)(HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Result_ErrorMsgStd", CultureInfo.CurrentCulture));
                TraceProvider.WriteTrace(ex, this.GetType());
            }
        }

        /// <summary>
        /// sorting the search results
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event Parameter</param>
        private void _searchResultsList_Sorting(object sender, GridViewSortEventArgs e)
        {
            try
            {

                // On a postback, a header click becomes a redirect to the same page with start
                // record 1 plus the sort expression and order. The new sort then travels in the
                // query string and is applied by the first-request branch of CreateChildControls.
                // Calls raised by Sort on the first request are ignored because IsPostBack is
                // false.
                if (this.Page.IsPostBack)
                {
                    //to Persists ListSortOrder and ListSortField
                    SortOrder so = e.SortDirection == SortDirection.Descending ? SortOrder.Descending : SortOrder.Ascending;

                    this._currentPageNo = 1;
                    string returnUrl = this.AppendCurrentPageinfoToUrl(this.Page.Request.QueryString, 1, e.SortExpression, so);

                    //redirects to new page after getting page url 
                    this.Page.Response.Redirect(returnUrl, false);
                    // Passing false to Redirect does not end the response, so execution continues
                    // here. The flag makes any data selection still made in this request start at
                    // row 1.
                    this._isSorting = true;
                }
            }
            catch (Exception ex)
            {
                this._message.Text = (string)(HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Result_ErrorMsgStd", CultureInfo.CurrentCulture));
                TraceProvider.WriteTrace(ex, this.GetType());
            }
        }

        private void dsFilterValues_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            //Custom event created after sorting for conserving the sorting event value on filter event.
            try
            {
                // Sort field and order are read from the query string, falling back to the search
                // settings. Each parameter is added only when the key is not already present, so a
                // repeated Selecting call in one request never adds a key twice.
                string sortInfo = this.Page.Request.QueryString["listsortorder"];
                string sortField = this.Page.Request.QueryString["listsortfield"];
                string queryStartRecord = this.Page.Request.QueryString["start1"];
                int startRecord;
                // A start1 value that is missing or not an integer gives a start row of 0.
                if (!int.TryParse(queryStartRecord, out startRecord))
                {
                    startRecord = 0;
                }

                // Enum.Parse accepts a member name or a numeric string, so the numeric order
                // written by the sort URL parses. A non-numeric name that matches no member
                // throws, and the catch below handles it.
                SortOrder currentSortOrder = string.IsNullOrEmpty(sortInfo) ? this._searchInfo.SortOrder : (SortOrder)Enum.Parse(typeof(SortOrder), sortInfo);

                if (!e.InputParameters.Contains("sortField"))
                {
                    e.InputParameters.Add("sortField", string.IsNullOrEmpty(sortField) ? this._searchInfo.SortField : sortField);
                }
                if (!e.InputParameters.Contains("sortOrder"))
                {
                    e.InputParameters.Add("sortOrder", currentSortOrder);
                }
                if (!e.InputParameters.Contains("queryString"))
                {
                    e.InputParameters.Add("queryString", this.Page.Request.QueryString);
                }
                if (!e.InputParameters.Contains("startRowIndex"))
                {
                    // After a sort in this request, the start row is forced to 1 instead of the
                    // value in the query string.
                    if (this._isSorting)
                    {
                        e.InputParameters.Add("startRowIndex", 1);
                    }
                    else
                    {
                        e.InputParameters.Add("startRowIndex", startRecord);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while preparing parameters sets the standard error text. The data
                // source then proceeds with whatever parameters were added before the failure.
                this._message.Text = (string)(HttpContext.GetGlobalResourceObject("VelnoVo", "WebPart_Result_ErrorMsgStd", CultureInfo.CurrentCulture));
                TraceProvider.WriteTrace(ex, this.GetType());
            }
        }

        /// <summary>
        /// To Render Pagination at Top
        /// </summary>
        /// <param name="writer">Html Writer</param>
        private void RenderPaginationTop(HtmlTextWriter writer)
        {
            // Nothing is written when neither a previous nor a next link exists. That also keeps
            // the loops from reading page-link dictionaries that are never created on single-page
            // results. Page-link URLs are attribute-encoded, and the keys are page numbers written
            // as link text.
            if (this._hlNext != null || this._hlPrev != null)
            {
                writer.Write("<tr><td class='srch-Page srch-Page-bg' style='padding:5px'>");
                if (this._hlPrev != null)
                {
                    this._hlPrev.RenderControl(writer);
                }

                foreach (string key in this._pageLinksBeforeCurrent.Keys)
                {
                    writer.Write("<a href='" + HttpUtility.HtmlAttributeEncode(this._pageLinksBeforeCurrent[key]) + "'>" + key + "</a>");
                }
                if (this._lblCurrentPage != null)
                {
                    // The current page is written in bold, without a link, between the two link
                    // sets.
                    writer.Write("<STRONG>" + this._lblCurrentPage.Text + "</STRONG>");
                }
                foreach (string key in this._pageLinksAfterCurrent.Keys)
                {
                    writer.Write("<a href='" + HttpUtility.HtmlAttributeEncode(this._pageLinksAfterCurrent[key]) + "'>" + key + "</a>");
                }
                if (this._hlNext != null)
                {
                    this._hlNext.RenderControl(writer);
                }
                writer.Write("</td></tr>");
            }
        }

        /// <summary>
        /// To Render Pagination at Bottom
        /// </summary>
        /// <param name="writer">Html Writer</param>
        private void RenderPaginationBottom(HtmlTextWriter writer)
        {
            // Writes the same bar as the top pagination under the results, except that the links
            // before the current page carry float:left. The same null checks guard the links, the
            // label and the dictionaries.
            if (this._hlNext != null || this._hlPrev != null)
            {
                writer.Write("<tr><td class='srch-Page srch-Page-bg' style='padding:5px'>");
                if (this._hlPrev != null)
                {
                    this._hlPrev.RenderControl(writer);
                }

                foreach (string key in this._pageLinksBeforeCurrent.Keys)
                {
                    writer.Write("<a style='float:left' href='" + HttpUtility.HtmlAttributeEncode(this._pageLinksBeforeCurrent[key]) + "'>" + key + "</a>");
                }
                if (this._lblCurrentPage != null)
                {
                    // The current page is written in bold, without a link, between the two link
                    // sets.
                    writer.Write("<STRONG>" + this._lblCurrentPage.Text + "</STRONG>");
                }
                foreach (string key in this._pageLinksAfterCurrent.Keys)
                {
                    writer.Write("<a href='" + HttpUtility.HtmlAttributeEncode(this._pageLinksAfterCurrent[key]) + "'>" + key + "</a>");
                }
                if (this._hlNext != null)
                {
                    this._hlNext.RenderControl(writer);
                }
                writer.Write("</td></tr>");
            }
        }
    }
}
