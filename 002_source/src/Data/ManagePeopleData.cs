/*
 * Keeps a hidden SharePoint list of managed people accounts and filters people-search results
 * against it. CreateList builds the list from a template and hides it. AddListItems stores each
 * new account name in lowercase with a numeric DataSource tag, skipping names already present.
 * DeleteListItems removes the items that a name query matches. The two GetManagePeopleList
 * overloads read back the AccountDisplayName column, either for all rows or for one DataSource.
 * GetPickerUserList works only on DataTables, dropping from search results any account that is
 * already in the managed table.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Data;
using System.Globalization;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint.WebControls;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.SharePoint.Utilities;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using BraleTo.SharePoint.PeopleDirectory.Common;

namespace BraleTo.SharePoint.PeopleDirectory.Data
{
    /// <summary>
    /// All members are static and internal, and the class keeps no fields, so the calls share
    /// nothing but the list they address.
    /// </summary>
    class ManagePeopleData
    {
        /// <summary>
        /// Add records in managepeople list object model
        /// </summary>
        /// <param name="listName">SP List Name</param>
        /// <param name="listItemElements">listItemElements</param>
        internal static void AddListItems(string listName, List<string> listItemElements, int dataSource)
        {
            // The site and web are opened here and disposed by the using blocks, so nothing read
            // from them may be used after the method returns.
            using (SPSite objSite = new SPSite(SPContext.Current.Site.Url))
            {
                using (SPWeb objWeb = objSite.OpenWeb(SPContext.Current.Web.ServerRelativeUrl))
                {
                    SPList spList = objWeb.Lists[Constants.ManagePeopleListName];

                    // Nothing is written when the name list is null or empty.
                    if (spList != null && listItemElements != null && listItemElements.Count > 0)
                    {
                        // The items that already match the given names are fetched so that they
                        // can be dropped from the caller's list before any insert.
                        SPQuery query = Utilities.GetQueryWithOrConditions(listItemElements);
                        SPListItemCollection listCol = spList.GetItems(query);
                        foreach (SPListItem item in listCol)
                        {
                            // The caller's list is changed in place. For example, input ["a","b"]
                            // with "a" already stored leaves ["b"], and only "b" is added. After
                            // the call, the list holds just the names that were newly written.
                            if (listItemElements.Contains(item["AccountDisplayName"].ToString().ToLowerInvariant()))
                            {
                                listItemElements.Remove(item["AccountDisplayName"].ToString().ToLowerInvariant());
                            }
                        }
                        // Each remaining name becomes one item, saved by its own Update call, with
                        // the DataSource value that the overload taking a DataSource later filters
                        // on.
                        for (int i = 0; i < listItemElements.Count; i++)
                        {
                            SPListItem newItem = spList.Items.Add();
                            newItem[Constants.ManagePeopleAccountColName] = listItemElements[i].ToLowerInvariant();
                            newItem["DataSource"] = dataSource;
                            newItem.Update();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// To Delete the records in SPlist using SPQuery.[Object Model method]
        /// </summary>
        /// <param name="listName">SPlist name</param>
        /// <param name="listnameElements">list of records to be deleted</param>
        internal static void DeleteListItems(string listName, List<string> listnameElements)
        {
            // A null list fails here or on the Count check. An empty list deletes nothing.
            SPQuery query = Utilities.GetQueryWithOrConditions(listnameElements);

            if (listnameElements.Count > 0)
            {

                using (SPSite objSite = new SPSite(SPContext.Current.Site.Url))
                {
                    using (SPWeb objWeb = objSite.OpenWeb(SPContext.Current.Web.ServerRelativeUrl))
                    {
                        SPList userPeopleProperties = objWeb.Lists[Constants.ManagePeopleListName];

                        SPListItemCollection listItemsCol = userPeopleProperties.GetItems(query);
                        if (listItemsCol != null && listItemsCol.Count > 0)
                        {
                            bool bIteration = false;
                            // The loop deletes exactly as many items as the query returned.
                            // SPListItemCollection.Delete shifts the remaining items down, so
                            // index 0 is always the next one. With 3 matches it deletes at counts
                            // 3, 2 and 1, and at 0 it sets the flag and leaves.
                            for (int countDelItem = listItemsCol.Count; !bIteration; countDelItem--)
                            {
                                if (countDelItem < 1)
                                {
                                    bIteration = true;
                                    break;
                                }
                                listItemsCol.Delete(0);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// To Get the All records in manage people list [Object Model method]
        /// </summary>
        /// <returns>SPList item list</returns>
        internal static SPListItemCollection GetManagePeopleList()
        {
            SPListItemCollection objSPListItem = null;

            // the context's web: the returned items are read after this returns, so their web stays open
            SPWeb objWeb = SPContext.Current.Web;
            // TryGetList gives null for a missing list, so this overload returns null rather than
            // throwing.
            SPList objSPList = objWeb.Lists.TryGetList(Constants.ManagePeopleListName);

            if (objSPList != null)
            {
                SPView objView = objSPList.DefaultView;
                // Starting from the default view keeps that view's filter and sort, while
                // ViewFields narrows the returned columns to the account name.
                SPQuery objQuery = new SPQuery(objView);
                objQuery.ViewFields = "<FieldRef Name='AccountDisplayName'/>";
                objSPListItem = objSPList.GetItems(objQuery);
            }

            return objSPListItem;
        }

        /// <summary>
        /// Create CCMangePeople spList
        /// </summary>
        internal static bool CreateList()
        {

            // The new SPSite is built from the context web's URL, so site.OpenWeb() below opens
            // that same web under a separately disposed object.
            SPWeb thisWeb = SPControl.GetContextWeb(HttpContext.Current);
            string thisWebURL = thisWeb.Url;

            using (SPSite site = new SPSite(thisWebURL))
            {

                using (SPWeb web = site.OpenWeb())
                {
                    // This allows the list creation and updates to go through during the current
                    // request. It is turned off again only on the success path, before the web is
                    // disposed.
                    web.AllowUnsafeUpdates = true;
                    SPListTemplate spTemplate = Utilities.GetListTemplate(web, Constants.ManagePeopleListTemplateName);
                    if (spTemplate != null)
                    {
                        // The list is added with an empty description and is then hidden, so it
                        // does not show among the site's lists.
                        Guid newListGUID = web.Lists.Add(Constants.ManagePeopleListName, string.Empty, spTemplate);
                        SPList userPeopleProperties = web.Lists[newListGUID];
                        userPeopleProperties.Hidden = true;
                        userPeopleProperties.Update();
                        web.Update();
                        web.AllowUnsafeUpdates = false;
                        return true;
                    }
                    else
                    {
                        // A missing template ends in an exception with a localized resource
                        // message, so the method either returns true or throws.
                        throw new Exception((string)HttpContext.GetGlobalResourceObject("VelnoVo", "WP_ViewListTemplate", CultureInfo.CurrentCulture));
                    }
                }
            }
        }

        /// <summary>
        /// To check whether the CCManagePeople list exists [object model method]
        /// </summary>
        /// <returns>true or false</returns>
        internal static bool IsListExists()
        {
            return Utilities.IsListExists(Constants.ManagePeopleListName);
        }



        /// <summary>
        /// To Get DataTable for picker user list after subtracting the data from the people in managepeople list as per the rules defined in BDD
        /// </summary>
        /// <param name="dtManagedPeople">All records in managepeople list</param>
        /// <param name="dtSearchedPeople">Searched people records</param>
        /// <returns>picker user  datatable </returns>
        internal static DataTable GetPickerUserList(DataTable dtManagedPeople, DataTable dtSearchedPeople)
        {
            DataTable pickerTable = new DataTable();

            // The picker table gets one column per default display column. The rows added below
            // need columns named by PropertyNameAccountName and PropertyNameUserName among them.
            for (int intCol = 0; intCol < Constants.DefaultManagePeoplePickerDisplayColumns.Count; intCol++)
            {
                DataColumn tableColumn = pickerTable.Columns.Add();
                tableColumn.ColumnName = Constants.DefaultManagePeoplePickerDisplayColumns[intCol].Name;
            }

            if (dtManagedPeople != null && dtManagedPeople.Rows.Count > 0 && dtManagedPeople.Columns.Contains(Constants.PropertyNameAccountName))
            {
                // When managed people exist, dtSearchedPeople must not be null. If it has no rows
                // or no account column, the empty picker table is returned.
                if (dtSearchedPeople.Rows.Count > 0 && dtSearchedPeople.Columns.Contains(Constants.PropertyNameAccountName))
                {
                    bool isNotHidden = true;
                    for (int searchedIndex = 0; searchedIndex < dtSearchedPeople.Rows.Count; searchedIndex++)
                    {
                        for (int managedIndex = 0; managedIndex < dtManagedPeople.Rows.Count; managedIndex++)
                        {
                            // Equals on the cell objects compares both the type and the exact
                            // value, so string accounts match case-sensitively. For example,
                            // searched a, b, c against managed b gives picker rows a and c.
                            if (dtManagedPeople.Rows[managedIndex][Constants.PropertyNameAccountName].Equals(dtSearchedPeople.Rows[searchedIndex][Constants.PropertyNameAccountName]))
                            {
                                isNotHidden = false;
                            }
                        }
                        if (isNotHidden)
                        {
                            DataRow newRow = pickerTable.Rows.Add();
                            newRow[Constants.PropertyNameAccountName] = dtSearchedPeople.Rows[searchedIndex][Constants.PropertyNameAccountName];
                            newRow[Constants.PropertyNameUserName] = dtSearchedPeople.Rows[searchedIndex][Constants.PropertyNameUserName];
                        }
                        // The flag is reset for each searched row, so a match only hides the row
                        // it was found for.
                        isNotHidden = true;
                    }
                }
            }
            else if (dtSearchedPeople != null && dtSearchedPeople.Rows.Count > 0)
            {
                // With no managed people, the searched table itself is returned, with its own
                // columns, rather than a copy.
                pickerTable = dtSearchedPeople;
            }
            return pickerTable;   
        }




        internal static SPListItemCollection GetManagePeopleList(int dataSource)
        {
            // the context's web: the returned items are read after this returns, so their web stays open
            SPWeb objWeb = SPContext.Current.Web;
            // Unlike the parameterless overload, the string indexer throws when the list is
            // missing instead of returning null.
            SPList objSPList = objWeb.Lists[Constants.ManagePeopleListName];

            SPView objView = objSPList.DefaultView;
            SPQuery objQuery = new SPQuery(objView);
            // This replaces the default view's query, dropping its filter and sort. For example,
            // dataSource 2 gives <Where><Eq><FieldRef Name='DataSource'/><Value
            // Type='Number'>2</Value></Eq></Where>, which matches items that AddListItems wrote
            // with 2.
            objQuery.Query = string.Format("<Where><Eq><FieldRef Name='{0}'/><Value Type='Number'>" + dataSource + "</Value></Eq></Where>", "DataSource");
            objQuery.ViewFields = string.Format("<FieldRef Name='{0}'/>", "AccountDisplayName");
            return objSPList.GetItems(objQuery);
        }


    }
}
