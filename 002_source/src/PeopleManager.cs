/*
 * Coordinates the people-directory pages' handling of the manage-people list, whose account column
 * GetHiddenPeople reads as hidden people, by delegating storage to ManagePeopleData and searches
 * to SearchProcessor. EnsureList checks that the list exists and that the current user may view
 * it, creating it when the user is permitted to. Picker input reaches the list as login names,
 * built by GetPeoplePickerUsers from resolved entries or by GetUsers from semicolon text, and then
 * passes to AddListItems or DeleteListItems. GetMatchingPeople compares picker search results with
 * the list and reports a status code through its out parameter.
 */
namespace BraleTo.SharePoint.PeopleDirectory
{
    #region import
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Web;
    using BraleTo.SharePoint.PeopleDirectory.Common;
    using BraleTo.SharePoint.PeopleDirectory.Controls;
    using BraleTo.SharePoint.PeopleDirectory.Data;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebControls;
    #endregion

    /// <summary>
    /// Handles People Manager operations.
    /// </summary>
    internal static class PeopleManager
    {
        /// <summary>
        /// Gets Hidden People list
        /// </summary>
        /// <returns>Hidden people list</returns>
        internal static List<string> GetHiddenPeople()
        {
            // Returns null, not an empty list, when the query gives null or no items. The list is
            // created at the first item seen, so items that all lack an account yield an empty
            // list; each non-empty account value is added as text.
            SPListItemCollection listItems = ManagePeopleData.GetManagePeopleList();
            List<string> hiddenPeople = null;
            if (listItems != null)
            {
                foreach (SPListItem item in listItems)
                {
                    if (hiddenPeople == null)
                    {
                        hiddenPeople = new List<string>();
                    }
                    if (item[Constants.ManagePeopleAccountColName] != null && item[Constants.ManagePeopleAccountColName].ToString() != string.Empty)
                    {
                        hiddenPeople.Add(item[Constants.ManagePeopleAccountColName].ToString());
                    }
                }
            }

            return hiddenPeople;
        }

        /// <summary>
        /// Checks whether list exists of not
        /// </summary>
        /// <returns>whether list already exits</returns>
        private static bool IsListExists()
        {
            // Delegates to ManagePeopleData; used by EnsureList to choose between the permission
            // check and list creation.
            return ManagePeopleData.IsListExists();
        }

        /// <summary>
        /// Gets people picker users.
        /// </summary>
        /// <param name="ppManagePeople">people picker</param>
        /// <returns>user login names</returns>
        internal static List<string> GetPeoplePickerUsers(CustomEntityEditor ppManagePeople)
        {
            // Each resolved entry's DisplayText is used as its login name. If that text equals a
            // group name on the current web, the group's member logins are added instead;
            // otherwise the text itself is added. Nothing is de-duplicated, so a user picked
            // directly and through a group appears twice.
            List<string> userLoginNames = new List<string>();

            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            {
                // Opening the web at the current web's server-relative URL makes group lookups run
                // against the current web rather than the site root.
                using (SPWeb web = site.OpenWeb(SPContext.Current.Web.ServerRelativeUrl))
                {
                    for (int j = 0; j < ppManagePeople.ResolvedEntities.Count; j++)
                    {
                        PickerEntity user = (PickerEntity)ppManagePeople.ResolvedEntities[j];
                        SPUserInfo userEntity = new SPUserInfo();
                        userEntity.LoginName = user.DisplayText;
                        if (isGroup(web, userEntity))
                        {
                            // A group with no members adds nothing to the result.
                            if (web.Groups[userEntity.LoginName].Users.Count > 0)
                            {
                                foreach (SPUser userSPUser in web.Groups[userEntity.LoginName].Users)
                                {
                                    userLoginNames.Add(userSPUser.LoginName);
                                }
                            }
                        }
                        else
                        {
                            userLoginNames.Add(userEntity.LoginName);
                        }
                    }
                }
            }

            return userLoginNames;
        }

        /// <summary>
        /// adds items in list
        /// </summary>
        /// <param name="listItemElements">List of Items elements</param>
        /// <param name="dataSource">From where users are added</param>
        internal static void AddListItems(List<string> listItemElements, int dataSource)
        {
            // Supplies the fixed manage-people list name; dataSource is passed on unchanged.
            ManagePeopleData.AddListItems(Constants.ManagePeopleListName, listItemElements, dataSource);
        }
        
        /// <summary>
        /// deletes the list item based on the names passed
        /// </summary>
        /// <param name="listItemsElements">List Items to be deleted</param>
        internal static void DeleteListItems(List<string> listItemsElements)
        {
            // Supplies the fixed manage-people list name for the delete.
            ManagePeopleData.DeleteListItems(Constants.ManagePeopleListName, listItemsElements);
        }

        /// <summary>
        /// Ensures existence of the list
        /// </summary>
        internal static void EnsureList()
        {
            // Does nothing when there is no current user or no login name. An existing list
            // requires view permission; a missing list is created only when the user may create
            // lists. Each failure throws an SPException with a localized message.
            if (SPContext.Current.Web.CurrentUser != null &&
              !string.IsNullOrEmpty(SPContext.Current.Web.CurrentUser.LoginName))
            {
                if (IsListExists())
                {
                    if (!UserPermissionVerifier.CheckViewItemPermissionManagePeople())
                    {
                        throw new SPException(HttpContext.GetGlobalResourceObject("VelnoVo", "msg_NoPermission_ViewList", System.Globalization.CultureInfo.CurrentCulture) as string);
                    }
                }
                else
                {
                    if (UserPermissionVerifier.CheckCreateListPermission())
                    {
                        if (!ManagePeopleData.CreateList())
                        {
                            throw new SPException(HttpContext.GetGlobalResourceObject("VelnoVo", "msg_CannotCreateViewList", System.Globalization.CultureInfo.CurrentCulture) as string);
                        }
                    }
                    else
                    {
                        throw new SPException(HttpContext.GetGlobalResourceObject("VelnoVo", "msg_NoPermission_CreateList", System.Globalization.CultureInfo.CurrentCulture) as string);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the user profile properties display names localized.
        /// </summary>
        /// <param name="profileProperties">User profile Properties</param>
        /// <returns>name vs display names collection@</returns>
        internal static Dictionary<string, string> GetProfilePropertiesDisplayNamesLocalized(string[] profileProperties)
        {
            // Delegates the lookup of localized display names to UserProfileData.
            return UserProfileData.GetPropertyDisplayNameLocalized(profileProperties);
        }

        /// <summary>
        /// checks whether entity is group or not
        /// </summary>
        /// <param name="web">current web</param>
        /// <param name="userEntity">userEntity from people picker</param>
        /// <returns>whether entity is group or not</returns>
        public static bool isGroup(SPWeb web, SPUserInfo userEntity)
        {
            // Compares the login name with each group name using case-sensitive string equality.
            // Any exception while reading the groups makes the method return false, so the entry
            // is then treated as a single user.
            bool isGroup = false;

            try
            {
                foreach (SPGroup group in web.Groups)
                {
                    if (userEntity.LoginName == group.Name)
                    {
                        isGroup = true;
                        break;
                    }
                }
            }
            catch
            {
                return false;
            }

            return isGroup;
        }

        /// <summary>
        /// gets the search result as per the string typed in the text box
        /// </summary>
        /// <param name="matchName">string to be matched</param>
        /// <param name="resultValue">out result value</param>
        /// <returns>dataTable containing search results</returns>
        internal static DataTable GetMatchingPeople(string matchName, out string resultValue)
        {
            // resultValue is set as follows: no picker results gives PickerEntityNoMatch and an
            // empty table; results that GetPickerUserList filters to at least one row give
            // PickerEntityMatch; results it filters to none give PickerEntityAddedinList. Example:
            // three search rows filtered to zero rows give PickerEntityAddedinList.
            resultValue = string.Empty;
            DataTable filteredTable = new DataTable();
            SearchProcessor proc = new SearchProcessor();
            DataTable pickerPeople = proc.SearchPickerPeople(matchName);
            DataTable managePeople = SearchProcessor.GetManagePeople();
            if (pickerPeople != null && pickerPeople.Rows.Count > 0)
            {
                // GetPickerUserList receives both the manage-people table and the search results;
                // its returned table replaces the empty one created above.
                filteredTable = ManagePeopleData.GetPickerUserList(managePeople, pickerPeople);
                if (filteredTable != null && filteredTable.Rows.Count > 0)
                {
                    resultValue = Constants.PickerEntityMatch;
                }
                else if (filteredTable.Rows.Count == 0 && pickerPeople != null && pickerPeople.Rows.Count > 0)
                {
                    resultValue = Constants.PickerEntityAddedinList;
                }
            }
            else
            {
                resultValue = Constants.PickerEntityNoMatch;
            }

            return filteredTable;
        }
        
        /// <summary>
        /// Gets Hidden People List
        /// </summary>
        /// <param name="dataSource">data source for hidden people.</param>
        /// <returns>hidden people list</returns>
        internal static List<string> GetHiddenPeople(UserDataSource dataSource)
        {
            // Maps the data source to the flag GetManagePeopleList takes: 1 for
            // UserDataSource.SharePointList, 0 for any other value.
            int useSharePointGroup = (UserDataSource.SharePointList == dataSource) ? 1 : 0;
            SPListItemCollection listItems = ManagePeopleData.GetManagePeopleList(useSharePointGroup);
            // As in the parameterless overload, null comes back when there are no items, and an
            // empty list when items exist but none has an account.
            List<string> hiddenPeople = null;
            if (listItems != null)
            {
                foreach (SPListItem item in listItems)
                {
                    if (hiddenPeople == null)
                    {
                        hiddenPeople = new List<string>();
                    }

                    if (item[Constants.ManagePeopleAccountColName] != null && item[Constants.ManagePeopleAccountColName].ToString() != string.Empty)
                    {
                        hiddenPeople.Add(item[Constants.ManagePeopleAccountColName].ToString());
                    }
                }
            }

            return hiddenPeople;
        }
        
        /// <summary>
        /// Get users
        /// </summary>
        /// <param name="users">Semicolon entry user string</param>
        /// <returns>list of users</returns>
        internal static List<string> GetUsers(string users)
        {
            // Splits on semicolons, drops empty and whitespace-only parts, and trims the rest.
            // Example: " a; ;b;;" splits to " a", " ", "b", and the result is ["a", "b"]. A null
            // users argument throws NullReferenceException.
            string[] usersCollection = users.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            IEnumerable<string> userPickerValues = usersCollection
                                                    .Where(s => !string.IsNullOrEmpty(s.Trim()))
                                                    .Select(s => s.Trim());
            return userPickerValues.ToList();
        }
    }
}
