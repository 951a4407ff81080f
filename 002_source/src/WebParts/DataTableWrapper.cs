/*
 * Runs a people search built from a query string and returns the results as a DataTable, keeping
 * the SearchProcessor so GetCount can report the total number of matches. GetData must run before
 * GetCount on the same instance, because GetCount reads the processor created by the most recent
 * GetData call.
 */
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Web.UI;
using System.Security.Permissions;
using Microsoft.SharePoint;
using BraleTo.SharePoint.Diagnostics;
using Microsoft.SharePoint.Administration;
using BraleTo.SharePoint.PeopleDirectory.Common;
using System.Collections.Specialized;
using System.Data;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;

namespace BraleTo.SharePoint.PeopleDirectory.WebParts {
    public class DataTableWrapper {
        private SearchProcessor _searchProcessor;

        internal SearchProcessor SearchProcessor {
            get { return _searchProcessor; }
            set { _searchProcessor = value; }
        }

        public DataTableWrapper() {

        }

        #region GetData
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        public DataTable GetData(int maximumRows, int startRowIndex, NameValueCollection queryString, string sortField, SortOrder sortOrder) {
            // The view is parsed first because SearchInfo.Parse takes it; the caller's sort
            // settings and page size are then set on the result, and the scope is fixed to
            // Constants.PeopleScope.
            SearchView searchView = SearchView.Parse(queryString);
            SearchInfo searchInfo = SearchInfo.Parse(queryString, searchView);
            searchInfo.SortOrder = sortOrder;
            searchInfo.SortField = sortField;
            searchInfo.PageSize = maximumRows;
            searchInfo.Scope = Constants.PeopleScope;
            _searchProcessor = new SearchProcessor(searchInfo);
            _searchProcessor.Search();
            DataTable dt = _searchProcessor.SearchResult;
            // The search result can be null; the table is named only when one is returned.
            if (dt != null) {
                dt.TableName = "SearchResultsTable";
            }
            return dt;
        }

        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        public DataTable GetData(NameValueCollection queryString, string sortField, SortOrder sortOrder, int startRowIndex) {
            SearchView searchView = SearchView.Parse(queryString);
            SearchInfo searchInfo = SearchInfo.Parse(queryString, searchView);
            searchInfo.SortOrder = sortOrder;
            searchInfo.SortField = sortField;
            // This overload sets the start record from startRowIndex instead of setting a page
            // size.
            searchInfo.StartRecord = startRowIndex;
            searchInfo.Scope = Constants.PeopleScope;
            _searchProcessor = new SearchProcessor(searchInfo);
            _searchProcessor.Search();
            DataTable dt = _searchProcessor.SearchResult;
            if (dt != null) {
                dt.TableName = "SearchResultsTable";
            }
            return dt;
        }
        #endregion

        #region GetCount
        public int GetCount(NameValueCollection queryString, string sortField, SortOrder sortOrder) {
            try {
                // Returns the total held by the processor from the latest GetData; before any
                // GetData call the field is null and this throws NullReferenceException, which the
                // catch rethrows unchanged.
                return _searchProcessor.TotalRecordCount;
            }
            catch {
                throw;
            }
        }
        #endregion

    }
}
