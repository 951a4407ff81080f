namespace BraleTo.SharePoint.PeopleDirectory
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using BraleTo.SharePoint.PeopleDirectory.Common;

    /// <summary>
    /// This class holds all the information required to query user profile for a certain kind of search
    /// Be it a normal search or people picker call or anything else that requires people search!
    /// Be sure when changing the structure (add \ remove properties or whatever else) to refactor the self-implemented Parse function as well!
    /// </summary>
    internal class SearchInfo
    {
        #region Private Members
        /// <summary>
        /// Gets or sets the select fields.
        /// </summary>
        /// <value>The select fields.</value>
        private FieldCollection _selectFields;

        /// <summary>
        /// The _keyword
        /// </summary>
        private string _keyword;

        /// <summary>
        /// The _sort field
        /// </summary>
        private string _sortField;

        /// <summary>
        /// The _sort order
        /// </summary>
        private SortOrder _sortOrder;

        /// <summary>
        /// The _start record
        /// </summary>
        private int _startRecord;

        /// <summary>
        /// The _page size
        /// </summary>
        private int _pageSize;

        /// <summary>
        /// The _search filters
        /// </summary>
        private FieldCollection _searchFilters;

        /// <summary>
        /// The _search predicate
        /// </summary>
        private SearchPredicate _searchPredicate;

        /// <summary>
        /// The _scope
        /// </summary>
        private string _scope;

        /// <summary>
        /// The _hidden people
        /// </summary>
        private List<string> _hiddenPeople;
       
        /// <summary>
        /// Data Source
        /// </summary>
        private UserDataSource _dataSource;

        /// <summary>
        /// Specified List
        /// </summary>
        private string _urlCustomList;

        /// <summary>
        /// Paging info required for List Queries
        /// </summary>
        private string _pagingInfo;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the hidden people.
        /// </summary>
        /// <value>The hidden people.</value>
        internal List<string> HiddenPeople
        {
            // Null unless this instance was built by Parse, which is the only place the list is
            // assigned.
            get { return this._hiddenPeople; }
        }

        /// <summary>
        /// Gets or sets the select fields.
        /// </summary>
        /// <value>The select fields.</value>
        public FieldCollection SelectFields
        {
            get { return this._selectFields; }
            set { this._selectFields = value; }
        }

        /// <summary>
        /// Gets or sets the keyword.
        /// </summary>
        /// <value>The keyword.</value>
        public string Keyword
        {
            get { return this._keyword; }
            set { this._keyword = value; }
        }

        /// <summary>
        /// Gets or sets the sort field.
        /// </summary>
        /// <value>The sort field.</value>
        public string SortField
        {
            get { return this._sortField; }
            set { this._sortField = value; }
        }

        /// <summary>
        /// Gets or sets the sort order.
        /// </summary>
        /// <value>The sort order.</value>
        internal SortOrder SortOrder
        {
            get { return this._sortOrder; }
            set { this._sortOrder = value; }
        }

        /// <summary>
        /// Gets or sets the start record.
        /// </summary>
        /// <value>The start record.</value>
        public int StartRecord
        {
            get { return this._startRecord; }
            set { this._startRecord = value; }
        }

        /// <summary>
        /// Gets or sets the size of the page.
        /// </summary>
        /// <value>The size of the page.</value>
        public int PageSize
        {
            get { return this._pageSize; }
            set { this._pageSize = value; }
        }

        /// <summary>
        /// Gets or sets the search filters.
        /// </summary>
        /// <value>The search filters.</value>
        public FieldCollection SearchFilters
        {
            get { return this._searchFilters; }
            set { this._searchFilters = value; }
        }

        /// <summary>
        /// Gets or sets the search Query.
        /// </summary>
        /// <value>The search predicate.</value>
        public SearchPredicate SearchPredicate
        {
            get { return this._searchPredicate; }
            set { this._searchPredicate = value; }
        }

        /// <summary>
        /// Gets or sets the scope. 
        /// </summary>
        /// <value>The scope.</value>
        public string Scope
        {
            get { return this._scope; }
            set { this._scope = value; }
        }

        /// <summary>
        /// Gets or sets the type of the data source.
        /// </summary>
        public UserDataSource DataSourceType
        {
            get { return this._dataSource; }
            set { this._dataSource = value; }
        }

        /// <summary>
        /// Gets or sets the custom list URL.
        /// </summary>
        public string CustomListUrl
        {
            get { return this._urlCustomList; }
            set { this._urlCustomList = value; }
        }

        /// <summary>
        /// Gets or sets the paging info.
        /// </summary>
        public string PagingInfo
        {
            get { return this._pagingInfo; }
            set { this._pagingInfo = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchInfo"/> class.
        /// </summary>
        public SearchInfo()
        {
            // Gives instances created outside Parse non-null field collections. HiddenPeople, by
            // contrast, stays null unless the object comes from Parse.
            _selectFields = new FieldCollection();
            _searchFilters = new FieldCollection();
        }

        #endregion

        #region Parsing Methods

        /// <summary>
        /// Parses the specified query string collection to produce SearchInfo object.
        /// </summary>
        /// <param name="queryStringCollection">The query string collection.</param>
        /// <param name="view">Defines the view to be populated. This may be the default view or a custom view.</param>
        /// <returns>SearchInfo objcet after parsing</returns>
        public static SearchInfo Parse(NameValueCollection queryStringCollection, SearchView view)
        {
            // Parse writes the backing fields directly. Any field added to this class needs a
            // matching assignment here, or parsed objects will leave it at its default.
            SearchInfo info = new SearchInfo();
            
            // Get the start record number of this result set page
            info._keyword = (queryStringCollection[BraleTo.SharePoint.PeopleDirectory.Common.Constants.QsSearchKey] != null) ? queryStringCollection[BraleTo.SharePoint.PeopleDirectory.Common.Constants.QsSearchKey] : string.Empty;
            // Kept as a string rather than parsed inline because the list branch below reuses the
            // unparsed text. A missing key becomes an empty string, so this value is never null.
            string qsStartRecord = (queryStringCollection[BraleTo.SharePoint.PeopleDirectory.Common.Constants.QsStartRecord] != null) ? queryStringCollection[BraleTo.SharePoint.PeopleDirectory.Common.Constants.QsStartRecord] : string.Empty;
            info._startRecord = Utilities.ConvertStringToInt(qsStartRecord);
            // Page size always comes from the view; no query string parameter can change it.
            info._pageSize = view.PageSize;
            // These assignments replace the empty collections created in the constructor with the
            // view's own collections.
            info._selectFields = view.DisplayFields;
            info._searchFilters = view.FilterFields;

            // if view is list, override default sort and order with easy sort query string parameters
            if (view.ViewType == SearchResultViewType.ListView)
            {
                // These keys are literals rather than entries in Constants, so renaming a
                // Constants value does not affect them.
                string easySortOrder = queryStringCollection["listsortorder"];
                string easySortField = queryStringCollection["listsortfield"];
                // Only a non-empty query string value overrides the view's sort. A missing or
                // empty listsortfield or listsortorder falls back to the view independently, so
                // one can be overridden without the other.
                info._sortField = !string.IsNullOrEmpty(easySortField) ? easySortField : view.SortField;
                info._sortOrder = !string.IsNullOrEmpty(easySortOrder) ? Utilities.ConvertStringToSortOrder(easySortOrder) : view.SortOrder;
            }
            else
            {
                // Non-list views ignore the listsortfield and listsortorder parameters entirely
                // and always use the view's configured sort.
                info._sortField = view.SortField;
                info._sortOrder = view.SortOrder;
            }           

            info.DataSourceType = view.DataSource;
            // Must run after DataSourceType is assigned on the line above, since the hidden people
            // are looked up per data source.
            info._hiddenPeople = PeopleManager.GetHiddenPeople(info.DataSourceType);

            // Parse Paging Info String in case of Specified List i.e. PagingInfo
            if (info.DataSourceType == UserDataSource.SharePointList)
            {
                // For a SharePoint list source, the paging info is the raw start-record query
                // string text, not the parsed integer. So an absent parameter gives an empty
                // string here, and any non-numeric token passes through unchanged.
                info._pagingInfo = qsStartRecord;
            }

            // Set whatever the data source type is, so non-list sources still carry the view's
            // list URL.
            info.CustomListUrl = view.UserInfoListUrl;

            return info;
        }
        #endregion
    }
}
