/*
 * Holds the settings of one people-directory search view (which fields to show and filter on, the
 * XSLT that renders results, layout, sorting, paging and where user data comes from) and fills
 * them either with built-in defaults or from an item of a SharePoint view list. The constructor
 * chosen decides the path: no argument gives defaults, an id loads the item through ViewData, and
 * an item is mapped column by column in MapListItemFields. Static helpers list all views, pick the
 * default view or the one named in a query string, check view names for duplicates, and add or
 * delete view items through ViewData. EnsureList checks the current user's rights and creates the
 * view list when it is missing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using BraleTo.SharePoint.PeopleDirectory.Common;
using BraleTo.SharePoint.PeopleDirectory.Data;

namespace BraleTo.SharePoint.PeopleDirectory
{
    /// <summary>
    /// A view built from a null SPListItem skips all mapping, so its fields keep their type
    /// defaults (id 0, null strings and collections) rather than the values set in
    /// AssignDefaultFieldValues.
    /// </summary>
    internal class SearchView
    {
        #region variables

        /// <summary>
        /// Set to -1 for a view made from built-in defaults rather than from a stored list item.
        /// </summary>
        private int _id;
        private string _name;
        private FieldCollection _displayFields;
        private FieldCollection _filterFields;
        private string _xslt;
        private SearchResultViewType _viewType;
        private bool _isDefaultView;
        private bool _showOnlinePresence;
        private bool _showMySiteImage;
        private int _imageDimension;
        private string _sortField;
        private SortOrder _sortOrder;
        private int _pageSize;
        private SearchFilterType _filterType;
        private bool _showMySiteLink;
        /// <summary>
        /// Chooses how MapListItemFields resolves the field names, either as user profile
        /// properties or as columns of the list at _userInfoList.
        /// </summary>
        private UserDataSource _dataSource;
        /// <summary>
        /// Holds a URL read from the view item; it is empty when the column has no value and is
        /// only passed on when the data source is not UserProfile.
        /// </summary>
        private string _userInfoList;

        #endregion

        #region properties

        public int Id
        {
            get { return _id; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public FieldCollection DisplayFields
        {
            get { return _displayFields; }
            set { _displayFields = value; }
        }

        public FieldCollection FilterFields
        {
            get { return _filterFields; }
            set { _filterFields = value; }
        }

        public string Xslt
        {
            get { return _xslt; }
            set { _xslt = value; }
        }

        public SearchResultViewType ViewType
        {
            get { return _viewType; }
            set { _viewType = value; }
        }

        public bool IsDefaultView
        {
            get { return _isDefaultView; }
            set { _isDefaultView = value; }
        }

        public bool ShowOnlinePresence
        {
            get { return _showOnlinePresence; }
            set { _showOnlinePresence = value; }
        }

        public bool ShowMySiteImage
        {
            get { return _showMySiteImage; }
            set { _showMySiteImage = value; }
        }

        public int ImageDimension
        {
            get { return _imageDimension; }
            set { _imageDimension = value; }
        }

        public string SortField
        {
            get { return _sortField; }
            set { _sortField = value; }
        }

        internal SortOrder SortOrder
        {
            get { return _sortOrder; }
            set { _sortOrder = value; }
        }

        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        public bool ShowMySiteLink
        {
            get { return _showMySiteLink; }
            set { _showMySiteLink = value; }
        }
        
        /// <summary>
        /// True only when the view has at least one filter field; a null collection and an empty
        /// one both give false.
        /// </summary>
        public bool ShowFilterButton
        {
            get
            {
                if (_filterFields == null || _filterFields.Count == 0)
                {
                    return false;
                }

                return true;
            }
        }

        public SearchFilterType FilterType
        {
            get { return _filterType; }
            set { _filterType = value; }
        }

        public UserDataSource DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }

        public string UserInfoListUrl
        {
            get { return _userInfoList; }
            set { _userInfoList = value; }
        }

        #endregion

        #region constructors

        /// <summary>
        /// Gives an unsaved view filled with built-in defaults and an id of -1.
        /// </summary>
        public SearchView()
        {
            AssignDefaultFieldValues();
        }

        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public SearchView(int id)
        {
            // Any negative id gives built-in defaults without touching the list; zero and above
            // load the stored item, and if GetViewItem returns null the mapping is skipped and the
            // fields keep their type defaults.
            if (id >= 0)
            {
                SPListItem item = ViewData.Instance.GetViewItem(id);

                MapListItemFields(item);
            }
            else
            {
                AssignDefaultFieldValues();
            }
        }

        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        public SearchView(SPListItem item)
        {
            if (item != null)
            {
                MapListItemFields(item);
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Sets every setting except _showOnlinePresence, _dataSource and _userInfoList, which keep
        /// their type defaults. The default XSLT is read from a file on each call.
        /// </summary>
        private void AssignDefaultFieldValues()
        {
            _id = -1;
            _name = string.Empty;
            // Each call builds new collections, so changes to one view's fields do not reach
            // another view.
            _displayFields = GetDefaultFieldsToDisplay();
            _filterFields = GetDefaultFilterFields();
            _xslt = Utilities.ReadFileContentToString(Constants.DefaultXsltFilePath);
            _viewType = SearchResultViewType.CardView;
            _isDefaultView = false;
            _showMySiteImage = true;
            _imageDimension = Constants.DefaultImageWidth;
            _sortField = Constants.PropertyNamePreferredName;
            _sortOrder = SortOrder.Ascending;
            _pageSize = Constants.DefaultPageSize;
            _filterType = SearchFilterType.FreeText;
            _showMySiteLink = true;
        }

        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        private void MapListItemFields(SPListItem item)
        {
            if (item != null)
            {
                // A missing column becomes an empty string before conversion, so calling ToString
                // on a null value is avoided; the same pattern repeats for the other typed columns
                // below.
                string strValue = (item[Constants.ListColumnNameId] == null) ? string.Empty : item[Constants.ListColumnNameId].ToString();
                _id = Utilities.ConvertStringToInt(strValue);
                _name = item[Constants.ListColumnNameViewName] as string;

                var strDisplayFields = item[Constants.ListColumnNameDisplayFields] as string;
                _displayFields = FieldCollection.CreateProfileFieldCollection(strDisplayFields, Constants.DelimiterDisplayFields, Constants.EscapeDelimiterDisplayFields);

                var strFilterFields = item[Constants.ListColumnNameFilterFields] as string;
                _filterFields = FieldCollection.CreateProfileFieldCollection(strFilterFields, Constants.DelimiterFilterFields, Constants.EscapeDelimiterFilterFields);

                _xslt = item[Constants.ListColumnNameXslt] as string;

                // A view saved with no XSLT, or with an empty one, falls back to the default XSLT
                // file.
                if (string.IsNullOrEmpty(_xslt))
                {
                    _xslt = Utilities.ReadFileContentToString(Constants.DefaultXsltFilePath);
                }

                strValue = (item[Constants.ListColumnNameViewType] == null) ? string.Empty : item[Constants.ListColumnNameViewType].ToString();
                _viewType = Utilities.ConvertStringToViewType(strValue);

                strValue = (item[Constants.ListColumnNameIsDefaultView] == null) ? string.Empty : item[Constants.ListColumnNameIsDefaultView].ToString();
                _isDefaultView = Utilities.ConvertStringToBool(strValue);

                strValue = (item[Constants.ListColumnNameShowOnlinePresence] == null) ? string.Empty : item[Constants.ListColumnNameShowOnlinePresence].ToString();
                _showOnlinePresence = Utilities.ConvertStringToBool(strValue);

                strValue = (item[Constants.ListColumnNameShowMySiteImage] == null) ? string.Empty : item[Constants.ListColumnNameShowMySiteImage].ToString();
                _showMySiteImage = Utilities.ConvertStringToBool(strValue);

                strValue = (item[Constants.ListColumnNameImageDimension] == null) ? string.Empty : item[Constants.ListColumnNameImageDimension].ToString();
                _imageDimension = Utilities.ConvertStringToInt(strValue);

                _sortField = item[Constants.ListColumnNameSortField] as string;

                strValue = (item[Constants.ListColumnNameSortOrder] == null) ? string.Empty : item[Constants.ListColumnNameSortOrder].ToString();
                _sortOrder = Utilities.ConvertStringToSortOrder(strValue);

                strValue = (item[Constants.ListColumnNamePageSize] == null) ? string.Empty : item[Constants.ListColumnNamePageSize].ToString();
                // Unlike the id and image size, the page size conversion is given
                // Constants.DefaultPageSize as its second argument.
                _pageSize = Utilities.ConvertStringToInt(strValue, Constants.DefaultPageSize);

                strValue = (item[Constants.ListColumnNameFilterType] == null) ? string.Empty : item[Constants.ListColumnNameFilterType].ToString();
                _filterType = Utilities.ConvertStringToSearchFilterType(strValue);

                strValue = (item[Constants.ListColumnNameShowMySiteLink] == null) ? string.Empty : item[Constants.ListColumnNameShowMySiteLink].ToString();
                _showMySiteLink = Utilities.ConvertStringToBool(strValue);

                // A missing column means UserProfile. Otherwise Enum.Parse accepts a member name
                // or a number, and it throws ArgumentException for text that is neither, which
                // ends construction of the view.
                _dataSource = item[Constants.ListColumnNameDataSourceType] == null ? UserDataSource.UserProfile : (UserDataSource)Enum.Parse(typeof(UserDataSource), item[Constants.ListColumnNameDataSourceType].ToString());
                _userInfoList = item[Constants.ListColumnNameUserInfoListUrl] == null ? string.Empty : item[Constants.ListColumnNameUserInfoListUrl].ToString();

                // Comes after _dataSource and _userInfoList are read, because the list-based
                // branch needs the list URL. Both branches set the display and filter collections
                // again from the same columns.
                if (_dataSource == UserDataSource.UserProfile)
                {
                    strDisplayFields = item[Constants.ListColumnNameDisplayFields] as string;
                    _displayFields = FieldCollection.CreateFieldCollectionFromPropertyNameList(strDisplayFields, Constants.DelimiterDisplayFields, Constants.EscapeDelimiterDisplayFields);

                    strFilterFields = item[Constants.ListColumnNameFilterFields] as string;
                    _filterFields = FieldCollection.CreateFieldCollectionFromPropertyNameList(strFilterFields, Constants.DelimiterFilterFields, Constants.EscapeDelimiterFilterFields);
                }
                else
                {
                    strDisplayFields = item[Constants.ListColumnNameDisplayFields] as string;
                    _displayFields = FieldCollection.CreateFieldCollectionFromPropertyNameListSharePointList(strDisplayFields, Constants.DelimiterDisplayFields, Constants.EscapeDelimiterDisplayFields, _userInfoList);

                    strFilterFields = item[Constants.ListColumnNameFilterFields] as string;
                    _filterFields = FieldCollection.CreateFieldCollectionFromPropertyNameListSharePointList(strFilterFields, Constants.DelimiterFilterFields, Constants.EscapeDelimiterFilterFields, _userInfoList);
                }
            }
        }

        /// <summary>
        /// Returns true when at least one item in the view list has exactly this name. It opens its
        /// own SPSite and SPWeb from the URL of the current context web and disposes both through
        /// the using blocks; the catch rethrows, so any failure, such as no current HTTP context or
        /// a missing list, reaches the caller unchanged.
        /// </summary>
        public static bool CheckForDuplicateViewName(string StrViewName)
        {
            try
            {
                bool flag = false;
                SPWeb web = SPControl.GetContextWeb(HttpContext.Current);
                string siteURL = web.Url;
                using (SPSite site = new SPSite(siteURL))
                {
                    using (SPWeb subWeb = site.OpenWeb())
                    {
                        SPQuery query = null;
                        SPListItemCollection lstColListItems;

                            query = new SPQuery();
                            // The CAML is built with the name escaped so that it compares as plain
                            // text.
                            query.Query = GetQueryForDuplicateViewName(StrViewName);
                            lstColListItems = subWeb.Lists[Constants.ViewListName].GetItems(query);
                            if (lstColListItems != null && lstColListItems.Count > 0)
                            {
                                flag = true;
                            }
                            else
                            {
                                flag = false;
                            }
                    }
                }
                return flag;
            }
            catch
            {
                throw;
            }
        }

        #region add, delete, update

        // Add a new SearchView to the view list
        public static int CreateView(Dictionary<string, string> fields)
        {
            // Returns whatever ViewData.AddListItem returns for the given column values.
            return ViewData.Instance.AddListItem(fields);
        }

        public static bool DeleteView(int id)
        {
            return ViewData.Instance.DeleteView(id);
        }

        #endregion

        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public static List<SearchView> GetAllViews()
        {
            try
            {
                // A CAML OrderBy with no Ascending attribute sorts ascending, so the views come
                // back ordered by view name.
                var camlTemplate = @"<OrderBy><FieldRef Name=""{0}"" /></OrderBy>";
                var camlQuery = string.Format(CultureInfo.InvariantCulture, camlTemplate, Constants.ListColumnNameViewName);

                var views = new List<SearchView>();

                var items = Utilities.GetCamlQueryResult(Constants.ViewList, camlQuery, false);
                foreach (SPListItem item in items)
                {
                    // Each item goes through the item constructor, so each view's columns are read
                    // from the item already returned by the query.
                    var view = new SearchView(item);
                    views.Add(view);
                }

                return views;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the view id from the query string. Missing or non-numeric text, or exactly -1,
        /// gives the list's default view, which may be null; any other number builds the view by
        /// id. For example "abc" gives the default view, "5" loads item 5, and "-3" passes the -1
        /// test and so yields built-in defaults with id -1.
        /// </summary>
        public static SearchView Parse(NameValueCollection queryStringCollection)
        {
            SearchView view = null;

            var viewIdText = (queryStringCollection[Constants.QsViewId] != null) ? queryStringCollection[Constants.QsViewId] : string.Empty;

            var viewId = -1;
            // TryParse leaves 0 in viewId on failure, so the reset to -1 is what sends bad input
            // to the default view instead of to item 0.
            if (!Int32.TryParse(viewIdText, out viewId))
            {
                viewId = -1;
            }

            if (viewId == -1)
            {
                view = GetDefaultView();
            }
            else
            {
                view = new SearchView(viewId);
            }

            return view;
        }

        /// <summary>
        /// Returns null when no item is marked as the default view; Parse passes that null on to
        /// its caller.
        /// </summary>
        public static SearchView GetDefaultView()
        {
            var item = ViewData.Instance.GetDefaultViewItem();

            if (item != null)
            {
                return new SearchView(item);
            }

            return null;
        }

        #endregion

        #region internal methods

        internal static bool IsListExists()
        {
            return ViewData.Instance.IsListExists();
        }

        /// <summary>
        /// Does nothing when there is no current user or the login name is empty. Otherwise an
        /// existing list needs view-item permission, and a missing list needs create-list
        /// permission and a successful CreateList; each failed check throws an SPException carrying
        /// a localized message from the global resources.
        /// </summary>
        internal static void EnsureList()
        {
            if (SPContext.Current.Web.CurrentUser != null && !string.IsNullOrEmpty(SPContext.Current.Web.CurrentUser.LoginName))
            {
                var isUserPermitted = false;

                if (IsListExists())
                {
                    isUserPermitted = UserPermissionVerifier.CheckViewItemPermission();
                    if (!isUserPermitted)
                    {
                        throw new SPException((string)HttpContext.GetGlobalResourceObject("VelnoVo", "msg_NoPermission_ViewList", CultureInfo.CurrentCulture));
                    }
                }
                else
                {
                    isUserPermitted = UserPermissionVerifier.CheckCreateListPermission();
                    if (isUserPermitted)
                    {
                        // A false result from CreateList is turned into an exception, so callers
                        // can treat a normal return as meaning the list is present.
                        if (!ViewData.Instance.CreateList())
                        {
                            throw new SPException((string)HttpContext.GetGlobalResourceObject("VelnoVo", "msg_CannotCreateViewList", CultureInfo.CurrentCulture));
                        }
                    }
                    else
                    {
                        throw new SPException((string)HttpContext.GetGlobalResourceObject("VelnoVo", "msg_NoPermission_CreateList", CultureInfo.CurrentCulture));
                    }
                }
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Built-in display fields, added in this order: preferred name, job title, department,
        /// work email. Each pairs a property name with its display name.
        /// </summary>
        private static FieldCollection GetDefaultFieldsToDisplay()
        {
            FieldCollection fields = new FieldCollection();

            Field field = new Field(Constants.PropertyNamePreferredName, Constants.PropertyDisplayNamePreferredName);
            fields.Add(field);

            field = new Field(Constants.PropertyNameJobTitle, Constants.PropertyDisplayNameJobTitle);
            fields.Add(field);

            field = new Field(Constants.PropertyNameDepartment, Constants.PropertyDisplayNameDepartment);
            fields.Add(field);

            field = new Field(Constants.PropertyNameWorkEmail, Constants.PropertyDisplayNameWorkEmail);
            fields.Add(field);

            return fields;
        }

        /// <summary>
        /// Built-in filter fields, added in this order: first name, last name, department, job
        /// title, office; ShowFilterButton is therefore true for a default view.
        /// </summary>
        private static FieldCollection GetDefaultFilterFields()
        {
            FieldCollection fields = new FieldCollection();

            Field field = new Field(Constants.PropertyNameFirstName, Constants.PropertyDisplayNameFirstName);
            fields.Add(field);

            field = new Field(Constants.PropertyNameLastName, Constants.PropertyDisplayNameLastName);
            fields.Add(field);

            field = new Field(Constants.PropertyNameDepartment, Constants.PropertyDisplayNameDepartment);
            fields.Add(field);

            field = new Field(Constants.PropertyNameJobTitle, Constants.PropertyDisplayNameJobTitle);
            fields.Add(field);

            field = new Field(Constants.PropertyNameOffice, Constants.PropertyDisplayNameOffice);
            fields.Add(field);

            return fields;
        }

        /// <summary>
        /// Builds a CAML Where clause that tests the ViewName column for equality with the given
        /// text. SecurityElement.Escape replaces the XML special characters, so a name like "Sales
        /// &amp; Ops" is sent as "Sales &amp;amp; Ops" and cannot break the query's XML.
        /// </summary>
        private static string GetQueryForDuplicateViewName(string StrViewName)
        {
            StringBuilder queryAppend = new StringBuilder();
            queryAppend.Append("<Where><Eq>")
                  .Append("<FieldRef Name='ViewName' /><Value Type='Text'>")
                  .Append(SecurityElement.Escape(StrViewName))
                  .Append("</Value></Eq></Where>");
            return queryAppend.ToString();
        }

        /// <summary>
        /// Passes straight through to ViewData, which does the check.
        /// </summary>
        internal static void CheckFeatureActivation()
        {
            ViewData.Instance.CheckFeatureActivation();
        }
        #endregion
    }
}
