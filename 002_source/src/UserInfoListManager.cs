/*
 * Makes sure the view list exists for the signed-in user, creating it when the user may, and turns
 * each refusal into an SPException carrying a localized message from the VelnoVo resources.
 */
using System.Globalization;
using System.Web;
using BraleTo.SharePoint.PeopleDirectory.Data;
using Microsoft.SharePoint;

namespace BraleTo.SharePoint.PeopleDirectory
{
    /// <summary>
    /// Provides method to manipulate the view list.
    /// </summary>
    internal static class UserInfoListManager
    {
        /// <summary>
        /// Ensures list is exist or created if not exist.
        /// </summary>
        internal static void EnsureList()
        {
            // Requests without a current user or login name return without any check or exception.
            if (SPContext.Current.Web.CurrentUser != null &&
                !string.IsNullOrEmpty(SPContext.Current.Web.CurrentUser.LoginName))
            {
                // An existing list is accepted only if the user can view items in the Manage
                // People list.
                if (IsListExists())
                {
                    if (!UserPermissionVerifier.CheckViewItemPermissionManagePeople())
                    {
                        string message = (string)HttpContext.GetGlobalResourceObject("VelnoVo", "msg_NoPermission_ViewList", CultureInfo.CurrentCulture);

                        throw new SPException(message);
                    }
                }
                else
                {
                    // A missing list is created only with ManageLists permission on the current
                    // web; a failed creation and a missing permission raise different messages.
                    if (UserPermissionVerifier.CheckCreateListPermission())
                    {
                        if (!ManageUserInfoList.CreateList())
                        {
                            string message = (string)HttpContext.GetGlobalResourceObject("VelnoVo", "msg_CannotCreateViewList", CultureInfo.CurrentCulture);

                            throw new SPException(message);
                        }
                    }
                    else
                    {
                        string message = (string)HttpContext.GetGlobalResourceObject("VelnoVo", "msg_NoPermission_CreateList", CultureInfo.CurrentCulture);

                        throw new SPException(message);
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether list is exists.
        /// </summary>
        /// <returns>true: exists; false: doesn't exist.</returns>
        private static bool IsListExists()
        {
            return ManageUserInfoList.IsListExists();
        }
    }
}
