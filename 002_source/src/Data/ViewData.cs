/*
 * Reads and writes the hidden list that stores people-directory view settings, through one lazily
 * created shared instance. Writers open their own SPSite and SPWeb from the context web's URL and
 * dispose them, while lookups go through Utilities.GetCamlQueryResult. The list is kept to one
 * default view: AddListItem clears the flag on other items before saving a new default, and
 * GetDefaultViewItem clears duplicates when it reads. CreateList builds the list from a template
 * and then seeds it with a default card view through AddDefaultViewListItem and AddListItem.
 * CheckFeatureActivation throws when the people-directory feature is not active on the site
 * collection.
 */
namespace BraleTo.SharePoint.PeopleDirectory.Data
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using System.Web;
    using BraleTo.SharePoint.PeopleDirectory.Common;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;

    /// <summary>
    /// Represent Data operations for view.
    /// </summary>
    internal class ViewData
    {
        /// <summary>
        /// Stores instance of this class.
        /// </summary>
        private static ViewData _instance;

        /// <summary>
        /// Lock object for instance creation.
        /// </summary>
        private static object _syncRoot = new object();
        
        /// <summary>
        /// CAML query to fetch single view item based on id.
        /// </summary>
        private string CAML_GET_VIEW_WHERE_ID = "<OrderBy><FieldRef Name=\"ID\" /></OrderBy>" +
                                                 "<Where><Eq><FieldRef Name=\"ID\" />" +
                                                 "<Value Type=\"Counter\">{0}</Value></Eq></Where>";
        
        /// <summary>
        /// CAML query to fetch all view items..
        /// </summary>
        private string CAML_ALL_VIEW_ITEMS = "<OrderBy><FieldRef Name=\"{0}\" /></OrderBy>";
        
        /// <summary>
        /// CAML query for getting single view items for name
        /// </summary>
        private string CAML_GET_VIEW_WHERE = "<Where><Eq><FieldRef Name=\"{0}\" />" +
                                                 "<Value Type=\"{1}\">{2}</Value></Eq></Where>";
        
        /// <summary>
        /// Gets instance of the class.
        /// </summary>
        public static ViewData Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Double-checked locking: the outer null test skips the lock once the instance
                    // exists. The inner test inside the lock stops two threads that both saw null
                    // from each creating an instance, so every caller ends up sharing one
                    // ViewData.
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new ViewData();
                        }
                    }
                }

                return _instance;
            }
        }
        
        /// <summary>
        /// Deletes the view item.
        /// </summary>
        /// <param name="ItemId">Item id.</param>
        /// <returns>Operation successful status</returns>
        public bool DeleteView(int ItemId)
        {
            // Returns true only when the ID query finds exactly one item and it is deleted; no
            // match, or more than one, leaves the list unchanged and returns false.
            bool isSuccess = false;
            try
            {
                // The context web is read only for its URL; the site and web that perform the
                // delete are opened here and disposed by the using blocks.
                SPWeb web = SPControl.GetContextWeb(HttpContext.Current);
                string weburl = web.Url;

                using (SPSite objSite = new SPSite(weburl))
                {
                    using (SPWeb objWeb = objSite.OpenWeb())
                    {
                        objWeb.AllowUnsafeUpdates = true;

                        SPQuery objSpQuery = new SPQuery();
                        // GetQueryForViewItem matches the list's ID column, so at most one item
                        // can come back for a given ItemId.
                        objSpQuery.Query = GetQueryForViewItem(ItemId);

                        SPListItemCollection objlic = objWeb.Lists[Constants.ViewListName].GetItems(objSpQuery);

                        if (objlic != null && objlic.Count == 1)
                        {
                            objlic[0].Delete();
                            isSuccess = true;
                        }

                        objWeb.AllowUnsafeUpdates = false;
                    }
                }
            }
            catch
            {
                throw;
            }

            return isSuccess;
        }
        
        /// <summary>
        /// AddList Item
        /// </summary>
        /// <param name="listItemElements">listItem Collection</param>
        /// <returns>operation successful flag</returns>
        internal int AddListItem(Dictionary<string, string> listItemElements)
        {
            // Saves one view item from column-name/value pairs and returns its ID. The dictionary
            // must hold the Id and IsDefaultView keys, or the indexer throws KeyNotFoundException.
            // An empty Id creates a new item; a numeric Id updates the item that has that ID.
            try
            {
                SPWeb web = SPControl.GetContextWeb(HttpContext.Current);
                string weburl = web.Url;

                int insertedId = -1;
                using (SPSite objSite = new SPSite(weburl))
                {
                    using (SPWeb objWeb = objSite.OpenWeb())
                    {
                        objWeb.AllowUnsafeUpdates = true;
                        
                        SPList list = objWeb.Lists[Constants.ViewListName];

                        // When the values mark this view as default, every item currently flagged
                        // default is cleared first, so only the saved item keeps the flag.
                        // Convert.ToBoolean accepts "True" or "false" in any letter case, but a
                        // value such as "1" throws FormatException.
                        if (!string.IsNullOrEmpty(listItemElements[Constants.ListColumnNameIsDefaultView]) && 
                            Convert.ToBoolean(listItemElements[Constants.ListColumnNameIsDefaultView], CultureInfo.InvariantCulture))
                        {
                            SPQuery objSpQuery = new SPQuery();
                            objSpQuery.Query = GetQueryForDefaultView();

                            SPListItemCollection lic = list.GetItems(objSpQuery);

                            if (lic != null && lic.Count > 0)
                            {
                                foreach (SPListItem item in lic)
                                {
                                    item[Constants.ListColumnNameIsDefaultView] = false;
                                    item.Update();
                                }
                            }
                        }

                        SPListItem newItem;
                        // GetViewItem returns null unless exactly one item has this ID, so the Id
                        // must name an existing item for the item's Web to be read on the next
                        // line.
                        if (!string.IsNullOrEmpty(listItemElements[Constants.ListColumnNameId]))
                        {
                            newItem = GetViewItem(Convert.ToInt32(listItemElements[Constants.ListColumnNameId], CultureInfo.InvariantCulture));
                            // The existing item is loaded through Utilities.GetCamlQueryResult
                            // rather than objWeb, so the web it belongs to needs unsafe updates
                            // allowed as well.
                            newItem.Web.AllowUnsafeUpdates = true;
                        }
                        else
                        {
                            newItem = list.Items.Add();
                        }
                        
                        // Copies every key except Id, which only selects the item, as a column
                        // value; a null value is stored as an empty string. Example: {Id: "",
                        // ViewName: "Team", IsDefaultView: "True"} clears other defaults and adds
                        // a new item with ViewName "Team".
                        foreach (string key in listItemElements.Keys)
                        {
                            if (key != Constants.ListColumnNameId)
                            {
                                string value = (listItemElements[key] == null) ? string.Empty : listItemElements[key];
                                newItem[key] = value;
                            }
                        }
                        
                        newItem.Update();
                        // SharePoint assigns the ID of a new item when it is first saved, so the
                        // ID is read after Update.
                        insertedId = newItem.ID;
                        
                        objWeb.AllowUnsafeUpdates = false;
                        newItem.Web.AllowUnsafeUpdates = false;
                    }
                }

                return insertedId;
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// Gets the view item.
        /// </summary>
        /// <param name="id">Id for Item to be retrieved.</param>
        /// <returns>List Item</returns>
        internal SPListItem GetViewItem(int id)
        {
            // Example: id 12 fills {0} to give a Where clause on ID with <Value
            // Type="Counter">12</Value>. The count test below amounts to Count == 1, so an item is
            // returned only for a single match, and null for none or several.
            string queryStmt = string.Format(CultureInfo.InvariantCulture, CAML_GET_VIEW_WHERE_ID, id);
            SPListItemCollection viewItemCollection = Utilities.GetCamlQueryResult(Constants.ViewListName, queryStmt, false);

            try
            {
                if (viewItemCollection != null && viewItemCollection.Count > 0 && viewItemCollection.Count <= 1)
                {
                    return viewItemCollection[0];
                }
            }
            catch (SPException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }

            return null;
        }
        
        /// <summary>
        /// Gets the Default Item from the list.
        /// </summary>
        /// <returns>Default View List Item</returns>
        internal SPListItem GetDefaultViewItem()
        {
            // Matches items whose IsDefaultView column equals the Boolean value 1, which CAML
            // reads as true.
            string queryStmt = string.Format(CultureInfo.InvariantCulture, CAML_GET_VIEW_WHERE, Constants.ListColumnNameIsDefaultView, "Boolean", "1");
            SPListItemCollection viewItemCollection = Utilities.GetCamlQueryResult(Constants.ViewListName, queryStmt, false);

            try
            {
                if (viewItemCollection != null && viewItemCollection.Count > 0)
                {
                    // When several items carry the default flag, the first one returned is kept
                    // and every later one has its flag cleared and saved, so later reads find a
                    // single default. Example: three flagged items leave only item 0 flagged, and
                    // item 0 is returned.
                    if (viewItemCollection.Count > 1)
                    {
                        // The updates in the loop run while unsafe updates are allowed on the
                        // first item's web, and the flag is turned off again before returning.
                        viewItemCollection[0].Web.AllowUnsafeUpdates = true;
                        for (int itemCounter = 1; itemCounter < viewItemCollection.Count; itemCounter++)
                        {
                            viewItemCollection[itemCounter][Constants.ListColumnNameIsDefaultView] = false;
                            viewItemCollection[itemCounter].Update();
                        }
                        
                        viewItemCollection[0].Web.AllowUnsafeUpdates = false;
                        return viewItemCollection[0];
                    }
                    else
                    {
                        return viewItemCollection[0];
                    }
                }
            }
            catch (SPException)
            {
            }
            catch (Exception)
            {
                throw;
            }

            // Reached when no item is flagged default or when an SPException was caught above;
            // callers then get null.
            return null;
        }

        /// <summary>
        /// Add Default View For List
        /// </summary>
        private void AddDefaultViewListItem()
        {
            // An empty Id makes AddListItem create a new item instead of updating one.
            Dictionary<string, string> listItemElements = new Dictionary<string, string>();
            listItemElements.Add(Constants.ListColumnNameId, string.Empty);
            string viewName = Constants.DefaultViewName;
            if (viewName.IndexOf(Constants.InvalidChar, StringComparison.Ordinal) != -1)
            {
                viewName = viewName.Replace(Constants.InvalidChar, Constants.ReplacingChar);
            }

            listItemElements.Add(Constants.ListColumnNameViewName, viewName);
            // true.ToString() yields "True", which AddListItem's Convert.ToBoolean check reads as
            // true, so any existing default is cleared and this item becomes the default.
            listItemElements.Add(Constants.ListColumnNameIsDefaultView, true.ToString());
            listItemElements.Add(Constants.ListColumnNameShowOnlinePresence, true.ToString());
            listItemElements.Add(Constants.ListColumnNameShowMySiteImage, true.ToString());
            listItemElements.Add(Constants.ListColumnNameImageDimension, Constants.DefaultImageWidth.ToString(CultureInfo.InvariantCulture));
            // Enum settings such as view type, sort order and filter type are stored as their
            // integer values written in invariant-culture text.
            listItemElements.Add(Constants.ListColumnNameViewType, ((int)SearchResultViewType.CardView).ToString(CultureInfo.InvariantCulture));

            // Field lists are stored as semicolon-separated property names: two filter fields here
            // and four display fields below.
            string filterFields = Constants.PropertyNameFirstName + ";" +
                Constants.PropertyNameLastName;

            listItemElements.Add(Constants.ListColumnNameFilterFields, filterFields);

            string displayFields = Constants.PropertyNamePreferredName +
                ";" +
                Constants.PropertyNameJobTitle +
                ";" +
                Constants.PropertyNameWorkPhone +
                ";" +
                Constants.PropertyNameWorkEmail;

            listItemElements.Add(Constants.ListColumnNameDisplayFields, displayFields);
            listItemElements.Add(Constants.ListColumnNameSortField, Constants.PropertyNamePreferredName);
            listItemElements.Add(Constants.ListColumnNameSortOrder, ((int)SortOrder.Ascending).ToString(CultureInfo.InvariantCulture));
            listItemElements.Add(Constants.ListColumnNamePageSize, Constants.DefaultPageSize.ToString(CultureInfo.InvariantCulture));
            listItemElements.Add(Constants.ListColumnNameFilterType, ((int)SearchFilterType.FreeText).ToString(CultureInfo.InvariantCulture));
            listItemElements.Add(Constants.ListColumnNameShowMySiteLink, "true");
            // AddListItem opens its own site and web from the context URL and sets its own
            // unsafe-update flag, so this call does not depend on a web the caller has open.
            AddListItem(listItemElements);
        }

        /// <summary>
        /// Builds the query for DefaultView items.
        /// </summary>
        /// <returns>Query string for fetching the Default View Item.</returns>
        private static string GetQueryForDefaultView()
        {
            // Produces <Where><Eq><FieldRef Name='IsDefaultView' /><Value
            // Type='Boolean'>1</Value></Eq></Where>, which DeleteView's sibling AddListItem uses
            // to find every item currently marked default.
            StringBuilder queryForViewItem = new StringBuilder();
            queryForViewItem.Append("<Where>").Append("<Eq><FieldRef Name='IsDefaultView' />")
                            .Append("<Value Type='Boolean'>").Append("1")
                            .Append("</Value></Eq></Where>");
            return queryForViewItem.ToString();
        }

        /// <summary>
        /// Builds the query for View items.
        /// </summary>
        /// <param name="Viewid">View item id.</param>
        /// <returns>Query string for fetching the View Item.</returns>
        private static string GetQueryForViewItem(int Viewid)
        {
            // For Viewid 7 this yields <Where><Eq><FieldRef Name='ID' /><Value
            // Type='Counter'>7</Value></Eq></Where>; list item IDs are unique, so at most one item
            // matches.
            StringBuilder queryForViewItem = new StringBuilder();
            queryForViewItem.Append("<Where><Eq><FieldRef Name='ID' />")
                            .Append("<Value Type='Counter'>").Append(Viewid.ToString(CultureInfo.InvariantCulture))
                            .Append("</Value></Eq></Where>");
            return queryForViewItem.ToString();
        }

        /// <summary>
        /// Checks for the View List existence.
        /// </summary>
        /// <returns>whether list already exits</returns>
        internal bool IsListExists()
        {
            // Delegates the existence check for the view list name to Utilities.
            return Utilities.IsListExists(Constants.ViewListName);
        }

        /// <summary>
        /// Creates the list item.
        /// </summary>
        /// <returns>Operation successful flag.</returns>
        internal bool CreateList()
        {
            // Creates the hidden view list from its template and seeds the default view. It
            // returns true after creation and throws when the template is not found, so false is
            // never returned.
            SPWeb web = SPControl.GetContextWeb(HttpContext.Current);
            string weburl = web.Url;

            using (SPSite objSPSite = new SPSite(weburl))
            {
                using (SPWeb objSPWeb = objSPSite.OpenWeb())
                {
                    objSPWeb.AllowUnsafeUpdates = true;
                    SPListTemplate objLstTemplate = Utilities.GetListTemplate(objSPWeb, Constants.ViewListTemplateName);
                    if (objLstTemplate != null)
                    {
                        Guid viewListId = objSPWeb.Lists.Add(Constants.ViewListName, Constants.ViewListTemplateDescription, objLstTemplate);
                        SPList viewCustomList = objSPWeb.Lists[viewListId];
                        // Hiding keeps the list out of the site's visible lists; Update persists
                        // the setting before the web is updated.
                        viewCustomList.Hidden = true;
                        viewCustomList.Update();
                        objSPWeb.Update();
                        objSPWeb.AllowUnsafeUpdates = false;
                        // The default item can only be added once the list exists; AddListItem
                        // opens a fresh site and web, so it sees the newly created list.
                        AddDefaultViewListItem();
                        return true;
                    }
                    else
                    {
                        // The message is a localized string read from the global resource file;
                        // the as cast leaves it null when the resource is not a string.
                        throw new Exception(HttpContext.GetGlobalResourceObject("VelnoVo", "WP_ViewListTemplate", System.Globalization.CultureInfo.CurrentCulture) as string);
                    }
                }
            }
        }
        
        /// <summary>
        /// Checks Feture Activation Status
        /// </summary>
        internal void CheckFeatureActivation()
        {
            // Throws unless a feature whose definition display name equals
            // Constants.PeopleDirectoryFeatureName is active on the site collection holding the
            // context web; otherwise returns without effect.
            SPWeb web = SPControl.GetContextWeb(HttpContext.Current);

            string weburl = web.Url;

            using (SPSite objSPSite = new SPSite(weburl))
            {
                bool flagFeatureActivate = false;
                // SPSite.Features holds the features activated at site-collection scope; null
                // entries and null definitions are skipped, and the loop stops at the first match.
                foreach (SPFeature objspfeaturecol in objSPSite.Features)
                {
                    if (objspfeaturecol != null)
                    {
                        if (objspfeaturecol.Definition != null)
                        {
                            if (!string.IsNullOrEmpty(objspfeaturecol.Definition.DisplayName) && objspfeaturecol.Definition.DisplayName == Constants.PeopleDirectoryFeatureName)
                            {
                                flagFeatureActivate = true;
                                break;
                            }
                        }
                    }
                }
                if (!flagFeatureActivate)
                {
                    throw new Exception(HttpContext.GetGlobalResourceObject("VelnoVo", "WP_Feature_NotActivated", System.Globalization.CultureInfo.CurrentCulture) as string);
                }
            }
        }
    }
}
