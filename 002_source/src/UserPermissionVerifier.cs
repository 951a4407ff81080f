using System.Globalization;
using System.Web;
using BraleTo.SharePoint.PeopleDirectory.Common;
using Microsoft.SharePoint;

namespace BraleTo.SharePoint.PeopleDirectory
{
    /// <summary>
    /// Provides method to verify user permissions.
    /// </summary>
    internal static class UserPermissionVerifier
    {
        /// <summary>
        /// Checks is user has permission to create the view list.
        /// </summary>
        /// <returns>true: user have permission to create list; false: user don't have permission to create list</returns>
        internal static bool CheckCreateListPermission()
        {
            // Any failure counts as no permission, so EnsureList reports the create-permission
            // message instead of the underlying error.
            try
            {
                return SPContext.Current.Web.DoesUserHavePermissions(SPBasePermissions.ManageLists);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks is user has permission to add item into view list.
        /// </summary>
        /// <returns>true: user have permission to add item; false: user don't have permission to add item</returns>
        internal static bool CheckAddListItemPermission()
        {
            try
            {
                // The SPWeb opened here is owned by this method and disposed by it; the SPContext
                // objects are not disposed.
                using (SPWeb site = SPContext.Current.Site.OpenWeb(SPContext.Current.Web.ServerRelativeUrl))
                {
                    // TryGetList returns null for a missing list, which yields false. Only errors
                    // from opening the web or checking rights reach the catch.
                    SPList list = site.Lists.TryGetList(Constants.ViewListName);
                    if (list != null)
                    {
                        return list.DoesUserHavePermissions(SPBasePermissions.AddListItems);
                    }
                }
            }
            catch
            {
                // Any exception, whatever its cause, is reported as the list-not-found message,
                // and the original exception is not kept.
                string message = (string)HttpContext.GetGlobalResourceObject("VelnoVo", "msg_ViewListNotFound", CultureInfo.CurrentCulture);
                throw new SPException(message);
            }

            // This is reached only when the list does not exist.
            return false;
        }

        /// <summary>
        /// Checks is user has permission to delete item from view list.
        /// </summary>
        /// <returns>true: user have permission to delete item; false: user don't have permission to delete item</returns>
        internal static bool CheckDeleteListItemPermission()
        {
            try
            {
                using (SPWeb site = SPContext.Current.Site.OpenWeb(SPContext.Current.Web.ServerRelativeUrl))
                {
                    // This follows the same pattern as CheckAddListItemPermission: a missing list
                    // gives false, and other errors become list-not-found.
                    SPList list = site.Lists.TryGetList(Constants.ViewListName);
                    if (list != null)
                    {
                        return list.DoesUserHavePermissions(SPBasePermissions.DeleteListItems);
                    }
                }
            }
            catch
            {
                string message = (string)HttpContext.GetGlobalResourceObject("VelnoVo", "msg_ViewListNotFound", CultureInfo.CurrentCulture);
                throw new SPException(message);
            }

            return false;
        }

        /// <summary>
        /// Checks is user has permission to update item in view list.
        /// </summary>
        /// <returns>true: user have permission to update item; false: user don't have permission to update item</returns>
        internal static bool CheckModifyItemPermission()
        {
            try
            {
                using (SPWeb site = SPContext.Current.Site.OpenWeb(SPContext.Current.Web.ServerRelativeUrl))
                {
                    // A missing list gives false here as well; other errors become list-not-found.
                    SPList list = site.Lists.TryGetList(Constants.ViewListName);
                    if (list != null)
                    {
                        return list.DoesUserHavePermissions(SPBasePermissions.EditListItems);
                    }
                }

            }
            catch
            {
                string message = (string)HttpContext.GetGlobalResourceObject("VelnoVo", "msg_ViewListNotFound", CultureInfo.CurrentCulture);
                throw new SPException(message);
            }

            return false;
        }

        /// <summary>
        /// Check is user has permission to view item in view list.
        /// </summary>
        /// <returns>true: user have permission to view item; false: user don't have permission to view item</returns>
        internal static bool CheckViewItemPermission()
        {
            try
            {
                // The indexer throws when no list has this name, so a missing list surfaces as an
                // SPException, never as false.
                return SPContext.Current.Web.Lists[Constants.ViewListName].DoesUserHavePermissions(SPBasePermissions.ViewListItems);
            }
            catch
            {
                string message = (string)HttpContext.GetGlobalResourceObject("VelnoVo", "msg_ViewListNotFound", CultureInfo.CurrentCulture);
                throw new SPException(message);
            }
        }
        /// <summary>
        /// Check is user has permission to view item in Manage People
        /// </summary>
        /// <returns>true: user have permission to view item; false: user don't have permission to view item</returns>
        internal static bool CheckViewItemPermissionManagePeople()
        {
            try
            {
                // This is checked on the current web; EnsureList calls it whenever the view list
                // exists.
                return SPContext.Current.Web.Lists[Constants.ManagePeopleListName].DoesUserHavePermissions(SPBasePermissions.ViewListItems);
            }
            catch
            {
                string message = (string)HttpContext.GetGlobalResourceObject("VelnoVo", "msg_ViewListNotFound", CultureInfo.CurrentCulture);
                throw new SPException(message);
            }
        }

        /// <summary>
        /// Check is user has permission to view item in Manage Properties
        /// </summary>
        /// <returns>true: user have permission to view item; false: user don't have permission to view item</returns>
        internal static bool CheckViewItemPermissionManageProperties()
        {
            try
            {
                // The Manage Properties list lives on the root web of the site collection, not the
                // current web, so these checks give the same answer from any subsite.
                return SPContext.Current.Site.RootWeb.Lists[Constants.ManagePropertiesListName].DoesUserHavePermissions(SPBasePermissions.ViewListItems);
            }
            catch
            {
                string message = (string)HttpContext.GetGlobalResourceObject("VelnoVo", "msg_ManagePropertyListNotFound", CultureInfo.CurrentCulture);
                throw new SPException(message);
            }
        }

        /// <summary>
        /// Check is user has permission to Add item in Manage Properties
        /// </summary>
        /// <returns>true: user have permission to Add item; false: user don't have permission to Add item</returns>
        internal static bool CheckAddListItemPermissionManageProperties()
        {
            try
            {
                return SPContext.Current.Site.RootWeb.Lists[Constants.ManagePropertiesListName].DoesUserHavePermissions(SPBasePermissions.AddListItems);
            }
            catch
            {
                string message = (string)HttpContext.GetGlobalResourceObject("VelnoVo", "msg_ManagePropertyListNotFound", CultureInfo.CurrentCulture);
                throw new SPException(message);
            }
        }

        /// <summary>
        /// Checks is user has permission to create the Manage Properties list.
        /// </summary>
        /// <returns>true: user have permission to create list; false: user don't have permission to create list</returns>
        internal static bool CheckCreateListPermissionManageProperties()
        {
            try
            {
                // Rights are checked on the root web. As with CheckCreateListPermission, any
                // failure counts as no permission.
                return SPContext.Current.Site.RootWeb.DoesUserHavePermissions(SPBasePermissions.ManageLists);
            }
            catch
            {
                return false;
            }
        }
    }
}
