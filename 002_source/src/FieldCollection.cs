/*
 * Holds a list of Field objects and the static methods that build it from one of three sources:
 * the properties settings list in the root web, the user profile service, or the columns of a
 * SharePoint list given by URL. Callers usually pass a delimited string of names, which is split,
 * unescaped, lowercased and matched against the available fields without regard to case.
 * EnsureList checks for the settings list, creates it or seeds it from an XML file when it is
 * missing or empty and the user is allowed, and throws an SPException with a localized message
 * when permissions are lacking. Instance helpers look up fields by name, ignoring case.
 */
using System.Web;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System;
using System.Data;
using System.Globalization;
using BraleTo.SharePoint.PeopleDirectory.Data;
using BraleTo.SharePoint.PeopleDirectory.Common;
using Microsoft.SharePoint.Administration;
using BraleTo.SharePoint.PeopleDirectory.Custom_Exceptions;
using Microsoft.Office.Server.UserProfiles;

namespace BraleTo.SharePoint.PeopleDirectory
{
    /// <summary>
    /// Sort calls in this class use Field's default ordering.
    /// </summary>
    internal class FieldCollection:List<Field>
    {

        #region Methods
        /// <summary>
        /// Method returns a FieldCollection from a property name list
        /// </summary>
        /// <param name="fieldNames"></param>
        /// <param name="delimiter"></param>
        /// <param name="escapeToDelimiter"></param>
        /// <returns></returns>
        [Microsoft.SharePoint.Security.SharePointPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
        [Microsoft.SharePoint.Security.SharePointPermissionAttribute(System.Security.Permissions.SecurityAction.InheritanceDemand, ObjectModel = true)]
        public static FieldCollection CreateFieldCollectionFromPropertyNameList(string fieldNames, string delimiter, string escapeToDelimiter)
        {
            // Returns null rather than an empty collection when no names or no delimiter are
            // given, so callers must handle null.
            if (string.IsNullOrEmpty(fieldNames) || string.IsNullOrEmpty(delimiter))
                return null;

            // The candidates come from the settings list and are already sorted; the names given
            // below are matched against them.
            FieldCollection indexedFields = GetProfileIndexedFields();
            FieldCollection fieldCollection = null;

            if (indexedFields != null)
            {
                fieldCollection = new FieldCollection();

                // Splits on each character of the delimiter and drops empty entries, so with
                // delimiter ";" the string "a;;b" gives "a" and "b".
                string[] fieldNamesArray = fieldNames.Split(delimiter.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                foreach (string fieldName in fieldNamesArray)
                {
                    // Restores escaped delimiters after splitting, so escapeToDelimiter must be
                    // non-null and non-empty because String.Replace throws for either. For
                    // example, "Title;Work~Phone" with delimiter ";" and escape "~" splits into
                    // "Title" and "Work~Phone", and the second becomes "work;phone".
                    string managedPropertyName = fieldName.Replace(escapeToDelimiter, delimiter).ToLowerInvariant();

                    // check field exi
                    foreach (Field field in indexedFields)
                    {
                        // Both sides are lowercased, so matching ignores case; the first match
                        // wins, names with no match are skipped, and a name repeated in the input
                        // adds the same field twice.
                        if (field != null &&
                            !string.IsNullOrEmpty(field.Name) &&
                            field.Name.ToLowerInvariant().Equals(managedPropertyName))
                        {
                            fieldCollection.Add(field);
                            break;
                        }
                    }
                }
            }

            // Null only when indexedFields is null; otherwise the fields follow the order of the
            // input names and may be empty.
            return fieldCollection;
        }





        /// <summary>
        /// Method returns a FieldCollection from a property name list
        /// </summary>
        /// <param name="fieldNames"></param>
        /// <param name="delimiter"></param>
        /// <param name="escapeToDelimiter"></param>
        /// <returns></returns>
        public static FieldCollection CreateProfileFieldCollection(string fieldNames, string delimiter, string escapeToDelimiter)
        {
            // fieldNames and delimiter are not checked here, so both must be non-null before the
            // split.
            FieldCollection fields = null;
            // split
            string[] array = fieldNames.Split(delimiter.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            // check
            if (array != null && array.Length > 0)
            {
                // need those properties

                SPListItemCollection collection = PropertyListOperations.GetUserProfileProperties(Constants.ManagePropertiesListName);
                // Stays null when the settings list gives back no items, so callers get null
                // rather than an empty collection.
                if (collection != null && collection.Count > 0)
                {
                    fields = new FieldCollection();
                    // create field objects
                    foreach (string managedPropertyName in array)
                    {
                        string name;
                        // replace?

                        if (!string.IsNullOrEmpty(escapeToDelimiter))
                        {
                            // The escape sequence is turned back into the delimiter only when one
                            // is given; otherwise the name is just lowercased.
                            name = managedPropertyName.Replace(escapeToDelimiter, delimiter).ToLowerInvariant();
                        }
                        else
                        {
                            name = managedPropertyName.ToLowerInvariant();
                        }

                        // need this item
                        SPListItem item = null;
                        // look for it
                        foreach (SPListItem listItem in collection)
                        {
                            // Reads the property-name column null-safely, because items can leave
                            // it empty.
                            string propName = listItem[Constants.ManagePropertiesListColumn_PropertyName] == null ?
                                null : listItem[Constants.ManagePropertiesListColumn_PropertyName].ToString();

                            // check 
                            if (!string.IsNullOrEmpty(propName) &&
                                propName.Equals(name, StringComparison.OrdinalIgnoreCase))
                            {
                                // Compared with OrdinalIgnoreCase, so "Department" matches
                                // "department"; the first matching item is used.
                                item = listItem;
                                break;
                            }
                        }


                        // found?
                        if (item != null)
                        {
                            // add a field
                            Field field = new Field(item);
                            // The Field is built from the whole list item; names with no item are
                            // skipped, and the output follows the order of the input names.
                            fields.Add(field);

                        }
                    }
                }
            }

            // Null when the split gives no names or the list has no items.
            return fields;
        }



        /// <summary>
        /// method returns a list of indexed fields
        /// </summary>
        /// <returns></returns>
        public static FieldCollection GetProfileIndexedFields()
        {
            // Every settings-list item with a non-empty property name becomes a Field.
            FieldCollection fields = new FieldCollection();
            // Iterated without a null check, so this call must return a collection.
            SPListItemCollection collection = PropertyListOperations.GetUserProfileProperties(Constants.ManagePropertiesListName);
            // load properties
            foreach (SPListItem listItem in collection)
            {
                // get managed property
                string managedPropertyName = listItem[Constants.ManagePropertiesListColumn_PropertyName] == null ? null : listItem[Constants.ManagePropertiesListColumn_PropertyName].ToString();


                // check 
                if (!string.IsNullOrEmpty(managedPropertyName))
                {
                    // add to collection
                    Field fieldObj = new Field(listItem);
                    fields.Add(fieldObj);
                }
            }
            // Sorted, unlike the name-list builders, which keep the order of their input.
            fields.Sort();
            return fields;
        }

        /// <summary>
        ///  This function ensures that the Properties list exists
        /// </summary>
        internal static void EnsureList()
        {
            // only do that if you have values
            if (SPContext.Current.Site.RootWeb.CurrentUser != null &&
                !string.IsNullOrEmpty(SPContext.Current.Site.RootWeb.CurrentUser.LoginName))
            {
                // does the list exist?
                if (Utilities.IsListExists(SPContext.Current.Site.RootWeb, Constants.ManagePropertiesListName))
                {

                    // check the list item too 
                    if (!UserPermissionVerifier.CheckViewItemPermissionManageProperties())
                    {
                        // Thrown before the item count is read, so a user without view rights gets
                        // the localized message.
                        throw new SPException((string)HttpContext.GetGlobalResourceObject("VelnoVo", "msg_NoPermission_PropertiesList", CultureInfo.CurrentCulture));
                    }

                    // Check list items
                    if (SPContext.Current.Site.RootWeb.Lists[Constants.ManagePropertiesListName].ItemCount == 0)
                    {
                        // Without add-item permission the empty list is left as is and no error is
                        // raised.
                        if (UserPermissionVerifier.CheckAddListItemPermissionManageProperties())
                        {
                            AddDefaultUserProfileProperties();
                        }
                    }
                }
                else
                {
                    // no list, check permission
                    if (UserPermissionVerifier.CheckCreateListPermissionManageProperties())
                    {
                        if (!CreateList())
                        {
                            // Raised when CreateList reports false.
                            throw new SPException((string)HttpContext.GetGlobalResourceObject("VelnoVo", "msg_CannotCreatePropertiesList", CultureInfo.CurrentCulture));
                        }
                    }
                    else
                    {
                        throw new SPException((string)HttpContext.GetGlobalResourceObject("VelnoVo", "msg_NoPermission_CreateList", CultureInfo.CurrentCulture));
                    }
                }

            }
        }


        /// <summary>
        /// method creates a new list in root web
        /// </summary>
        /// <returns></returns>
        private static bool CreateList()
        {
            // Opens the root web again through a new SPSite so that the using blocks can dispose
            // of these objects, leaving the context's shared objects alone.
            string webUrl = SPContext.Current.Site.RootWeb.Url;
            using (SPSite site = new SPSite(webUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    // Lets the list be created and updated during the current request; it is
                    // turned back off after the updates.
                    web.AllowUnsafeUpdates = true;
                    // create
                    Guid listGuid = web.Lists.Add(Constants.ManagePropertiesListName,
                        Utilities.GetLocalizedString("ManageProperties_ListDescr"),
                        Constants.ManagePropertiesListUrl,
                        Constants.ManagePropertiesListFeatureId, 100, "100");


                    // The list is fetched again by the returned Guid so that its properties can be
                    // changed.
                    SPList list = web.Lists[listGuid];
                    // Makes the new list visible in the site.
                    list.Hidden = false;
                    list.Update();

                    web.Update();
                    web.AllowUnsafeUpdates = false;

                    // Seeds the new list at once; this runs on the context's root web, not on the
                    // web opened above.
                    AddDefaultUserProfileProperties();

                    return true;
                }
            }

        }

        /// <summary>
        /// method adds default property values to the property list
        /// </summary>
        private static void AddDefaultUserProfileProperties()
        {
            // get file
            string sourcePath = SPUtility.GetGenericSetupPath("Template") +
                "\\LAYOUTS\\BraleTo\\VelnoVo\\XML\\DefaultListData.xml";


            // create manager
            ListDataManager dataManager = new ListDataManager(SPContext.Current.Site.RootWeb,
                sourcePath, Constants.ManagePropertiesListName, Constants.ManagePropertiesListDefaultDataSourceID);

            // check for duplicates
            dataManager.CheckDuplicates = true;

            // check for duplicate by
            dataManager.PrimaryKeyColumnName = Constants.ManagePropertiesListColumn_PropertyName;
            // With CheckDuplicates on, items are compared by the property-name column, read as
            // text.
            dataManager.PrimaryKeyColumnType = "Text";

            dataManager.AddDefaultValues();

        }



        /// <summary>
        /// Method checks if the Fields array contains the field name
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        internal bool Contains(string fieldName)
        {
            // check
            if (string.IsNullOrEmpty(fieldName))
                return false;

            // check fields
            if (Count > 0)
            {
                // Matches by lowercasing both names; a null or empty name returns false, and every
                // field in the collection must have a non-null Name.
                foreach (Field field in this)
                {
                    if (field.Name.ToLowerInvariant().Equals(fieldName.ToLowerInvariant()))
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Method gets a field by name from the Fields array
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        internal Field GetFieldByName(string fieldName)
        {
            // check fields
            if (Count > 0)
            {
                foreach (Field field in this)
                {
                    // Unlike Contains, there is no empty check, so fieldName must be non-null; the
                    // first case-insensitive match is returned, or null when there is none.
                    if (field.Name.ToLowerInvariant().Equals(fieldName.ToLowerInvariant()))
                    {
                        return field;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Method gets the user profile properties from the people directory settings list
        /// </summary>
        /// <returns></returns>
        internal static DataTable GetUserProfileProperties()
        {
            // Gives the settings-list items as a DataTable.
            string listName = Constants.ManagePropertiesListName;
            SPListItemCollection dtCollection;
            DataTable dt = null;

            dtCollection = PropertyListOperations.GetUserProfileProperties(listName);

            // check
            if (dtCollection != null && dtCollection.Count > 0)
            {
                // Built only when items exist; otherwise dt stays null, so callers must handle
                // null.
                dt = dtCollection.GetDataTable();
            }

            return dt;
        }

        /// <summary>
        /// method allows you to remove properties from the
        /// People Driectory settings list
        /// </summary>
        internal static void DeleteProperties(List<string> removePropertyNames)
        {
            // Removes the named items from the settings list through PropertyListOperations.
            PropertyListOperations.DeleteListItems(Constants.ManagePropertiesListName,
                     removePropertyNames);
        }

        /// <summary>
        /// method allows the user to add a new managed property to the web
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="displayName"></param>
        /// <param name="isMultiValued"></param>
        /// <returns></returns>
        internal static int AddProperty(string propertyName, string displayName, bool isMultiValued)
        {
            // Adds the property to the settings list and returns the int that
            // PropertyListOperations.AddProperty gives back.
            return PropertyListOperations.AddProperty(Constants.ManagePropertiesListName, propertyName, displayName, isMultiValued, true);
        }

        /// <summary>
        /// method returns a list of indexed fields
        /// </summary>
        /// <param name="datasource"></param>
        /// <returns></returns>
        [Microsoft.SharePoint.Security.SharePointPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
        [Microsoft.SharePoint.Security.SharePointPermissionAttribute(System.Security.Permissions.SecurityAction.InheritanceDemand, ObjectModel = true)]
        internal static FieldCollection GetAllIndexedFields(UserDataSource datasource, bool selectName, string strUserInfoListUrl)
        {
            FieldCollection fields = null;

            // UserProfile reads the settings list; any other value, including SharePointList,
            // reads the columns of the list at strUserInfoListUrl.
            switch (datasource)
            {
                case UserDataSource.UserProfile:
                    fields = GetProfileIndexedFields();
                    break;
                default:
                case UserDataSource.SharePointList:
                    // Passes a null collection; GetListIndexedFields creates a new one only when
                    // the list has columns.
                    fields = GetListIndexedFields(fields, strUserInfoListUrl);
                    break;
            }

            // sort list

            if (fields != null)
            {
                // Sorted only when a collection was built, since the list branch can return null.
                fields.Sort();
            }

            return fields;
        }



        /// <summary>
        /// method returns a list of indexed fields from the provided segment
        /// </summary>
        /// <returns></returns>
        private static FieldCollection GetListIndexedFields(FieldCollection fields, string strUserInfoListUrl)
        {

            // Keeps only columns that can be deleted and are not hidden; each Field takes the
            // column's internal name as its name and its title as its display name.
            SPList userinfoList = Utilities.GetSPListFromUrl(strUserInfoListUrl);
            SPFieldCollection columns = userinfoList.Fields;
            // load properties
            if (columns != null)
            {
                // Replaces the incoming collection, so the caller's instance is returned only when
                // the list has no columns.
                fields = new FieldCollection();
                foreach (SPField listField in columns)
                {
                    if (listField.CanBeDeleted && !listField.Hidden)
                    {


                        // add to collection
                        Field fieldObj = new Field(listField.InternalName, listField.Title, true);
                        fields.Add(fieldObj);
                    }
                }
            }
            return fields;
        }



        /// <summary>
        /// Unlike GetAllIndexedFields, the UserProfile branch reads the user profile service, not
        /// the settings list, and the result is never null because an empty collection is passed
        /// in.
        /// </summary>
        internal static FieldCollection GetIndexedFields(UserDataSource datasource, bool selectName, string strUserInfoListUrl)
        {
            FieldCollection fields = new FieldCollection();
            switch (datasource)
            {
                case UserDataSource.UserProfile:
                    // insert values from user profiles
                    fields = GetProfileIndexedFields(fields);

                    break;
                default:
                case UserDataSource.SharePointList:
                    fields = GetListIndexedFields(fields, strUserInfoListUrl);
                    break;
            }

            // Sorted in place before it is returned.
            fields.Sort();
            return fields;
        }

        /// <summary>
        /// method returns a list of indexed fields
        /// </summary>
        /// <returns></returns>
        private static FieldCollection GetProfileIndexedFields(FieldCollection fields)
        {
            // Keeps only searchable profile properties that have a managed property name, and uses
            // that managed name as the field name.
            Microsoft.Office.Server.UserProfiles.PropertyCollection profileProperties = UserProfileData.GetAllProperties();

            if (profileProperties != null)
            {
                foreach (Property property in profileProperties)
                {
                    // get managed property
                    if (property != null && property.IsSearchable && !string.IsNullOrEmpty(property.ManagedPropertyName))
                    {
                        // add to collection
                        Field fieldObj;

                        // Prefers the display name localized for the current culture's LCID and
                        // falls back to DisplayName when that is empty; for example, a culture
                        // with LCID 1033 and no localized name gives DisplayName.
                        if (!string.IsNullOrEmpty(property.DisplayNameLocalized[CultureInfo.CurrentCulture.LCID]))
                        {
                            fieldObj = new Field(property.ManagedPropertyName, property.DisplayNameLocalized[CultureInfo.CurrentCulture.LCID], true, property.IsMultivalued);
                        }
                        else
                        {
                            fieldObj = new Field(property.ManagedPropertyName, property.DisplayName, true, property.IsMultivalued);
                        }

                        // Adds to the collection passed in, so the caller's collection is filled
                        // and returned.
                        fields.Add(fieldObj);
                    }
                }
            }
            return fields;
        }


        /// <summary>
        /// Method returns a FieldCollection from a property name list
        /// </summary>
        /// <param name="fieldNames"></param>
        /// <param name="delimiter"></param>
        /// <param name="escapeToDelimiter"></param>
        /// <returns></returns>
        public static FieldCollection CreateFieldCollectionFromPropertyNameListSharePointList(string fieldNames, string delimiter, string escapeToDelimiter, string strUserInfoListUrl)
        {
            // Returns null for empty names or delimiter; otherwise it returns a collection, which
            // may be empty.
            if (string.IsNullOrEmpty(fieldNames) || string.IsNullOrEmpty(delimiter))
                return null;

            // Builds the candidate fields with the same column filter as GetListIndexedFields.
            SPList userinfoList = Utilities.GetSPListFromUrl(strUserInfoListUrl);
            SPFieldCollection columns = userinfoList.Fields;
            FieldCollection indexedFields = null;
            // load properties
            if (columns != null)
            {
                indexedFields = new FieldCollection();
                foreach (SPField listField in columns)
                {
                    if (listField.CanBeDeleted && !listField.Hidden)
                    {
                        // add to collection
                        Field fieldObj = new Field(listField.InternalName, listField.Title, true);
                        indexedFields.Add(fieldObj);
                    }
                }
            }

            FieldCollection fieldCollection = new FieldCollection();

            if (indexedFields != null)
            {
                string[] fieldNamesArray = fieldNames.Split(delimiter.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (string fieldName in fieldNamesArray)
                {
                    // escapeToDelimiter must be non-null and non-empty here as well, because
                    // String.Replace throws for either.
                    string managedPropertyName = fieldName.Replace(escapeToDelimiter, delimiter).ToLowerInvariant();
                    // inner name
                    Field field = null;
                    // check field exi
                    foreach (Field tempField in indexedFields)
                    {
                        // Matches the lowercased input against the column internal names; the
                        // first match wins.
                        if (tempField != null &&
                            !string.IsNullOrEmpty(tempField.Name) &&
                            tempField.Name.ToLowerInvariant().Equals(managedPropertyName))
                        {
                            field = tempField;
                            break;
                        }
                    }
                    // match
                    // if the field exists in the collection, get the value fro the property and insert into the new collection
                    if (field != null)
                    {
                        Field globalField;
                        if (!string.IsNullOrEmpty(field.DisplayName))
                        {
                            // Builds a new Field that copies the name, display name and
                            // multi-valued flag of the matched column.
                            globalField = new Field(field.Name, field.DisplayName, true, field.IsMultivalued);
                        }
                        else
                        {
                            globalField = new Field(field.Name, field.DisplayName, true, field.IsMultivalued);
                        }

                        fieldCollection.Add(globalField);
                    }
                }
            }

            // Follows the order of the input names and is not sorted.
            return fieldCollection;
        }
        #endregion

    }
}
