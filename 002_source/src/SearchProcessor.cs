/*
 * Runs people searches against one of two sources, chosen by the data source type in a SearchInfo:
 * a full-text SQL query on the search service, or a SharePoint list queried with CAML. The keyword
 * is first split into field:value filters and leftover free text. Those filters feed builders that
 * emit either a full-text SQL statement or a CAML Where clause plus view fields. Results end up
 * either in a DataTable held by the instance, with string-array columns flattened to comma-joined
 * text, or as XML written to a TextWriter. An empty search is retried once with the _ignoreSorting
 * flag set, which drops ORDER BY from full-text queries. Static helpers also build the
 * people-picker query and read the manage-people list.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Security.Permissions;
using System.Text;
using System.Web;
using System.Xml;
using Microsoft.Office.Server.Search.Query;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using BraleTo.SharePoint.PeopleDirectory.Common;
using BraleTo.SharePoint.Diagnostics;

namespace BraleTo.SharePoint.PeopleDirectory
{
    /// <summary>
    /// Implements search services.
    /// </summary>
    internal class SearchProcessor : IDisposable
    {
        /// <summary>
        /// Result of the last DataTable-producing search; set to null when a retried search is
        /// still empty. This instance owns the table and disposes it in Dispose(bool).
        /// </summary>
        private DataTable _searchResult;
        /// <summary>
        /// Supplied only by the one-argument constructor. Every search, query-composing and
        /// query-string method dereferences it, so with the parameterless constructor only
        /// SearchPickerPeople and the static helpers can run.
        /// </summary>
        private SearchInfo _searchInfo;
        /// <summary>
        /// Written by ComposeFullTextQuery only when the WHERE clause has content, otherwise left
        /// unchanged. Callers test this field rather than the return value, so a value left from an
        /// earlier call on the same instance can still be executed.
        /// </summary>
        private string _fullTextQuery;
        /// <summary>
        /// The trimmed keyword with every matched field:value filter removed and runs of spaces
        /// collapsed; empty when there is no keyword.
        /// </summary>
        private string _freeText;

        /// <summary>
        /// Filter field name to matched value, rebuilt on each ParsePredicatesAndFreeText call. It
        /// is null when the keyword is empty, and an empty dictionary when there is a keyword but
        /// no filter matched.
        /// </summary>
        private Dictionary<string, string> _parsedFilterValuePairs;

        /// <summary>
        /// For full-text searches this is the search service's TotalRows. For list searches it is
        /// the item count of a second, unpaged query with the same CAML.
        /// </summary>
        private int _totalRecordCount;
        /// <summary>
        /// Database and elapsed times reported by the last successful full-text Execute.
        /// </summary>
        private int _databaseTime;
        private int _elapsedTime;
        /// <summary>
        /// Set only while an empty search is being retried. It keeps ORDER BY out of
        /// ComposeFullTextQuery and stops the retry from recursing a second time.
        /// </summary>
        private bool _ignoreSorting;
        /// <summary>
        /// Number of items on the current list page; only the SharePoint list paths set it.
        /// </summary>
        private int _itemsInCurrentSearch;
        /// <summary>
        /// Set to true when a list query returns no paging position for a further page. Nothing in
        /// this class resets it to false, so a reused instance keeps true until the setter clears
        /// it.
        /// </summary>
        private bool _isEndOfList;
        /// <summary>
        /// Accumulates, across calls, the names of columns found to hold string arrays.
        /// ChangeMultiValuedColumnsToString appends to it and then converts every listed column
        /// that is still present in the table.
        /// </summary>
        private List<string> _multiValuedColumns = new List<string>();

        /// <summary>
        /// Gets the total number of returned records.
        /// </summary>
        public int TotalRecordCount
        {
            get { return _totalRecordCount; }
        }

        /// <summary>
        /// Gets the data table containing returned records.
        /// </summary>
        public DataTable SearchResult
        {
            get { return _searchResult; }
        }

        /// <summary>
        /// Gets the dictionary of parsed filter-value pairs.
        /// </summary>
        public Dictionary<string, string> ParsedFilterValuePairs
        {
            get { return _parsedFilterValuePairs; }
        }

        /// <summary>
        /// Gets or sets the list of columns which are joined by multiple values.
        /// </summary>
        public List<string> MultiValuedColumns
        {
            get { return _multiValuedColumns; }
            // Replaces the list that ChangeMultiValuedColumnsToString appends to. Assigning null
            // makes the next full-text DataTable search throw when it adds a name.
            set { _multiValuedColumns = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the end of list is reached.
        /// </summary>
        public bool IsEndOfList
        {
            get { return _isEndOfList; }
            // The search methods only ever set this to true; the setter is the only way back to
            // false.
            set { _isEndOfList = value; }
        }

        /// <summary>
        /// Gets or sets the total number of items in the current search.
        /// </summary>
        public int ItemsInCurrentSearch
        {
            get { return _itemsInCurrentSearch; }
            set { _itemsInCurrentSearch = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchProcessor"/> class.
        /// </summary>
        /// <param name="searchInfo">Information for the search being processed.</param>
        public SearchProcessor(SearchInfo searchInfo)
        {
            // The SearchInfo is kept by reference. ComposeFullTextQuery and ComposeCAMLQuery may
            // assign a default SelectFields collection back into it.
            _searchInfo = searchInfo;
        }

        /// <summary>
        /// Leaves _searchInfo null; only SearchPickerPeople and the static members work on an
        /// instance built this way.
        /// </summary>
        public SearchProcessor()
        {
        }

        /// <summary>
        /// Accesses the search data source.
        /// </summary>
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public void Search()
        {
            // Dispatches on the data source type. Any other value does nothing and leaves the
            // previous results in place.
            if (_searchInfo.DataSourceType == BraleTo.SharePoint.PeopleDirectory.Common.UserDataSource.UserProfile)
            {
                SearchUserProfiles();
            }
            else if (_searchInfo.DataSourceType == BraleTo.SharePoint.PeopleDirectory.Common.UserDataSource.SharePointList)
            {
                // For lists, CustomListUrl locates the list that is queried.
                SearchCustomList(_searchInfo.CustomListUrl);
            }
        }

        /// <summary>
        /// Searches the custom list.
        /// </summary>
        /// <param name="userInfoListUrl">The user info list URL.</param>
        private void SearchCustomList(string userInfoListUrl)
        {
            string queryDisplay = null;
            // ComposeCAMLQuery returns the Where clause, or an empty string when there are neither
            // filters nor hidden people. Through the ref argument it also returns the FieldRef
            // sequence used as ViewFields.
            string queryCAML = ComposeCAMLQuery(ref queryDisplay);

            // When a sort field is set, an OrderBy element is appended after the Where element as
            // its sibling in the query text. The field name is XML-escaped, and any sort order
            // other than Ascending becomes Ascending='False'.
            if (!string.IsNullOrEmpty(_searchInfo.SortField) && !string.IsNullOrEmpty(_searchInfo.SortOrder.ToString()))
            {
                string ascending = "False";
                if (_searchInfo.SortOrder == SortOrder.Ascending)
                {
                    ascending = "True";
                }
                queryCAML = queryCAML + "<OrderBy><FieldRef Name='" + System.Security.SecurityElement.Escape(_searchInfo.SortField) + "' Ascending='" + ascending + "' /></OrderBy>";
            }
         
            // A URL that does not resolve to a list leaves every result field untouched.
            SPList list = Utilities.GetSPListFromUrl(userInfoListUrl);

            if (list != null)
            {
                SPQuery query = new SPQuery();
                // queryAll has no RowLimit or paging position, so it fetches every matching item;
                // it is used only to count the total for paging.
                SPQuery queryAll = new SPQuery();     

                queryAll.ViewFields = queryDisplay;
                queryAll.Query = queryCAML;       

                query.ViewFields = queryDisplay;
                query.Query = queryCAML;
                // A non-positive page size falls back to Constants.DefaultPageSize.
                query.RowLimit = (uint)(_searchInfo.PageSize > 0 ? _searchInfo.PageSize : Constants.DefaultPageSize);
                if (!string.IsNullOrEmpty(_searchInfo.PagingInfo))
                {
                    // The paging token arrives with '~' in place of '&'. The '&' separators are
                    // restored before the token is used as the start position of this page.
                    string pagingInfo = _searchInfo.PagingInfo.Replace('~', '&');
                    query.ListItemCollectionPosition = new SPListItemCollectionPosition(pagingInfo);
                }               

                SPListItemCollection results = list.GetItems(query);

                // Runs the same CAML without a row limit; its Count becomes TotalRecordCount. For
                // example, 45 matches with a page size of 20 give a page of 20 and a total of 45.
                SPListItemCollection resultsAll = list.GetItems(queryAll);

                if (results != null)
                {
                    _searchResult = results.GetDataTable();
                    _itemsInCurrentSearch = results.Count;
                    _totalRecordCount = resultsAll.Count;

                    // A null position means the list has no further page after this one, so the
                    // caller has reached the end.
                    if (results.ListItemCollectionPosition == null)
                    {
                        _isEndOfList = true;
                    }
                }
            }
        }

        /// <summary>
        /// Accesses the user profile search data source.
        /// </summary>
        private void SearchUserProfiles()
        {
            // Also parses the keyword and fills _fullTextQuery. If neither filters nor scope nor a
            // query add-on produce a WHERE condition, nothing is executed.
            this.ComposeFullTextQuery(string.Empty);
            if (!string.IsNullOrEmpty(_fullTextQuery))
            {
                SPSite context = SPControl.GetContextSite(HttpContext.Current);
                string userProfileSearchServiceUrl = context.Url;

                using (SPSite searchSite = new SPSite(userProfileSearchServiceUrl))
                {
                    using (Query query = new FullTextSqlQuery(searchSite))
                    {
                        query.QueryText = _fullTextQuery;
                        query.KeywordInclusion = KeywordInclusion.AllKeywords;
                        query.EnableStemming = true;
                        query.TrimDuplicates = true;
                        // StartRecord is one-based and StartRow is zero-based. For example,
                        // StartRecord 21 with page size 10 asks for rows 21 to 30 (StartRow 20).
                        // Zero or a negative value starts at the first row.
                        query.StartRow = _searchInfo.StartRecord > 0 ? _searchInfo.StartRecord - 1 : 0;
                        query.RowLimit = _searchInfo.PageSize > 0 ? _searchInfo.PageSize : Constants.DefaultPageSize;
                        query.ResultTypes = ResultType.RelevantResults; 

                        ResultTableCollection results = null;
                        try
                        {
                            // A failing Execute is traced and swallowed. The results then stay
                            // null and every result field keeps its previous value.
                            results = query.Execute();
                        }
                        catch (Exception exception)
                        {
                            TraceProvider.WriteTrace(exception, this.GetType());
                        }

                        if (results != null)
                        {
                            _databaseTime = results.DatabaseTime;
                            _elapsedTime = results.ElapsedTime;
                            // Only relevant results were requested, so this is the only table read
                            // from the collection.
                            using (ResultTable resultTable = results[ResultType.RelevantResults])
                            {
                                if (resultTable != null && resultTable.TotalRows > 0)
                                {
                                    _searchResult = new DataTable();
                                    _searchResult.Locale = CultureInfo.InvariantCulture;
                                    _searchResult.Load(resultTable, LoadOption.OverwriteChanges);
                                    _searchResult.TableName = Constants.ResultTableName;
                                    // Search returns multi-valued properties as string[]; these
                                    // columns are rewritten as comma-separated strings so the
                                    // table binds as plain text.
                                    ChangeMultiValuedColumnsToString(_searchResult);
                                    _totalRecordCount = resultTable.TotalRows;
                                }
                                else
                                {
                                    // No rows: the search is run once more with _ignoreSorting
                                    // set, which rebuilds the query without ORDER BY. If the retry
                                    // also finds nothing, the flag is already set, so it takes the
                                    // else branch and clears the result and the count.
                                    if (!_ignoreSorting)
                                    {
                                        _ignoreSorting = true;
                                        Search();
                                        _ignoreSorting = false;
                                    }
                                    else
                                    {
                                        _searchResult = null;
                                        _totalRecordCount = 0;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public void Search(TextWriter resultWriter)
        {
            // Access the search data source
            if (_searchInfo.DataSourceType == BraleTo.SharePoint.PeopleDirectory.Common.UserDataSource.UserProfile)
            {
                // Same dispatch as Search(), but the results go to resultWriter as XML instead of
                // into SearchResult.
                this.SearchUserProfiles(resultWriter);
            }
            else if (_searchInfo.DataSourceType == BraleTo.SharePoint.PeopleDirectory.Common.UserDataSource.SharePointList)
            {
                SearchCustomList(resultWriter, _searchInfo.CustomListUrl);
            }
        }

        /// <summary>
        /// Accesses the user profile search data source.
        /// </summary>
        /// <param name="resultWriter">The writer to write the result to.</param>
        private void SearchUserProfiles(TextWriter resultWriter)
        {
            // Builds the query exactly as SearchUserProfiles does; only the way results are
            // emitted differs.
            this.ComposeFullTextQuery(string.Empty);
            if (!string.IsNullOrEmpty(_fullTextQuery))
            {
                SPSite context = SPControl.GetContextSite(HttpContext.Current);
                string userProfileSearchServiceUrl = context.Url;

                using (SPSite searchSite = new SPSite(userProfileSearchServiceUrl))
                {
                    using (Query query = new FullTextSqlQuery(searchSite))
                    {
                        query.QueryText = _fullTextQuery;
                        query.KeywordInclusion = KeywordInclusion.AllKeywords;
                        query.EnableStemming = true;
                        query.TrimDuplicates = true;
                        query.StartRow = _searchInfo.StartRecord > 0 ? _searchInfo.StartRecord - 1 : 0;
                        query.RowLimit = _searchInfo.PageSize > 0 ? _searchInfo.PageSize : Constants.DefaultPageSize;
                        query.ResultTypes = ResultType.RelevantResults;

                        ResultTableCollection results = null;
                        try
                        {
                            results = query.Execute();
                        }
                        catch (Exception exception)
                        {
                            TraceProvider.WriteTrace(exception, this.GetType());
                        }

                        if (results != null)
                        {
                            _databaseTime = results.DatabaseTime;
                            _elapsedTime = results.ElapsedTime;
                            using (ResultTable resultTable = results[ResultType.RelevantResults])
                            {
                                // The total is recorded before the row check, so an empty result
                                // sets TotalRecordCount to 0 ahead of the retry.
                                _totalRecordCount = resultTable.TotalRows;
                                if (resultTable != null && resultTable.TotalRows > 0)
                                {
                                    // Output shape: documentelement holding one result element per
                                    // row. Inside each is an element named after the lowercased
                                    // field, carrying displayname and visible attributes and the
                                    // value as text. Disposing the XmlTextWriter closes it, which
                                    // also closes resultWriter.
                                    using (XmlTextWriter xmlWriter = new XmlTextWriter(resultWriter))
                                    {
                                        xmlWriter.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");
                                        xmlWriter.WriteStartElement("documentelement");

                                        while (resultTable.Read())
                                        {
                                            xmlWriter.WriteStartElement("result");
                                            for (int i = 0; i < resultTable.FieldCount; i++)
                                            {
                                                string fieldName = resultTable.GetName(i);
                                                // Array values from multi-valued properties are
                                                // joined with ", " so that each field becomes a
                                                // single text node.
                                                string fieldValue = BraleTo.SharePoint.PeopleDirectory.Common.Utilities.ParseValueFromStringArrayObjectToString(resultTable.GetValue(i), resultTable.GetDataTypeName(i), ", ");
                                                // Fields the caller selected are written with
                                                // visible="true". Default select fields are written
                                                // with visible="false" so they reach the client
                                                // without being shown. Any other returned column is
                                                // left out.
                                                if (_searchInfo.SelectFields.Contains(fieldName))
                                                {
                                                    Field fieldDef = _searchInfo.SelectFields.GetFieldByName(fieldName);
                                                    string fieldTagName = fieldName.ToLowerInvariant();
                                                    xmlWriter.WriteStartElement(fieldTagName);
                                                    xmlWriter.WriteAttributeString("displayname", fieldDef.DisplayName);
                                                    xmlWriter.WriteAttributeString("visible", "true");
                                                    xmlWriter.WriteValue(fieldValue);
                                                    xmlWriter.WriteEndElement();
                                                }
                                                else if (Constants.DefaultSelectFields.Contains(fieldName))
                                                {
                                                    Field fieldDef = Constants.DefaultSelectFields.GetFieldByName(fieldName);
                                                    string fieldTagName = fieldName.ToLowerInvariant();
                                                    xmlWriter.WriteStartElement(fieldTagName);
                                                    xmlWriter.WriteAttributeString("displayname", fieldDef.DisplayName);
                                                    xmlWriter.WriteAttributeString("visible", "false");
                                                    xmlWriter.WriteValue(fieldValue);
                                                    xmlWriter.WriteEndElement();
                                                }
                                            }
                                            xmlWriter.WriteEndElement();
                                        }
                                        xmlWriter.WriteEndElement();
                                    }
                                }
                                else
                                {
                                    if (!_ignoreSorting)
                                    {
                                        _ignoreSorting = true;
                                        Search(resultWriter);
                                        _ignoreSorting = false;
                                    }
                                    else
                                    {
                                        _searchResult = null;
                                        _totalRecordCount = 0;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches the custom list.
        /// </summary>
        /// <param name="resultWriter">The result writer.</param>
        /// <param name="userInfoListUrl">The user info list URL.</param>
        private void SearchCustomList(TextWriter resultWriter, string userInfoListUrl)
        {
            string queryDisplay = null;
            // The CAML text is built the same way as in SearchCustomList(string); only the output
            // goes to XML instead of a DataTable.
            string queryCAML = ComposeCAMLQuery(ref queryDisplay); 

            if (!string.IsNullOrEmpty(_searchInfo.SortField) && !string.IsNullOrEmpty(_searchInfo.SortOrder.ToString()))
            {
                string ascending = "False";
                if (_searchInfo.SortOrder == SortOrder.Ascending)
                {
                    ascending = "True";
                }
                queryCAML = queryCAML + "<OrderBy><FieldRef Name='" + System.Security.SecurityElement.Escape(_searchInfo.SortField) + "' Ascending='" + ascending + "' /></OrderBy>";
            }
           
            SPList list = Utilities.GetSPListFromUrl(userInfoListUrl);         

            if (list != null)
            {
                SPQuery query = new SPQuery();
                SPQuery queryAll = new SPQuery();

                queryAll.ViewFields = queryDisplay;
                queryAll.Query = queryCAML;

                query.ViewFields = queryDisplay;
                query.Query = queryCAML;
                query.RowLimit = (uint)(_searchInfo.PageSize > 0 ? _searchInfo.PageSize : Constants.DefaultPageSize);
                if (!string.IsNullOrEmpty(_searchInfo.PagingInfo))
                {
                    string pagingInfo = _searchInfo.PagingInfo.Replace('~', '&');
                    query.ListItemCollectionPosition = new SPListItemCollectionPosition(pagingInfo);
                }
                
                SPListItemCollection results = list.GetItems(query);

                SPListItemCollection resultsAll = list.GetItems(queryAll);

                // Unlike the DataTable version, an empty page here triggers the retry as well, and
                // no XML at all is written for it.
                if (results != null && results.Count > 0)
                {
                    _itemsInCurrentSearch = results.Count;
                    _totalRecordCount = resultsAll.Count;

                    if (results.ListItemCollectionPosition == null)
                    {
                        _isEndOfList = true;
                    }

                    // Produces the same documentelement/result layout as the user-profile writer,
                    // so consumers can read either source the same way.
                    using (XmlTextWriter xmlWriter = new XmlTextWriter(resultWriter))
                    {
                        xmlWriter.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");
                        xmlWriter.WriteStartElement("documentelement");

                        foreach (SPListItem resultItem in results)
                        {
                            xmlWriter.WriteStartElement("result");

                            // Only the selected fields are emitted, in SelectFields order. A field
                            // missing from the item, or null, is written as an empty string.
                            foreach (Field fieldDef in _searchInfo.SelectFields)
                            {                               

                                string fieldName = fieldDef.Name;
                                string fieldValue = string.Empty;
                           
                                   if (resultItem[fieldName] != null)
                                   {
                                       // Lookup and user values come back as "id;#text";
                                       // everything after the first '#' is kept. For example,
                                       // "12;#Jane Doe" becomes "Jane Doe".
                                       if (resultItem[fieldName].ToString().Contains(";#"))
                                       {
                                           fieldValue = resultItem[fieldName].ToString().Substring(resultItem[fieldName].ToString().IndexOf("#") + 1);
                                       }
                                       else
                                       {
                                           fieldValue = resultItem[fieldName].ToString();
                                       }

                                   }
                                    
                                // fieldName comes from SelectFields itself, so this branch is the
                                // one taken and each field gets visible="true".
                                if (_searchInfo.SelectFields.Contains(fieldName))
                                {
                                    Field fieldDefInner = _searchInfo.SelectFields.GetFieldByName(fieldName);
                                    string fieldTagName = fieldName.ToLowerInvariant();
                                    xmlWriter.WriteStartElement(fieldTagName);
                                    xmlWriter.WriteAttributeString("displayname", fieldDefInner.DisplayName);
                                    xmlWriter.WriteAttributeString("visible", "true");
                                    xmlWriter.WriteValue(fieldValue);
                                    xmlWriter.WriteEndElement();
                                }
                                else if (Constants.DefaultSelectFields.Contains(fieldName))
                                {
                                    Field fieldDefInner = Constants.DefaultSelectFields.GetFieldByName(fieldName);
                                    string fieldTagName = fieldName.ToLowerInvariant();
                                    xmlWriter.WriteStartElement(fieldTagName);
                                    xmlWriter.WriteAttributeString("displayname", fieldDefInner.DisplayName);
                                    xmlWriter.WriteAttributeString("visible", "false");
                                    xmlWriter.WriteValue(fieldValue);
                                    xmlWriter.WriteEndElement();
                                }
                            }
                            xmlWriter.WriteEndElement();
                        }
                        xmlWriter.WriteEndElement();
                    }

                }
                else
                {
                    // Same one-time retry rule as the user-profile searches: the nested call sees
                    // _ignoreSorting set and, if still empty, clears the result and the count.
                    if (!_ignoreSorting)
                    {
                        _ignoreSorting = true;
                        Search(resultWriter);
                        _ignoreSorting = false;
                    }
                    else
                    {
                        _searchResult = null;
                        _totalRecordCount = 0;
                    }
                }
            }
        }

        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        public void Search(bool isSearchAll)
        {
            // Zero-based start row for the full-text query; it is advanced by
            // Constants.SearchRowLimit after rows are loaded.
            int startRow = 0;
            bool bIsEOFReached = false;
         
            this.ComposeFullTextQuery(string.Empty);       

            // A fresh, empty table replaces the previous result even when no query is run.
            _searchResult = new DataTable();

            if (!string.IsNullOrEmpty(_fullTextQuery))
            {
                SPSite context = SPControl.GetContextSite(HttpContext.Current);
                string userProfileSearchServiceUrl = context.Url;

                using (SPSite searchSite = new SPSite(userProfileSearchServiceUrl))
                {
                    using (Query query = new FullTextSqlQuery(searchSite))
                    {
                        query.QueryText = _fullTextQuery;
                        query.KeywordInclusion = KeywordInclusion.AllKeywords;
                        query.EnableStemming = true;
                        query.TrimDuplicates = true;
                        query.ResultTypes = ResultType.RelevantResults; 

                        while (!bIsEOFReached)
                        {
                            query.StartRow = startRow;
                            query.RowLimit = Constants.SearchRowLimit;

                            ResultTableCollection results = null;
                            try
                            {
                                results = query.Execute();
                            }
                            catch (Exception exception)
                            {
                                TraceProvider.WriteTrace(exception, this.GetType());
                            }


                            if (results != null)
                            {
                                _databaseTime = results.DatabaseTime;
                                _elapsedTime = results.ElapsedTime;
                                using (ResultTable resultTable = results[ResultType.RelevantResults])
                                {
                                    if (resultTable != null && resultTable.TotalRows > 0)
                                    {
                                        _searchResult.Locale = CultureInfo.InvariantCulture;
                                        // Rows are loaded into the table created above.
                                        // ChangeMultiValuedColumnsToString then flattens the
                                        // string-array columns.
                                        _searchResult.Load(resultTable, LoadOption.OverwriteChanges);
                                        _searchResult.TableName = Constants.ResultTableName;  
                                        ChangeMultiValuedColumnsToString(_searchResult);                                      
                                        _totalRecordCount = resultTable.TotalRows;
                                        startRow = startRow + Constants.SearchRowLimit;
                                        bIsEOFReached = true;
                                    }
                                    else
                                    {
                                        // On no rows this falls back to the parameterless
                                        // Search(). That call dispatches on the data source type
                                        // and replaces _searchResult with its own result.
                                        if (!_ignoreSorting)
                                        {
                                            _ignoreSorting = true;
                                            Search();
                                            _ignoreSorting = false;
                                        }
                                        else
                                        {
                                            _searchResult = null;
                                            _totalRecordCount = 0;
                                        }
                                    }
                                }
                            }

                            bIsEOFReached = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the QueryString for the search result anchor reference.
        /// </summary>
        /// <remarks>When passing query string parameters predicates and free text, it is assumed the predicates and free text are already parsed.
        /// Else, an alternative here is to let the new search processor being created on the results page to re-parse the predicates and free text.
        /// </remarks>
        /// <param name="overrideFilterValuePairs">The override filter-value pairs.</param>
        /// <param name="existingQueryStrings">The existing query strings.</param>
        /// <param name="addOnQueryStringParameters">The add-on query strings.</param>
        /// <returns>The QueryString for the search result anchor reference.</returns>
        public string GetSearchQueryString(Dictionary<string, string> overrideFilterValuePairs, NameValueCollection existingQueryStrings, Dictionary<string, string> addOnQueryStringParameters)
        {
             // Refreshes _freeText and _parsedFilterValuePairs. Only _freeText is read below, to
             // decide where the keyword delimiter goes.
             ParsePredicatesAndFreeText();

             StringBuilder searchQueryString = new StringBuilder(); 

            if (overrideFilterValuePairs != null && overrideFilterValuePairs.Count > 0)
            {
                // The search parameter is emitted only when override pairs are given. The pairs
                // are rebuilt into keyword syntax and URL-encoded as one value.
                searchQueryString.Append(Constants.QsSearchKey).Append("=");

                bool isFirstTime = true;
                StringBuilder predicateAndFreeText = new StringBuilder();
                foreach (string k in overrideFilterValuePairs.Keys)
                {
                    // The delimiter goes before every pair except the first, and before the first
                    // as well when _freeText is non-empty.
                    if ((!string.IsNullOrEmpty(_freeText)) || (!isFirstTime))
                    {
                        predicateAndFreeText.Append(Constants.DelimiterSearchKeyword);
                    }

                    isFirstTime = false;
                    // Each pair becomes key, separator, value. A value containing the keyword
                    // delimiter is wrapped in double quotes, which ParsePredicatesAndFreeText
                    // later reads as one value.
                    predicateAndFreeText.Append(k).Append(Constants.DelimiterSearchFieldValueSeparator).Append(overrideFilterValuePairs[k].Contains(Constants.DelimiterSearchKeyword) ? "\"" + overrideFilterValuePairs[k] + "\"" : overrideFilterValuePairs[k]);
                }

                searchQueryString.Append(Utilities.UrlKeyValueEncode(predicateAndFreeText.ToString()));
            }

            // Scope is emitted only when the incoming query string carried one, and its value is
            // taken from _searchInfo.Scope rather than from the incoming string.
            if (existingQueryStrings != null && !string.IsNullOrEmpty(existingQueryStrings[Constants.QsScope]))
            {
                if (searchQueryString.Length > 0)
                {
                    searchQueryString.Append("&");
                }

                searchQueryString.Append(Constants.QsScope).Append("=").Append(_searchInfo.Scope);
            }

            // The start record is emitted when the incoming query string had one or when
            // StartRecord is positive, always using _searchInfo.StartRecord.
            if ((existingQueryStrings != null && !string.IsNullOrEmpty(existingQueryStrings[Constants.QsStartRecord])) || _searchInfo.StartRecord > 0)
            {
                if (searchQueryString.Length > 0)
                {
                    searchQueryString.Append("&");
                }

                searchQueryString.Append(Constants.QsStartRecord).Append("=").Append(_searchInfo.StartRecord);
            }

            if (addOnQueryStringParameters != null && addOnQueryStringParameters.Count > 0)
            {
                foreach (string k in addOnQueryStringParameters.Keys)
                {
                    // The search, start-record and scope keys are reserved for the parameters
                    // built above and are skipped among the add-ons. Add-on values are appended
                    // without URL encoding.
                    if (k != Constants.QsSearchKey && k != Constants.QsStartRecord && k != Constants.QsScope)
                    {
                        if (searchQueryString.Length > 0)
                        {
                            searchQueryString.Append("&");
                        }

                        searchQueryString.Append(k).Append("=").Append(addOnQueryStringParameters[k].Contains(Constants.DelimiterSearchKeyword) ? "\"" + addOnQueryStringParameters[k] + "\"" : addOnQueryStringParameters[k]);
                    }
                }
            }

            // Incoming parameters are carried over only when an add-on dictionary, even an empty
            // one, is supplied. Add-ons override an incoming key with the same name, and reserved
            // keys are dropped.
            if (existingQueryStrings != null && addOnQueryStringParameters != null)
            {
                foreach (string k in existingQueryStrings.Keys)
                {
                    // Incoming values are appended exactly as the NameValueCollection returns
                    // them, with no encoding applied.
                    if (!addOnQueryStringParameters.ContainsKey(k) && k != Constants.QsSearchKey && k != Constants.QsStartRecord && k != Constants.QsScope)
                    {
                        if (searchQueryString.Length > 0)
                        {
                            searchQueryString.Append("&");
                        }

                        searchQueryString.Append(k);
                        searchQueryString.Append("=");
                        searchQueryString.Append(existingQueryStrings[k]);
                    }
                }
            }

            return searchQueryString.ToString();
        }

        /// <summary>
        /// Parses the predicates and the free text.
        /// </summary>
        /// <remarks>
        /// This can be called directly on the search results page if no search engine side access is involved, in which case it is expected that
        /// the parsed predicates and the free text are obtained in the same way as if the search engine were accessed. It is important that the
        /// delimiters are kept the same.
        /// </remarks>
        public void ParsePredicatesAndFreeText()
        {
            // A null keyword is treated as empty. Leading and trailing spaces are removed before
            // any filter is searched for.
            string unparsedKeyword = _searchInfo.Keyword == null ? string.Empty : _searchInfo.Keyword.Trim();

            _freeText = unparsedKeyword;
            if (!string.IsNullOrEmpty(unparsedKeyword))
            {
                _parsedFilterValuePairs = new Dictionary<string, string>();
                if (_searchInfo.SearchFilters != null && _searchInfo.SearchFilters.Count > 0)
                {
                    foreach (Field fld in _searchInfo.SearchFilters)
                    {
                        // The last case-insensitive occurrence of "Name:" is used, so if a filter
                        // appears twice the later value is the one taken.
                        int pos = unparsedKeyword.LastIndexOf(fld.Name + ":", StringComparison.OrdinalIgnoreCase);
                        string matchedValue = string.Empty;
                        if (pos >= 0)
                        {
                            // posStart points just past the colon. For example, "Department:" is
                            // 11 characters long, so a match at 0 gives posStart 11.
                            int posStart = pos + fld.Name.Length + 1;
                            int posEnd = 0;
                            if (posStart < unparsedKeyword.Length && unparsedKeyword[posStart] == '"')
                            {
                                posEnd = unparsedKeyword.IndexOf('"', posStart + 1);
                                // IndexOf returned -1, meaning the quote is never closed. The
                                // opening quote is skipped and the value runs to the next space or
                                // to the end, so `Title:"Dev` yields "Dev".
                                if (posStart > posEnd)
                                {
                                    posStart += 1;
                                    posEnd = unparsedKeyword.IndexOf(' ', posStart);
                                    if (posStart > posEnd)
                                    {
                                        matchedValue = unparsedKeyword.Substring(posStart);
                                    }
                                    else
                                    {
                                        matchedValue = unparsedKeyword.Substring(posStart, posEnd - posStart);
                                    }
                                }
                                else
                                {
                                    // Takes the characters between the two quotes, quotes
                                    // excluded: start posStart+1, length posEnd-posStart-1.
                                    matchedValue = unparsedKeyword.Substring(posStart + 1, posEnd - 1 - posStart);
                                }
                            }
                            else
                            {
                                // An unquoted value runs to the next space. For `Title:Dev bob`,
                                // posStart 6 and posEnd 9 give "Dev". With no later space the rest
                                // of the string is taken. A keyword ending in "Title:" yields "",
                                // which is ignored.
                                posEnd = unparsedKeyword.IndexOf(' ', posStart);
                                if (posStart > posEnd)
                                {
                                    matchedValue = unparsedKeyword.Substring(posStart);
                                }
                                else
                                {
                                    matchedValue = unparsedKeyword.Substring(posStart, posEnd - posStart);
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(matchedValue))
                        {
                            // Dictionary.Add throws if the same field name appears twice in
                            // SearchFilters and both copies match.
                            _parsedFilterValuePairs.Add(fld.Name, matchedValue);
                            // Removes the last "Name:value" occurrence, with optional quotes, from
                            // the free text, ignoring case. RightToLeft makes the regex find the
                            // same occurrence that LastIndexOf chose. Both parts are
                            // regex-escaped, so special characters in names or values match
                            // literally.
                            _freeText = System.Text.RegularExpressions.Regex.Replace(_freeText, System.Text.RegularExpressions.Regex.Escape(fld.Name + ":") + "\"?" + System.Text.RegularExpressions.Regex.Escape(matchedValue) + "\"?", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant | System.Text.RegularExpressions.RegexOptions.RightToLeft);
                        }
                    }
                }

                // Removing a filter can leave double spaces; this repeats until only single spaces
                // remain, then trims the ends.
                while (_freeText.Contains("  "))
                {
                    _freeText = _freeText.Replace("  ", " ");
                }

                _freeText = _freeText.Trim();
            }
            else
            {
                // An empty keyword means no filters at all (null rather than an empty dictionary)
                // and empty free text.
                _parsedFilterValuePairs = null;
                _freeText = string.Empty;
            }
        }       


        /// <summary>
        /// Gets the details of the people held in the manage people list.
        /// </summary> 
        public static DataTable GetManagePeople()
        {
            // Each account becomes one AccountName='value' condition inside an OR group appended
            // to a People-scope query.
            string searchField = "AccountName='";
            string operation = "Or";

            StringBuilder fullQuery = new StringBuilder();
            fullQuery.Append("SELECT AccountName, PreferredName, WorkEmail, UserName FROM Scope() WHERE  ( (\"SCOPE\" = 'People') )");

            using (SPSite site = new SPSite(SPContext.Current.Site.Url))
            {
                using (SPWeb webCurrent = SPContext.Current.Site.OpenWeb(SPContext.Current.Web.ServerRelativeUrl))
                {
                    // The manage-people list is looked up by name in the current web, and only its
                    // AccountDisplayName field is read.
                    SPList searchList = webCurrent.Lists[Constants.ManagePeopleListName];
                    SPView searchListView = searchList.DefaultView;
                    SPQuery newSPQuery = new SPQuery(searchListView);

                    // To make the Get Item method less expensive in terms of server resource last , we need to only get required property only " AccountDisplayName" to process further
                    newSPQuery.ViewFields = "<FieldRef Name='AccountDisplayName'/>";

                    SPListItemCollection resultsSearchList = searchList.GetItems(newSPQuery);
                    // The early return uses the list's ItemCount, while the loop below walks the
                    // items the default view's query returned.
                    int resultCount = searchList.ItemCount;

                    int appendedCount = 0;

                    if (resultCount == 0)
                    {
                        return null;
                    }

                    // create the ' acoountName=xyz or acoountName=aoc...'
                    fullQuery.Append(" and ( ");
                    foreach (SPListItem item in resultsSearchList)
                    {
                        appendedCount = appendedCount + 1;
                        // Single quotes are doubled so that each account stays inside its SQL
                        // string literal. With items x and y the group reads "( AccountName='x'Or
                        // AccountName='y')".
                        fullQuery.Append(searchField).Append(Convert.ToString(item["AccountDisplayName"], CultureInfo.InvariantCulture).Replace("'", "''")).Append("'");
                        // Comparing against the collection count places the operator between
                        // entries only, never after the last one.
                        if (appendedCount != resultsSearchList.Count)
                        {
                            fullQuery.Append(operation).Append(" ");
                        }
                    }
                    fullQuery.Append(")"); // created the entire query to get the details
                }

                // Unlike the instance searches, Execute here is not wrapped in a try block, so
                // search failures reach the caller.
                using (Query queryGetAllUsers = new FullTextSqlQuery(site))
                {
                    queryGetAllUsers.QueryText = fullQuery.ToString();
                    queryGetAllUsers.KeywordInclusion = KeywordInclusion.AllKeywords;
                    // At most Constants.SearchRowLimit people are returned, however many accounts
                    // the list holds.
                    queryGetAllUsers.RowLimit = Constants.SearchRowLimit;
                    queryGetAllUsers.EnableStemming = true;
                    queryGetAllUsers.TrimDuplicates = true;
                    queryGetAllUsers.ResultTypes = ResultType.RelevantResults;

                    // Returns the table named "ManagePeople" only when rows came back; every other
                    // outcome returns null.
                    ResultTableCollection resultsGetAllUsers = queryGetAllUsers.Execute();
                    if (resultsGetAllUsers != null)
                    {
                        using (ResultTable resultGetAllUsers = resultsGetAllUsers[ResultType.RelevantResults])
                        {
                            if (resultGetAllUsers != null && resultGetAllUsers.TotalRows > 0)
                            {
                                DataTable searchResult = new DataTable();
                                searchResult.Locale = CultureInfo.InvariantCulture;
                                searchResult.Load(resultGetAllUsers, LoadOption.OverwriteChanges);
                                searchResult.TableName = "ManagePeople";
                                return searchResult;
                            }
                        }
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Gets the search conditions (namely, the predicates) in TSQL format.
        /// </summary>
        /// <returns>The conditions in TSQL format.</returns>
        private string GetPredicatesAsQuery()
        {
            // Joins one CONTAINS condition per parsed filter with AND. The result is empty when
            // there is no keyword or no filter matched.
            StringBuilder conditionClause = new StringBuilder();
            bool bIsFirstClause = true;

            this.ParsePredicatesAndFreeText();
            if (_parsedFilterValuePairs != null)
            {
                foreach (string k in _parsedFilterValuePairs.Keys)
                {
                    if (!bIsFirstClause)
                    {
                        conditionClause.Append(" AND ");
                    }

                    bIsFirstClause = false;
                    // MatchExactWords and Like wrap the value in double quotes inside the literal,
                    // which makes CONTAINS treat it as a phrase. For example, Department = Sales
                    // East gives CONTAINS(Department ,'"Sales East"').
                    if (_searchInfo.SearchPredicate == BraleTo.SharePoint.PeopleDirectory.Common.SearchPredicate.MatchExactWords || _searchInfo.SearchPredicate == BraleTo.SharePoint.PeopleDirectory.Common.SearchPredicate.Like)
                    {
                        // Doubling single quotes keeps the value inside the SQL literal. The field
                        // name k is written as is and comes from the SearchFilters names.
                        conditionClause.Append("CONTAINS(").Append(k).Append(" ,'\"").Append(_parsedFilterValuePairs[k].Replace("'", "''")).Append("\"')");                           
                    }
                    else
                    {
                        // Other predicates pass the bare words, as in CONTAINS(Department,'Sales
                        // East').
                        conditionClause.Append("CONTAINS(");
                        conditionClause.Append(k);
                        conditionClause.Append(",'");
                        conditionClause.Append(_parsedFilterValuePairs[k].Replace("'", "''"));
                        conditionClause.Append("')");
                    }
                }
            }
            return conditionClause.ToString();
        }

        /// <summary>
        /// Gets the search conditions (namely, the predicates) in CAML format.
        /// </summary>
        /// <returns>The conditions in CAML format.</returns>
        private string GetPredicatesAsCAMLQuery(List<string> hiddenPeople)
        {
            // CAML And takes exactly two children, so extra conditions are nested to the left.
            // With filters A, B and C the result is <And><And>A B</And> C</And>, each condition
            // being a BeginsWith test.
            StringBuilder conditionClause = new StringBuilder();
            bool bIsFirstClause = true;

            this.ParsePredicatesAndFreeText();
            if (_parsedFilterValuePairs != null)
            {
                foreach (string k in _parsedFilterValuePairs.Keys)
                {
                    // Asterisks are removed and the value is XML-escaped. BeginsWith on the field
                    // acts as a prefix match for the whole value.
                    if (bIsFirstClause)
                    {
                        conditionClause.Append(string.Format("<BeginsWith><FieldRef Name='{0}' /><Value Type='Text'>{1}</Value></BeginsWith>", k, System.Security.SecurityElement.Escape(_parsedFilterValuePairs[k].Replace("*", ""))));
                        bIsFirstClause = false;
                    }
                    else
                    {
                        // The second and later conditions close an And at the end and open one at
                        // the front, wrapping everything built so far.
                        conditionClause.Append(string.Format("<BeginsWith><FieldRef Name='{0}' /><Value Type='Text'>{1}</Value></BeginsWith></And>", k, System.Security.SecurityElement.Escape(_parsedFilterValuePairs[k].Replace("*", ""))));
                        conditionClause.Insert(0, "<And>");
                    }
                }

                // Each hidden person adds a Neq on the account-name field. It uses the same
                // wrap-to-the-left nesting, and is the first condition itself when no filter
                // matched.
                if (hiddenPeople != null && hiddenPeople.Count > 0)
                {
                    foreach (string hiddenPerson in hiddenPeople)
                    {
                        conditionClause.Insert(0, bIsFirstClause ? string.Empty : "<And>");
                        conditionClause.Append(string.Format("<Neq><FieldRef Name='{0}' /><Value Type='Text'>{1}</Value></Neq>{2}", Constants.PropertyNameAccountNameListData, System.Security.SecurityElement.Escape(hiddenPerson), bIsFirstClause ? string.Empty : "</And>"));
                        bIsFirstClause = false;
                    }
                }

                // A Where element is emitted only if at least one condition was written. Otherwise
                // the string stays empty and the list query returns all items.
                if (!bIsFirstClause)
                {
                    conditionClause.Append("</Where>");
                    conditionClause.Insert(0, "<Where>");
                }
            }
            else
            {
                // No keyword: the only conditions possible are the hidden-people exclusions,
                // nested the same way with a counter in place of the first-clause flag.
                int count = 0;

                if (hiddenPeople != null && hiddenPeople.Count > 0)
                {
                    foreach (string hiddenPerson in hiddenPeople)
                    {
                        if (count == 0)
                        {
                            conditionClause.Append(string.Format("<Neq><FieldRef Name='{0}' /><Value Type='Text'>{1}</Value></Neq>", Constants.PropertyNameAccountNameListData, System.Security.SecurityElement.Escape(hiddenPerson)));

                        }                  
                        else
                        {
                            // From the second hidden person on, the clause built so far is wrapped
                            // together with the new Neq in an And.
                            conditionClause.Insert(0, "<And>");
                            conditionClause.Append(string.Format("<Neq><FieldRef Name='{0}' /><Value Type='Text'>{1}</Value></Neq></And>", Constants.PropertyNameAccountNameListData, System.Security.SecurityElement.Escape(hiddenPerson)));
                        }

                        count++;
                    }

                    // Reached only when there was at least one hidden person, so the Where element
                    // is never empty.
                    conditionClause.Append("</Where>");
                    conditionClause.Insert(0, "<Where>");
                }
            }
            return conditionClause.ToString();
        }

        /// <summary>
        /// Compose the full text query for Search DB.
        /// </summary>
        /// <param name="queryAddOn">The additional condition to hard-code into the query string.</param>
        /// <returns>The query string.</returns>
        private string ComposeFullTextQuery(string queryAddOn)
        {
            // The query has the form SELECT columns FROM scope() WHERE conditions, optionally
            // followed by ORDER BY. For example: SELECT A, B FROM scope() WHERE CONTAINS(C,'x')
            // AND ("SCOPE" ='People') ORDER BY A ASC.
            StringBuilder fullQuery = new StringBuilder();
            bool isWriting = false;

            fullQuery.Append("SELECT ");
            // The four built-in fields are substituted only when both the caller's selection and
            // Constants.DefaultDisplayFields are empty. The new collection is stored back into
            // _searchInfo.
            if (_searchInfo.SelectFields == null || _searchInfo.SelectFields.Count <= 0)
            {
                if (Constants.DefaultDisplayFields == null || Constants.DefaultDisplayFields.Count <= 0)
                {
                    _searchInfo.SelectFields = new FieldCollection();

                    Field fldK = new Field(Constants.PropertyNameFirstName, Constants.PropertyDisplayNameFirstName);
                    _searchInfo.SelectFields.Add(fldK);

                    fldK = new Field(Constants.PropertyNameLastName, Constants.PropertyDisplayNameLastName);
                    _searchInfo.SelectFields.Add(fldK);

                    fldK = new Field(Constants.PropertyNameDepartment, Constants.PropertyDisplayNameDepartment);
                    _searchInfo.SelectFields.Add(fldK);

                    fldK = new Field(Constants.PropertyNameJobTitle, Constants.PropertyDisplayNameJobTitle);
                    _searchInfo.SelectFields.Add(fldK);
                }
            }

            // Column order is the caller's fields first, then default display fields not already
            // listed, then default select fields in neither collection. No name is written twice.
            if (_searchInfo.SelectFields != null)
            {
                foreach (Field fld in _searchInfo.SelectFields)
                {
                    if (isWriting)
                    {
                        fullQuery.Append(", ");
                    }

                    fullQuery.Append(fld.Name);

                    isWriting = true;
                }
            }

            if (Constants.DefaultDisplayFields != null)
            {
                foreach (Field k in Constants.DefaultDisplayFields)
                {
                    if (_searchInfo.SelectFields != null && !_searchInfo.SelectFields.Contains(k.Name))
                    {
                        if (isWriting)
                        {
                            fullQuery.Append(", ");
                        }

                        fullQuery.Append(k.Name);
                        isWriting = true;
                    }
                }
            }

            if (Constants.DefaultSelectFields != null && Constants.DefaultSelectFields.Count > 0)
            {
                foreach (Field k in Constants.DefaultSelectFields)
                {
                    bool shouldSkip = false;
                    if (_searchInfo.SelectFields != null && _searchInfo.SelectFields.Contains(k.Name))
                    {
                        shouldSkip = true;
                    }
                    else if (Constants.DefaultDisplayFields != null && Constants.DefaultDisplayFields.Contains(k.Name))
                    {
                        shouldSkip = true;
                    }

                    if (!shouldSkip)
                    {
                        if (isWriting)
                        {
                            fullQuery.Append(", ");
                        }

                        fullQuery.Append(k.Name);
                        isWriting = true;
                    }
                }
            }
            // The WHERE keyword is always written. If nothing ever sets whereClauseNoTEmpty, the
            // whole text is discarded at the end.
            fullQuery.Append(" FROM scope() WHERE ");

            // Also re-parses the keyword, refreshing _freeText and _parsedFilterValuePairs as a
            // side effect.
            string predicatesClause = this.GetPredicatesAsQuery();

            bool whereClauseNoTEmpty = false;
            if (!string.IsNullOrEmpty(predicatesClause))
            {
                fullQuery.Append(predicatesClause);
                whereClauseNoTEmpty = true;
            }

                // The scope name goes inside a string literal with its single quotes doubled.
                if (!string.IsNullOrEmpty(_searchInfo.Scope))
                {
                    if (whereClauseNoTEmpty)
                    {
                        fullQuery.Append(" AND ");
                    }

                    fullQuery.Append("(\"SCOPE\" ='").Append(_searchInfo.Scope.Replace("'", "''")).Append("')");
                    whereClauseNoTEmpty = true;
                }
               
                // The add-on text is inserted inside parentheses without escaping. The search
                // methods here pass an empty string, so no add-on is added.
                if (!string.IsNullOrEmpty(queryAddOn))
                {
                    if (whereClauseNoTEmpty)
                    {
                        fullQuery.Append(" AND ");
                    }

                    fullQuery.Append("(").Append(queryAddOn).Append(")");
                    whereClauseNoTEmpty = true;
                }

                // Each non-empty hidden account adds an AccountName != condition. For ["a","b"]
                // the text is " AND AccountName !='a' And AccountName !='b' ". These conditions
                // alone do not mark the WHERE clause as non-empty.
                List<string> hiddenPeople = _searchInfo.HiddenPeople;

                if (hiddenPeople != null)
                {
                    if (hiddenPeople.Count > 0)
                    {
                        int count = hiddenPeople.Count;
                        int resultCount = 0;

                        if (count>0)
                        {
                            fullQuery.Append(" AND ");
                        }

                        for (int i = 0; i < count; i++)
                        {

                            resultCount = resultCount + 1;

                            if (!string.IsNullOrEmpty(hiddenPeople[i]))
                            {
                                fullQuery.Append("AccountName !='").Append(hiddenPeople[i].Replace("'", "''")).Append("'");
                            }

                            if (resultCount != count)
                            {
                                fullQuery.Append(" And ");
                            }
                        }

                        if (count > 0)
                        {
                            fullQuery.Append(" ");
                        }
                    }
                }

                // The sort field must be among the selected columns before it is put into ORDER
                // BY, and that membership test is the only check on the name.
                if (!string.IsNullOrEmpty(_searchInfo.SortField) && IsQueriedField(_searchInfo.SortField))
                {
                    // Sorting is skipped during the empty-result retry, so a sort on a property
                    // the index cannot order by does not hide results that exist.
                    if (whereClauseNoTEmpty && !_ignoreSorting)
                    {
                        fullQuery.Append(" ORDER BY ").Append(_searchInfo.SortField).Append(_searchInfo.SortOrder == SortOrder.Descending ? " DESC" : " ASC");
                        whereClauseNoTEmpty = true;
                    }
                   
                }

                if (whereClauseNoTEmpty)
                {
                    _fullTextQuery = fullQuery.ToString();
                    return _fullTextQuery;
                }
                else
                {
                    // Nothing is stored in this case, so _fullTextQuery keeps whatever an earlier
                    // call left there.
                    return string.Empty;
                }
            
        }

        /// <summary>
        /// Determines whether the given name is one of the fields selected by the full text query.
        /// </summary>
        /// <param name="name">The field name.</param>
        /// <returns>true if the field is selected; otherwise false.</returns>
        private bool IsQueriedField(string name)
        {
            // True when the name is in the caller's selection, the default display fields or the
            // default select fields — the same three sources used for the SELECT list.
            return (_searchInfo.SelectFields != null && _searchInfo.SelectFields.Contains(name))
                || (Constants.DefaultDisplayFields != null && Constants.DefaultDisplayFields.Contains(name))
                || (Constants.DefaultSelectFields != null && Constants.DefaultSelectFields.Contains(name));
        }

        /// <summary>
        /// Compose the CAML query.
        /// </summary>
        /// <param name="queryDisplay">The query display.</param>
        /// <returns>the CAML query</returns>
        private string ComposeCAMLQuery(ref string queryDisplay)
        {
            StringBuilder fullQuery = new StringBuilder();

            // The user-profile data source uses the profile default display fields; any other data
            // source uses the list-data defaults.
            FieldCollection defaultDisplayFields = (_searchInfo.DataSourceType == BraleTo.SharePoint.PeopleDirectory.Common.UserDataSource.UserProfile) ? Constants.DefaultDisplayFields : Constants.DefaultDisplayFieldsListData;

            // Same fallback as ComposeFullTextQuery: the four built-in fields are used only when
            // both the selection and the chosen defaults are empty.
            if (_searchInfo.SelectFields == null || _searchInfo.SelectFields.Count <= 0)
            {
                if (defaultDisplayFields == null || defaultDisplayFields.Count <= 0)
                {
                    _searchInfo.SelectFields = new FieldCollection();

                    Field fldK = new Field(Constants.PropertyNameFirstName, Constants.PropertyDisplayNameFirstName);
                    _searchInfo.SelectFields.Add(fldK);

                    fldK = new Field(Constants.PropertyNameLastName, Constants.PropertyDisplayNameLastName);
                    _searchInfo.SelectFields.Add(fldK);

                    fldK = new Field(Constants.PropertyNameDepartment, Constants.PropertyDisplayNameDepartment);
                    _searchInfo.SelectFields.Add(fldK);

                    fldK = new Field(Constants.PropertyNameJobTitle, Constants.PropertyDisplayNameJobTitle);
                    _searchInfo.SelectFields.Add(fldK);
                }
            }

            // Field names are inserted into FieldRef elements without escaping. The order matches
            // the full-text SELECT list.
            if (_searchInfo.SelectFields != null)
            {
                foreach (Field fld in _searchInfo.SelectFields)
                {
                    fullQuery.Append(string.Format("<FieldRef Name='{0}'/>", fld.Name));
                }
            }
          
            if (defaultDisplayFields != null)
            {
                foreach (Field fld in defaultDisplayFields)
                {
                    if (_searchInfo.SelectFields != null && !_searchInfo.SelectFields.Contains(fld.Name))
                    {
                        fullQuery.Append(string.Format("<FieldRef Name='{0}'/>", fld.Name));
                    }
                }
            }

            // List-data default select fields are added last, skipping any that are already
            // selected or already in the chosen default display fields.
            if (Constants.DefaultSelectFieldsListData != null && Constants.DefaultSelectFieldsListData.Count > 0)
            {
                foreach (Field fld in Constants.DefaultSelectFieldsListData)
                {
                    bool shouldSkip = false;

                    // If the selected fields contains default selected fields, take it out anyway then 
                    if (_searchInfo.SelectFields != null && _searchInfo.SelectFields.Contains(fld.Name))
                    {
                        shouldSkip = true;
                    }
                    else if (Constants.DefaultDisplayFields != null && defaultDisplayFields.Contains(fld.Name))
                    {
                        shouldSkip = true;
                    }         
                    
                    if (!shouldSkip)
                    {
                        fullQuery.Append(string.Format("<FieldRef Name='{0}'/>", fld.Name));
                    }
                }
            }

            // Builds the Where clause, also re-parsing the keyword and adding an exclusion for
            // each hidden person.
            string queryCAML = this.GetPredicatesAsCAMLQuery(_searchInfo.HiddenPeople);

            // The view fields are passed back through the ref argument; the return value carries
            // only the query.
            queryDisplay = fullQuery.ToString();    

            return queryCAML;
        }   

        /// <summary>
        /// Changes multi-valued columns to string.
        /// </summary>
        /// <param name="table">The data table to process.</param>
        private void ChangeMultiValuedColumnsToString(DataTable table)
        {
            // A null or column-less table is left untouched, and _multiValuedColumns is not
            // extended.
            if (table == null || table.Columns == null || table.Columns.Count <= 0)
            {
                return;
            }

            foreach (DataColumn column in table.Columns)
            {
                // The column types are compared by full type name, ignoring case, to find string[]
                // columns.
                if (string.Compare(typeof(string[]).FullName, column.DataType.FullName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    _multiValuedColumns.Add(column.ColumnName);
                }
            }

            if (table != null && table.Columns != null && table.Columns.Count > 0)
            {
                // Every name in the accumulated list is checked, including names from earlier
                // calls; the Contains test skips those this table does not have.
                foreach (string column in _multiValuedColumns)
                {
                    if (table.Columns.Contains(column))
                    {
                        // A string column is added beside the array column and filled with the
                        // values joined by ", ". The original is then removed and the new column
                        // takes its name, so the converted column moves to the end of the column
                        // order.
                        string tempColumnName = column + "_temp";
                        table.Columns.Add(tempColumnName, typeof(string));
                        if (table.Rows != null && table.Rows.Count > 0)
                        {
                            foreach (DataRow row in table.Rows)
                            {
                                row[tempColumnName] = Utilities.ParseValueFromStringArrayObjectToString(row[column], table.Columns[column].DataType.FullName, ", ");
                            }
                        }

                        table.Columns.Remove(column);
                        table.Columns[tempColumnName].ColumnName = column;
                    }
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Disposes the result table and suppresses finalization, since nothing remains for the
            // finalizer to do.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="SearchProcessor"/> class.
        /// </summary>
        ~SearchProcessor()
        {
            // From the finalizer the table is not touched, because other managed objects may
            // already have been collected.
            Dispose(false);
        }

        /// <summary>
        /// When overridden in a derived class, releases the unmanaged resources used by the <see cref="SearchProcessor"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Releases the table behind SearchResult, so the processor owns it and callers should
            // not keep using it after disposal.
            if (disposing && _searchResult != null)
            {
                _searchResult.Dispose();
            }
        }        

        /// <summary>
        /// Searches the picker people.
        /// </summary>
        /// <param name="matchName">Name of the match.</param>
        /// <returns></returns>
        public DataTable SearchPickerPeople(string matchName)
        {
            // Builds a prefix search on the picker filter columns within the People scope,
            // independently of _searchInfo.
            string fullTextQuery = ComposeQuery(matchName);

            // The table is never null, so the empty-row check below runs whenever the search
            // failed or matched nothing.
            DataTable searchResult = new DataTable();

            if (!string.IsNullOrEmpty(fullTextQuery))
            {
                SPSite context = SPControl.GetContextSite(HttpContext.Current);
                string userProfileSearchServiceUrl = context.Url;

                using (SPSite searchSite = new SPSite(userProfileSearchServiceUrl))
                {
                    using (Query query = new FullTextSqlQuery(searchSite))
                    {
                        query.QueryText = fullTextQuery;
                        query.KeywordInclusion = KeywordInclusion.AllKeywords;
                        query.EnableStemming = true;
                        query.TrimDuplicates = true;
                        query.ResultTypes = ResultType.RelevantResults; 

                        ResultTableCollection results = null;
                        try
                        {
                            results = query.Execute();
                        }
                        catch (Exception exception)
                        {
                            TraceProvider.WriteTrace(exception, this.GetType());
                        }

                        if (results != null)
                        {
                            using (ResultTable resultTable = results[ResultType.RelevantResults])
                            {
                                // Rows are loaded only when the search reported some; otherwise
                                // the table stays empty, with no columns.
                                if (resultTable != null && resultTable.TotalRows > 0)
                                {
                                    searchResult.Locale = CultureInfo.InvariantCulture;
                                    searchResult.Load(resultTable, LoadOption.OverwriteChanges);
                                    searchResult.TableName = Constants.ManagePeopleResultTableName;
                                }
                            }
                        }
                    }
                }
            }

            // With no people found, the picker display columns are created and site groups are
            // searched for the name instead.
            if (searchResult != null && searchResult.Rows.Count == 0)
            {
                for (int i = 0; i < Constants.DefaultManagePeoplePickerDisplayColumns.Count; i++)
                {
                    DataColumn col = searchResult.Columns.Add();
                    col.ColumnName = Constants.DefaultManagePeoplePickerDisplayColumns[i].Name;
                }
                SPWeb rootWeb = SPContext.Current.Site.RootWeb;
                foreach (SPGroup g in rootWeb.Groups)
                {
                    // Only an exact, case-insensitive match on a root-web group name is added. The
                    // account-name, user-name and work-email names must be among the picker
                    // display columns, or the row indexer throws.
                    if (g.Name.ToLowerInvariant().Equals(matchName.ToLowerInvariant()))
                    {
                        DataRow dr = searchResult.Rows.Add();
                        dr[Constants.PropertyNameAccountName] = g.Name;
                        dr[Constants.PropertyNameUserName] = g.Name;
                        dr[Constants.PropertyNameWorkEmail] = string.Empty;
                    }
                }

            }

            return searchResult;

        }

        /// <summary>
        /// Composes the query.
        /// </summary>
        /// <param name="matchName">Name of the match.</param>
        /// <returns></returns>
        internal static string ComposeQuery(string matchName)
        {
            // Single quotes are doubled and a % is appended, so " O'Neil " becomes O''Neil% for a
            // prefix LIKE match. A null matchName throws here.
            string property = matchName.Trim().Replace("'", "''") + '%';

            bool isWriting = false;

            StringBuilder fullTextQuery = new StringBuilder();

            fullTextQuery.Append("SELECT ");
            int i = 0;

            // The picker display columns are listed comma-separated in their configured order.
            if (Constants.DefaultManagePeoplePickerDisplayColumns != null)
            {
                for (i = 0; i < Constants.DefaultManagePeoplePickerDisplayColumns.Count; i++)
                {
                    if (isWriting)
                    {
                        fullTextQuery.Append(", ");
                    }

                    fullTextQuery.Append(Constants.DefaultManagePeoplePickerDisplayColumns[i].Name);

                    // Setting the flag after the first column means every later column is preceded
                    // by a comma.
                    if (i == 0)
                    {
                        isWriting = true;
                    }
                }
            }

            // Results are limited to the People scope, and the name filter is ANDed onto that
            // condition.
            fullTextQuery.Append(" FROM scope() WHERE (");
            fullTextQuery.Append(" \"SCOPE\" ='People')");
            bool isWritingFilter = false;
            fullTextQuery.Append(" AND (");

            // Each filter column gets the same LIKE pattern and the conditions are joined with Or.
            // For example: (C1 Like 'jo%' Or C2 Like 'jo%').
            if (Constants.DefaultManagePeoplePickerFilterColumns != null && Constants.DefaultManagePeoplePickerFilterColumns.Count > 0)
            {
                for (int j = 0; j < Constants.DefaultManagePeoplePickerFilterColumns.Count; j++)
                {
                    if (isWritingFilter)
                    {
                        fullTextQuery.Append(" Or ");
                    }

                    fullTextQuery.Append(Constants.DefaultManagePeoplePickerFilterColumns[j].Name);
                    fullTextQuery.Append(" Like '");
                    fullTextQuery.Append(property);
                    fullTextQuery.Append("'");

                    if (j == 0)
                    {
                        isWritingFilter = true;
                    }
                }
            }

            fullTextQuery.Append(")");

            return fullTextQuery.ToString();
        }

        /// <summary>
        /// Gets the manage people SP list.
        /// </summary>
        /// <returns></returns>
        internal static DataTable GetManagePeopleSPList()
        {            
            // The table has account-name and work-email columns. Only the account name is filled,
            // one row per list item with a non-null account value.
            DataTable searchResult = new DataTable();
            DataRow dr;

            using (SPSite site = new SPSite(SPContext.Current.Site.Url))
            {
                using (SPWeb webCurrent = SPContext.Current.Site.OpenWeb(SPContext.Current.Web.ServerRelativeUrl))
                {

                    searchResult.Columns.Add(Constants.PropertyNameAccountName);
                    searchResult.Columns.Add(Constants.PropertyNameWorkEmail);

                    List<string> aList = new List<string>();
                    SPList searchList = webCurrent.Lists[Constants.ManagePeopleListName];
                    if (searchList != null)
                    {
                        SPView searchListView = searchList.DefaultView;
                        SPQuery newSPQuery = new SPQuery(searchListView);

                        // Only the account column is requested from the list's default view.
                        newSPQuery.ViewFields = string.Format("<FieldRef Name='{0}'/>", Constants.ManagePeopleAccountColName);
                        // Only items whose DataSource field equals 1 are returned.
                        newSPQuery.Query = string.Format("<Where><Eq><FieldRef Name='{0}'/><Value Type='Number'>1</Value></Eq></Where>", "DataSource");

                        SPListItemCollection resultsSearchList = searchList.GetItems(newSPQuery);
                        int resultCount = resultsSearchList.Count;

                        // No matching items returns null rather than an empty table, so callers
                        // must check for null.
                        if (resultCount == 0)
                        {
                            return null;
                        }


                        foreach (SPListItem item in resultsSearchList)
                        {
                            // Items without the account field, or with a null value in it, are
                            // skipped silently.
                            if (item.Fields.ContainsField(Constants.ManagePeopleAccountColName))
                            {
                                if (item[Constants.ManagePeopleAccountColName] != null)
                                {
                                    aList.Add(item[Constants.ManagePeopleAccountColName].ToString());
                                    dr = searchResult.NewRow();
                                    dr[Constants.PropertyNameAccountName] = item[Constants.ManagePeopleAccountColName].ToString();
                                    searchResult.Rows.Add(dr);
                                }
                            }
                        }

                        return searchResult;
                    }
                    else
                    {
                        // Reached when the list lookup yields null; the message text is a resource
                        // key name.
                        throw new Exception("Exception_ManagePeopleListNotFound");
                    }

                }
            }
        }
        #endregion
    }
}
