namespace BraleTo.SharePoint.PeopleDirectory.Data
{
    using System.Collections.Generic;
    using BraleTo.SharePoint.PeopleDirectory.Common;
    using Microsoft.SharePoint;

    /// <summary>
    /// Property List Data Operations
    /// </summary>
    internal static class PropertyListOperations
    {
        /// <summary>
        /// Retrieve the User Profile Properties List and return a collection of user profile propertie
        /// </summary>
        /// <param name="listName">property List name from where Data has to be extracted</param>
        /// <returns>List Item Collection</returns>
        internal static SPListItemCollection GetUserProfileProperties(string listName)
        {
            // the context's root web: the returned items are read after this returns, so their web stays open
            SPWeb objWeb = SPContext.Current.Site.RootWeb;
            // Reads from the root web, so one properties list serves the whole site collection.
            // All items are returned without a filter.
            SPList propertyList = objWeb.Lists[listName];
            return propertyList.Items;
        }

        /// <summary>
        /// Adds property to the list.
        /// </summary>
        /// <param name="listName">List Name where List is to be inserted.</param>
        /// <param name="propertyName">name of the property</param>
        /// <param name="displayName">display name of the property</param>
        /// <param name="isMultiValued">if the property is multi valued</param>
        /// <param name="canBeDeleted">if the property can be deleted</param>
        /// <returns>operation status</returns>
        internal static int AddProperty(string listName, string propertyName, string displayName, bool isMultiValued, bool canBeDeleted)
        {
            // -1 means a property with this name already exists and nothing was added. Otherwise
            // the new item's ID is returned.
            int result = -1;
            SPSite site = SPContext.Current.Site;
            SPWeb web = site.RootWeb;
            SPList propertyList = web.Lists[listName];
            List<string> propertyNameContainer = new List<string>();
            propertyNameContainer.Add(Constants.ManagePropertiesListColumn_PropertyName);
            SPQuery query = new SPQuery();
            // Looks for existing items whose property-name column holds propertyName. Any hit
            // blocks the add.
            query.Query = Utilities.GetQueryWithOrConditions(propertyNameContainer, propertyName);
            SPListItemCollection itemCollection = propertyList.GetItems(query);
            if (itemCollection == null || itemCollection.Count == 0)
            {
                SPListItem newItem = propertyList.Items.Add();
                newItem[Constants.ManagePropertiesListColumn_PropertyName] = propertyName;
                newItem[Constants.ManagePropertiesListColumn_DisplayName] = displayName;
                newItem[Constants.ManagePropertiesListColumn_IsMultiValued] = isMultiValued;
                newItem[Constants.ManagePropertiesListColumn_CanBeDeleted] = canBeDeleted;
                newItem.Update();
                result = newItem.ID;
            }

            return result;
        }

        /// <summary>
        /// Deletes the list item based on the names passed
        /// </summary>
        /// <param name="listName">List name from where items to be deleted</param>
        /// <param name="propertyNames">List Items to be deleted</param>
        internal static void DeleteListItems(string listName, List<string> propertyNames)
        {
            SPQuery query = new SPQuery();
            query.Query = Utilities.GetQueryWithOrConditions(Constants.ManagePropertiesListColumn_PropertyName, propertyNames);

            // An empty name list deletes nothing.
            if (propertyNames.Count > 0)
            {
                using (SPSite site = new SPSite(SPContext.Current.Site.Url))
                {
                    using (SPWeb web = site.RootWeb)
                    {
                        SPList propertyList = web.Lists[listName];
                        SPListItemCollection itemCollection = propertyList.GetItems(query);
                        if (itemCollection != null && itemCollection.Count > 0)
                        {
                            // Count is the number of items still to examine, fixed from the query
                            // result, so each item is looked at once.
                            bool isEnd = false; int Count = itemCollection.Count;
                            int index = 0;
                            while (!isEnd)
                            {
                                if (Count < 1)
                                {
                                    isEnd = true;
                                    break;
                                }

                                // Items whose CanBeDeleted is false are kept by stepping past
                                // them. A deleted item shifts the next one into the same index, so
                                // index stays put. Example with [kept, deletable, kept]: index 0
                                // is kept and index moves to 1. The item at 1 is deleted, and the
                                // third item moves to 1. It is kept and index moves to 2. Count
                                // then reaches 0.
                                if (itemCollection[index][Constants.ManagePropertiesListColumn_CanBeDeleted].ToString().Equals("false", System.StringComparison.OrdinalIgnoreCase))
                                {
                                    index++;
                                }
                                else
                                {
                                    itemCollection.Delete(index);
                                }

                                Count--;
                            }
                        }
                    }
                }
            }
        }
    }
}
