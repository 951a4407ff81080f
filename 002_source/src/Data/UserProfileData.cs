/*
 * Reads people data for the directory from SharePoint search and the user profile service. Both
 * GetFilterValues overloads run a FullTextSqlQuery against the people scope and reduce the
 * relevant-results table to a single distinct column for the chosen field. The second overload
 * first excludes values listed in a table of hidden people, and it rethrows execution failures as
 * MalformedQueryException. The other two methods build a UserProfileManager from the current
 * request's site and read profile property definitions. Every method needs a live SharePoint
 * request, through SPContext.Current or HttpContext.Current.
 */
namespace BraleTo.SharePoint.PeopleDirectory.Data
{
    #region namespace(s)

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Text;
    using System.Web;

    using BraleTo.SharePoint.Diagnostics;
    using BraleTo.SharePoint.PeopleDirectory.Common;
    using BraleTo.SharePoint.PeopleDirectory.Exceptions;

    using Microsoft.Office.Server;
    using Microsoft.Office.Server.Search.Query;
    using Microsoft.Office.Server.UserProfiles;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.WebControls;
    using PropertyCollection = Microsoft.Office.Server.UserProfiles.PropertyCollection;

    #endregion

    /// <summary>
    /// The people data manager.
    /// </summary>
    internal static class UserProfileData
    {
        #region public methods

        /// <summary>
        /// Query User Profile to get distinct values used to filter the user's listing
        /// </summary>
        /// <param name="filterField">Selected Filter Field</param>
        /// <returns>DataTable of Filter Values</returns>
        internal static DataTable GetFilterValues(string filterField)
        {
            using (Query braleToUpQuery = new FullTextSqlQuery(SPContext.Current.Site))
            {
                // filterField goes into the select list as written, so it must name a managed
                // property; the SCOPE condition keeps only people results.
                braleToUpQuery.QueryText = string.Format(@"Select {0} from scope() where (""SCOPE"" ='people') ", filterField);
                braleToUpQuery.KeywordInclusion = KeywordInclusion.AllKeywords;
                braleToUpQuery.EnableStemming = true;
                // This flag trims duplicate search results, not repeated field values; distinct
                // values come from ToTable further down.
                braleToUpQuery.TrimDuplicates = true;
                braleToUpQuery.StartRow = 0;
                // At most Constants.SearchRowLimit profiles are read, so a value held only by
                // profiles past that limit is missing from the list.
                braleToUpQuery.RowLimit = Constants.SearchRowLimit;
                braleToUpQuery.ResultTypes = ResultType.RelevantResults;

                ResultTableCollection resultTableCollection = braleToUpQuery.Execute();

                // Get search result table
                ResultTable filterFieldsTable = resultTableCollection[ResultType.RelevantResults];

                // Create datatable return from result, aggregate and sort
                DataTable tempDataTable = new DataTable("FilterFields");
                tempDataTable.Locale = CultureInfo.InvariantCulture;
                // Load reads the ResultTable as a data reader, so the DataTable gets one column
                // per selected property.
                tempDataTable.Load(filterFieldsTable, LoadOption.OverwriteChanges);

                DataView tempDataView = tempDataTable.DefaultView;
                tempDataView.Sort = filterField;

                // Passing true makes ToTable keep one row per unique value in the view's sort
                // order, e.g. Sales, HR, Sales becomes HR, Sales.
                DataTable dtData = tempDataView.ToTable("FilterData", true, new[] { filterField });

                return dtData;
            }
        }

        /// <summary>
        /// Query User Profile to get filtered values to filter the user's listing based on hidden people list
        /// </summary>
        /// <param name="filterField">Selecte Filter Field</param>
        /// <param name="dtManagedPeople">DataTable of Hidden Users</param>
        /// <returns>DataTable of Filter Values</returns>
        internal static DataTable GetFilterValues(string filterField, DataTable dtManagedPeople)
        {
            // Define CQL Query to Full Text Query object

            StringBuilder sbQuery = new StringBuilder();

            sbQuery.Append("Select ");
            sbQuery.Append(filterField);
            sbQuery.Append(" From Scope() where ");
            sbQuery.Append(@"(""Scope"" = 'People')");

            bool bFirstCondition = true;
            bool bWhereCondition = false;
            int iRow;

            // If the table is null or lacks the field's column, the query keeps only the scope
            // condition and gets no ORDER BY.
            if (dtManagedPeople != null && dtManagedPeople.Columns.Contains(filterField.ToUpperInvariant()))
            {
                for (iRow = 0; iRow < dtManagedPeople.Rows.Count; iRow++)
                {
                    // Empty values are skipped, so they add no condition.
                    if (dtManagedPeople.Rows[iRow][filterField.ToUpperInvariant()].ToString() != string.Empty)
                    {
                        // Trace for field Dept and rows A, empty, B: the query ends with AND (
                        // Dept!='A' AND Dept!='B' ) followed by ORDER BY Dept ASC.
                        if (bFirstCondition)
                        {
                            sbQuery.Append(" AND ( ");
                            bFirstCondition = false;
                        }

                        if (bWhereCondition)
                        {
                            sbQuery.Append(" AND ");
                        }

                        sbQuery.Append(filterField);
                        sbQuery.Append("!='");
                        // Single quotes are doubled so that a value such as O'Neil stays inside
                        // the string literal.
                        sbQuery.Append(dtManagedPeople.Rows[iRow][filterField.ToUpperInvariant()].ToString().Replace("'", "''"));
                        sbQuery.Append("'");

                        bWhereCondition = true;
                    }
                }

                // The bracket opened on the first non-empty value is closed only if at least one
                // condition was written.
                if (bWhereCondition)
                {
                    sbQuery.Append(" )");
                }

                // This overload sorts inside the query, while the first overload sorts through the
                // DataView.
                sbQuery.Append(" ORDER BY ");
                sbQuery.Append(filterField);
                sbQuery.Append(" ASC ");
            }

            using (SPSite spSite = new SPSite(SPContext.Current.Site.Url))
            {
                using (Query keyQuery = new FullTextSqlQuery(spSite))
                {
                    keyQuery.QueryText = sbQuery.ToString();
                    keyQuery.KeywordInclusion = KeywordInclusion.AllKeywords;
                    keyQuery.EnableStemming = true;
                    keyQuery.TrimDuplicates = true;
                    keyQuery.ResultTypes = ResultType.RelevantResults;
                    keyQuery.RowLimit = Constants.SearchRowLimit;
                    keyQuery.StartRow = 0;

                    ResultTableCollection allResults = null;

                    try
                    {
                        allResults = keyQuery.Execute();
                    }
                    catch (Exception ex)
                    {
                        // The full query text goes to the trace log, and the error is rethrown
                        // with a localized message and the original exception as its inner
                        // exception.
                        TraceProvider.WriteTrace(TraceSeverity.Unexpected, "An error in executing the query. Query: " + sbQuery.ToString(), typeof(UserProfileData));
                        MalformedQueryException exception = new MalformedQueryException(Utilities.GetLocalizedString("ErrorMessage_MalformedQuery"), ex);
                        throw exception;
                    }

                    // When Execute returns null, control falls through and the method returns
                    // null, so callers must handle a null table.
                    if (allResults != null)
                    {
                        ResultTable filterFieldsTable = allResults[ResultType.RelevantResults];

                        // Create datatable return from result, aggregate and sort
                        DataTable tableOfFilterFields = new DataTable("FilterFields");
                        tableOfFilterFields.Locale = CultureInfo.InvariantCulture;
                        tableOfFilterFields.Load(filterFieldsTable, LoadOption.OverwriteChanges);

                        DataView viewOfTable = tableOfFilterFields.DefaultView;

                        // Distinct rows keep the order of the results, which the ORDER BY clause
                        // already sorted.
                        DataTable tableOfFilterFieldsData = viewOfTable.ToTable("FilterData", true, new[] { filterField });

                        return tableOfFilterFieldsData;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the property display name localized.
        /// </summary>
        /// <param name="propertyDisplayNames">The property display names.</param>
        /// <returns>
        /// Dictionary object
        /// </returns>
        internal static Dictionary<string, string> GetPropertyDisplayNameLocalized(string[] propertyDisplayNames)
        {
            Dictionary<string, string> propertyDictionary = new Dictionary<string, string>();

            // The site comes from the current HTTP request, and the UserProfileManager is bound to
            // that site's server context.
            SPSite defaultSite = SPControl.GetContextSite(HttpContext.Current);
            ServerContext serverContext = ServerContext.GetContext(defaultSite);
            UserProfileManager userProfileManager = new UserProfileManager(serverContext);

            if (userProfileManager != null)
            {
                PropertyCollection propertyCollection = userProfileManager.Properties;

                if (propertyCollection != null)
                {
                    for (int nRow = 0; nRow < propertyDisplayNames.Length; nRow++)
                    {
                        // Each name is looked up as a profile property name and mapped to its
                        // display name; a name repeated in the array makes Dictionary.Add throw
                        // ArgumentException.
                        propertyDictionary.Add(propertyDisplayNames[nRow], propertyCollection.GetPropertyByName(propertyDisplayNames[nRow]).DisplayName);
                    }

                    return propertyDictionary;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets all properties.
        /// </summary>
        /// <returns>All Properties</returns>
        internal static PropertyCollection GetAllProperties()
        {
            SPSite defaultSite = SPControl.GetContextSite(HttpContext.Current);
            ServerContext serverContext = ServerContext.GetContext(defaultSite);
            UserProfileManager userProfileManager = new UserProfileManager(serverContext);

            if (userProfileManager != null)
            {
                // This returns the property definitions held by the profile service, not the
                // values of any one user.
                return userProfileManager.Properties;
            }

            return null;
        }

        #endregion
    }
}
