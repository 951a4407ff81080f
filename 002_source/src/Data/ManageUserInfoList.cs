/*
 * Checks for, and creates, the hidden user information list on the context web, building it from
 * its list template.
 */
using System;
using System.Web;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace BraleTo.SharePoint.PeopleDirectory.Data
{
    internal class ManageUserInfoList
    {
        internal static bool IsListExists()
        {
            return Common.Utilities.IsListExists(Common.Constants.UserInfoListName);
        }

        /// <summary>
        /// Opens a new SPWeb from the context URL, allows unsafe updates so that changes made
        /// during a GET request are accepted, and adds the list from CCUserInfoListTemplate. It
        /// then marks the list hidden and returns true. A missing template throws with the
        /// WP_ViewListTemplate resource text.
        /// </summary>
        internal static bool CreateList()
        {
            SPWeb contextWeb = SPControl.GetContextWeb(HttpContext.Current);
            string siteUrl = contextWeb.Url;
            using (SPSite siteCollection = new SPSite(siteUrl))
            {
                using (SPWeb web = siteCollection.OpenWeb())
                {
                    web.AllowUnsafeUpdates = true;
                    SPListTemplate template = Common.Utilities.GetListTemplate(web, Common.Constants.UserInfoListTemplateName);
                    if (template != null)
                    {
                        Guid newList = web.Lists.Add(Common.Constants.UserInfoListName, "", template);
                        SPList list = web.Lists[newList];
                        list.Hidden = true;
                        list.Update();

                        web.Update();
                        web.AllowUnsafeUpdates = false;
                        return true;
                    }
                    else
                    {
                        throw new Exception(HttpContext.GetGlobalResourceObject("VelnoVo", "WP_ViewListTemplate", System.Globalization.CultureInfo.CurrentCulture) as string);
                    }
                }
            }
        }
    }
}
