/*
 * Static helpers shared by the directory code. They turn text into numbers, flags and enums
 * without throwing, build CAML Where clauses and run them against SharePoint lists, look up lists,
 * templates and list-box items, and emit presence HTML. Each converter built on TryParse falls
 * back to a fixed value when the text cannot be parsed. The CAML builders nest every extra Eq
 * clause by inserting an opening Or at the front and appending a closing Or, which gives a
 * left-deep tree wrapped in Where. Several of the GetCamlQueryResult overloads reopen the site and
 * web inside RunWithElevatedPrivileges when asked to run elevated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace BraleTo.SharePoint.PeopleDirectory.Common
{
    internal static class Utilities
    {

        /// <summary>
        /// Reads key from the global resource class VelnoVo, using the current thread culture.
        /// </summary>
        public static string GetLocalizedString(string key)
        {
            return (string)HttpContext.GetGlobalResourceObject("VelnoVo", key, System.Globalization.CultureInfo.CurrentCulture);
        }
        #region Utilities

        /// <summary>
        /// Returns -1 for null, empty or non-numeric text, so a parsed "-1" cannot be told apart
        /// from a failure. For example, "12" gives 12 and "abc" gives -1.
        /// </summary>
        internal static int ConvertStringToInt(string intString)
        {
            int intValue;
            if (!int.TryParse(intString, out intValue))
            {
                return -1;
            }
            return intValue;
        }

        /// <summary>
        /// TryParse sets the out value to 0 when it fails, which overwrites the initial assignment.
        /// The explicit return of defaultValue is therefore what keeps the fallback: "abc" with
        /// default 10 gives 10, not 0.
        /// </summary>
        internal static int ConvertStringToInt(string intString, int defaultValue)
        {
            int intValue = defaultValue;
            if (!int.TryParse(intString, out intValue))
            {
                return defaultValue;
            }
            return intValue;
        }

        /// <summary>
        /// Any parsed integer is cast straight to the enum without a range check, so "7" yields an
        /// undefined SearchResultViewType value of 7. Text that cannot be parsed gives None.
        /// </summary>
        internal static SearchResultViewType ConvertStringToViewType(string intString)
        {
            int intValue;
            if (int.TryParse(intString, out intValue))
            {
                return (SearchResultViewType)intValue;
            }
            return SearchResultViewType.None;
        }
        /// <summary>
        /// Text that cannot be parsed falls back to FreeText, not None. Numeric text is cast
        /// without a check, so "2" gives List and "0" gives None.
        /// </summary>
        internal static SearchFilterType ConvertStringToSearchFilterType(string intString)
        {
            int intValue;
            if (int.TryParse(intString, out intValue))
            {
                return (SearchFilterType)intValue;
            }
            return SearchFilterType.FreeText;
        }

        /// <summary>
        /// bool.TryParse accepts only "true" or "false", in any case and with surrounding white
        /// space. Anything else, including "1", null or empty, gives false.
        /// </summary>
        internal static bool ConvertStringToBool(string intString)
        {
            bool boolValue;
            if (!bool.TryParse(intString, out boolValue))
            {
                return false;
            }
            return boolValue;
        }



        /// <summary>
        /// Flattens a property value into display text. Null becomes empty, array-typed values are
        /// joined with valueSeparator, and every other value uses ToString.
        /// </summary>
        internal static string ParseValueFromStringArrayObjectToString(object value, string dataTypeName, string valueSeparator)
        {
            if (value == null)
            {
                return string.Empty;
            }
            // The check is a case-insensitive suffix match on "System.String[]", so "String[]" or
            // "string[]" passes and "String" does not. For example, dataTypeName "string[]" with
            // value {"a","b"} and separator ";" gives "a;b".
            if (typeof(string[]).FullName.EndsWith(dataTypeName, StringComparison.OrdinalIgnoreCase))
            {
                // If the name check passes but the object is not actually a string array, the
                // as-cast gives null and the result is empty instead of its ToString.
                var arrayOfValues = value as string[];
                if (arrayOfValues != null && arrayOfValues.Length > 0)
                {
                    var flatValue = string.Join(valueSeparator, arrayOfValues);
                    return flatValue;
                }
                return string.Empty;
            }
            return value.ToString();
        }

        /// <summary>
        /// Numeric text is cast to SortOrder without a check (1 Ascending, 2 Descending). Text that
        /// cannot be parsed gives Unspecified.
        /// </summary>
        internal static SortOrder ConvertStringToSortOrder(string intString)
        {
            int intValue;
            if (int.TryParse(intString, out intValue))
            {
                return (SortOrder)intValue;
            }
            return SortOrder.Unspecified;
        }

        /// <summary>
        /// Reads the whole file through File.OpenText, a UTF-8 reader. A missing file throws from
        /// OpenText rather than yielding an empty string.
        /// </summary>
        internal static string ReadFileContentToString(string filePath)
        {
            string strResult = string.Empty;
            using (StreamReader sr = File.OpenText(filePath))
            {
                if (sr != null)
                {
                    strResult = sr.ReadToEnd();
                }
            }
            return strResult;
        }



        /// <summary>
        /// Appends a separator line and then the message to a fixed file path. The append flag
        /// keeps earlier entries. The file is created if absent, but its folder must already exist
        /// or the StreamWriter constructor throws.
        /// </summary>
        internal static void WriteLog(string message)
        {
            using (StreamWriter sw = new StreamWriter(@"c:\CcLog\pd.txt", true))
            {
                sw.WriteLine(@"--------------------------------------");
                sw.WriteLine(message);
            }
        }

        /// <summary>
        /// Resolves the layouts folder under the SharePoint setup root on the local server's file
        /// system. Constants.DefaultXsltFilePath appends the card view XSLT path to this value.
        /// </summary>
        internal static string GetLayoutsPath()
        {
            return SPUtility.GetGenericSetupPath(@"template\layouts");
        }

        /// <summary>
        /// Null and empty input come back unchanged. Other text is URL key/value encoded by
        /// SPHttpUtility, which writes through an HtmlTextWriter into a StringBuilder using
        /// invariant culture.
        /// </summary>
        internal static string UrlKeyValueEncode(string keyOrValueToEncode)
        {
            if (keyOrValueToEncode == null)
            {
                return null;
            }
            if (keyOrValueToEncode.Length == 0)
            {
                return keyOrValueToEncode;
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder(255);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(new StringWriter(sb, System.Globalization.CultureInfo.InvariantCulture));
            SPHttpUtility.UrlKeyValueEncode(keyOrValueToEncode, htmlWriter);
            return sb.ToString();
        }

        /// <summary>
        /// Compares saved values with a row, field by field, in fieldNames order. A null saved
        /// value counts as unequal, so the first comparison after a reset never matches. lastValues
        /// must be at least as long as fieldNames.
        /// </summary>
        private static bool fieldValuesAreEqual(object[] lastValues, DataRow currentRow, string[] fieldNames)
        {
            bool areEqual = true;
            for (int i = 0; i <= fieldNames.Length - 1; i++)
            {
                if (lastValues[i] == null || !lastValues[i].Equals(currentRow[fieldNames[i]]))
                {
                    areEqual = false;
                    break;
                }
            }
            return areEqual;
        }

        /// <summary>
        /// Copies only the named columns from sourceRow into newRow and returns newRow itself. Both
        /// rows must contain every listed column.
        /// </summary>
        private static DataRow createRowClone(DataRow sourceRow, DataRow newRow, string[] fieldNames)
        {
            foreach (string field in fieldNames)
            {
                newRow[field] = sourceRow[field];
            }
            return newRow;
        }


        /// <summary>
        /// With elevation, a new SPSite and SPWeb are opened from the web's URL inside the
        /// delegate, because objects created before elevation keep the caller's identity. In that
        /// branch the Lists indexer throws if the list is missing. Without elevation, the caller's
        /// web is queried and a missing list gives null.
        /// </summary>
        internal static SPListItemCollection GetCamlQueryResult(SPWeb web, string listName, string camlQuery, bool isRunWithElevatedPrivileges)
        {
            {
                SPListItemCollection allViews = null;
                SPQuery oQuery = null;
                string siteUrl = web.Url;
                if (isRunWithElevatedPrivileges)
                {
                    SPSecurity.RunWithElevatedPrivileges(delegate()
                    {
                        using (SPSite site = new SPSite(siteUrl))
                        {
                            using (SPWeb elevatedWeb = site.OpenWeb())
                            {
                                oQuery = new SPQuery();
                                oQuery.Query = camlQuery;
                                allViews = elevatedWeb.Lists[listName].GetItems(oQuery);
                            }
                        }
                    });
                }
                else
                {
                    oQuery = new SPQuery();
                    oQuery.Query = camlQuery;
                    SPList list = web.Lists.TryGetList(listName);
                    if (list != null)
                    {
                        allViews = list.GetItems(oQuery);
                    }
                }
                return allViews;
            }
        }

        /// <summary>
        /// Same contract as the SPWeb overload, but the web comes from SPContext, so it needs a
        /// request with a SharePoint context. The non-elevated branch opens its own copy of the
        /// context web by server-relative URL and disposes it after the query.
        /// </summary>
        internal static SPListItemCollection GetCamlQueryResult(string listName, string camlQuery, bool isRunWithElevatedPrivileges)
        {
            {
                SPListItemCollection allViews = null;
                SPQuery oQuery = null;
                string siteUrl = SPContext.Current.Web.Url;
                if (isRunWithElevatedPrivileges)
                {
                    SPSecurity.RunWithElevatedPrivileges(delegate()
                    {
                        using (SPSite site = new SPSite(siteUrl))
                        {
                            using (SPWeb elevatedWeb = site.OpenWeb())
                            {
                                oQuery = new SPQuery();
                                oQuery.Query = camlQuery;
                                allViews = elevatedWeb.Lists[listName].GetItems(oQuery);
                            }
                        }
                    });
                }
                else
                {
                    oQuery = new SPQuery();
                    oQuery.Query = camlQuery;
                    using (SPWeb web = SPContext.Current.Site.OpenWeb(SPContext.Current.Web.ServerRelativeUrl))
                    {
                        SPList list = web.Lists.TryGetList(listName);
                        if (list != null)
                        {
                            allViews = list.GetItems(oQuery);
                        }
                    }
                }

                return allViews;
            }
        }

        /// <summary>
        /// Both branches open a new SPSite from webUrl, and OpenWeb() then opens the web at that
        /// same URL. Here the Lists indexer is used in both branches, so a missing list throws
        /// instead of giving null.
        /// </summary>
        public static SPListItemCollection GetCamlQueryResult(Uri webUrl, string listName, string camlQuery, bool isRunWithElevatedPrivileges)
        {
            SPListItemCollection allViews = null;
            SPQuery Query = null;
            if (isRunWithElevatedPrivileges)
            {
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite(webUrl.ToString()))
                    {
                        using (SPWeb elevatedWeb = site.OpenWeb())
                        {
                            Query = new SPQuery();
                            Query.Query = camlQuery;
                            allViews = elevatedWeb.Lists[listName].GetItems(Query);
                        }
                    }
                });
            }
            else
            {
                using (SPSite site = new SPSite(webUrl.ToString()))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        Query = new SPQuery();
                        Query.Query = camlQuery;
                        allViews = web.Lists[listName].GetItems(Query);
                    }
                }
            }
            return allViews;
        }
        #endregion

        #region DropList
        /// <summary>
        /// Matches on Value after lower-casing both sides with the invariant culture. Returns the
        /// zero-based position of the first match, or -1 when the list is null, empty or has no
        /// match. value must not be null, since it is lower-cased before the list is checked.
        /// </summary>
        public static int GetListItemIndexByValueInvariant(DropDownList list, string value)
        {
            var tempValue = value.ToLowerInvariant();
            if (list != null && list.Items != null && list.Items.Count > 0)
            {
                int i = 0;
                foreach (ListItem li in list.Items)
                {
                    var liValue = li.Value.ToLowerInvariant();
                    if (liValue.Equals(tempValue))
                    {
                        return i;
                    }
                    i++;
                }
            }
            return -1;
        }
        #endregion

        #region ListBox
        /// <summary>
        /// ListBox version of the drop-down search above, with the same matching rules and the same
        /// -1 result.
        /// </summary>
        internal static int GetListItemIndexByValueInvariant(ListBox list, string value)
        {
            var tempValue = value.ToLowerInvariant();
            if (list != null && list.Items != null && list.Items.Count > 0)
            {
                int i = 0;
                foreach (ListItem li in list.Items)
                {
                    var liValue = li.Value.ToLowerInvariant();
                    if (liValue.Equals(tempValue))
                    {
                        return i;
                    }
                    i++;
                }
            }
            return -1;
        }

        /// <summary>
        /// Copies length bytes starting at startIndex into a new array. For example, source
        /// {10,20,30,40} with startIndex 1 and length 2 gives {20,30}. startIndex + length must not
        /// pass the end of source, or indexing throws.
        /// </summary>
        internal static byte[] ExtractBytes(byte[] source, int startIndex, int length)
        {
            byte[] destination = new byte[length];
            for (int i = startIndex; i < startIndex + length; i++)
            {
                destination[i - startIndex] = source[i];
            }
            return destination;
        }

        //When using MicrosoftOffice.Server.UserProfiles.UserProfile the users tokenis not the sys account. This gives an excepion when in WE in SPSite constructor
        internal static SPUserToken GetSystemToken(SPSite site)
        {
            // With CatchAccessDeniedException off, a denied read of SystemAccount surfaces as an
            // UnauthorizedAccessException rather than a redirect to the access-denied page. That
            // lets the catch below retry.
            site.CatchAccessDeniedException = false;
            try
            {
                return site.SystemAccount.UserToken;
            }
            catch (System.UnauthorizedAccessException)
            {
                SPUserToken sysToken = null;
                // The retry reopens the same site collection by ID under elevated privileges and
                // reads the system account token there.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite s = new SPSite(site.ID))
                    {
                        sysToken = s.SystemAccount.UserToken;
                    }
                });

                return sysToken;
            }
        }




        #endregion
        #region Manage User Lookup
        /// <summary>
        /// Builds a Where clause matching the AccountDisplayName column against any of the given
        /// names, with each value XML-escaped. For names A, B, C the loop produces Or(Or(Eq A, Eq
        /// B), Eq C). An empty list yields an empty Where element.
        /// </summary>
        internal static SPQuery GetQueryWithOrConditions(List<string> ItemNames)
        {
            //initiate the SPQuery
            SPQuery oQuery = new SPQuery();
            //create the string builder to append the queries upon
            System.Text.StringBuilder QueryValue = new System.Text.StringBuilder();

            for (int i = 0; i < ItemNames.Count; i++)
            {
                if (i == 0)
                {
                    QueryValue.Append(@"<Eq>
                                            <FieldRef Name='AccountDisplayName' />
                                            <Value Type='Text'>" + EscapeCamlValue(ItemNames[i]) + "</Value></Eq>");
                }
                else
                {
                    //add Or as first item
                    QueryValue.Insert(0, "<Or>");
                    //append the rest of the query
                    QueryValue.Append(@"<Eq>
                                            <FieldRef Name='AccountDisplayName' />
                                            <Value Type='Text'>" + EscapeCamlValue(ItemNames[i]) + "</Value></Eq>");
                    QueryValue.Append("</Or>");
                }
            }
            //add where as first item
            QueryValue.Insert(0, "<Where>");
            //append the rest of the query
            QueryValue.Append("</Where>");

            oQuery.Query = QueryValue.ToString();
            return oQuery;
        }
        /// <summary>
        /// Returns true only when a group in groups has groupName (case-insensitive) and the
        /// current user may add items to the view list of the context web. The first name match
        /// decides the result. The view list is fetched by title through the indexer, which throws
        /// if the list is missing.
        /// </summary>
        internal static bool IsUserPartofGroupandGroupHasPermissions(SPGroupCollection groups, string groupName)
        {
            if (!string.IsNullOrEmpty(groupName) && groups != null)
            {
                foreach (SPGroup group in groups)
                {
                    if (group.Name.ToLowerInvariant() == groupName.ToLowerInvariant())
                    {
                        if (SPContext.Current.Web.Lists[Common.Constants.ViewListName].DoesUserHavePermissions(SPBasePermissions.AddListItems))
                        {
                            return true;
                        }
                        return false;
                    }
                }
            }
            return false;
        }
        #endregion

        #region CAMLQuery

        /// <summary>
        /// SecurityElement.Escape turns &lt;, &gt;, &amp;, ' and " into XML entities, so a value
        /// stays text inside the CAML markup. Null passes through and StringBuilder appends nothing
        /// for it.
        /// </summary>
        private static string EscapeCamlValue(string value)
        {
            return value == null ? null : System.Security.SecurityElement.Escape(value);
        }

        /// <summary>
        /// Matches one value against several fields using the same left-deep nesting. For fields
        /// F1, F2 it gives Or(Eq F1=item, Eq F2=item). Field names are inserted as given, and only
        /// item is escaped.
        /// </summary>
        internal static string GetQueryWithOrConditions(List<string> fieldNames, string item)
        {
            const string eqFieldRef1 = "<Eq><FieldRef Name='";
            const string eqFieldRef2 = "' /><Value Type='Text'>";
            const string eqFieldRef3 = "</Value></Eq>";
            const string or = "<Or>";
            const string orEnd = "</Or>";

            System.Text.StringBuilder caml = new System.Text.StringBuilder();
            for (int i = 0; i < fieldNames.Count; i++)
            {
                if (i == 0)
                {
                    caml.Append(eqFieldRef1).Append(fieldNames[i]).Append(eqFieldRef2).Append(EscapeCamlValue(item)).Append(eqFieldRef3);
                }
                else
                {
                    caml.Insert(0, or);
                    caml.Append(eqFieldRef1).Append(fieldNames[i]).Append(eqFieldRef2).Append(EscapeCamlValue(item)).Append(eqFieldRef3);
                    caml.Append(orEnd);
                }
            }
            caml.Insert(0, "<Where>");
            caml.Append("</Where>");

            return caml.ToString();
        }


        /// <summary>
        /// Matches one field against several values. For field Dept with values X and Y it gives
        /// &lt;Where&gt;&lt;Or&gt;&lt;Eq&gt;Dept=X&lt;/Eq&gt;&lt;Eq&gt;Dept=Y&lt;/Eq&gt;&lt;/Or&gt;&lt;/Where&gt;.
        /// An empty list gives an empty Where element.
        /// </summary>
        internal static string GetQueryWithOrConditions(string fieldName, List<string> fieldValues)
        {
            System.Text.StringBuilder QueryValue = new System.Text.StringBuilder();
            for (int i = 0; i < fieldValues.Count; i++)
            {
                if (i == 0)
                {
                    QueryValue.Append("<Eq><FieldRef Name='").Append(fieldName).Append("' /><Value Type='Text'>").Append(EscapeCamlValue(fieldValues[i])).Append("</Value></Eq>");
                }
                else
                {
                    QueryValue.Insert(0, "<Or>");
                    QueryValue.Append("<Eq><FieldRef Name='").Append(fieldName).Append("' /><Value Type='Text'>").Append(EscapeCamlValue(fieldValues[i])).Append("</Value></Eq>");
                    QueryValue.Append("</Or>");
                }
            }
            QueryValue.Insert(0, "<Where>");
            QueryValue.Append("</Where>");

            return QueryValue.ToString();
        }


        /// <summary>
        /// Produces Where(And(Eq andFieldName=andItem typed as Number, part)), where part is an Or
        /// chain over orItemNames on orFieldName. orItemNames must hold at least one entry, since
        /// the single-item path reads orItemNames[0].
        /// </summary>
        internal static string GetQueryWithAndOrConditions(List<string> orItemNames, string andItem, string orFieldName, string andFieldName)
        {
            //create the string builder to append the queries upon
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            bool isOneItem = true;

            if (orItemNames.Count > 1)
            {
                isOneItem = false;
                for (int i = 0; i < orItemNames.Count; i++)
                {
                    if (i == 0)
                    {
                        sb.Append("<Eq><FieldRef Name='").Append(orFieldName).Append("' /><Value Type='Text'>").Append(EscapeCamlValue(orItemNames[i])).Append("</Value></Eq>");
                    }
                    else
                    {
                        //add Or as first item
                        sb.Insert(0, "<Or>");
                        //append the rest of the query
                        sb.Append("<Eq><FieldRef Name='").Append(orFieldName).Append("' /><Value Type='Text'>").Append(EscapeCamlValue(orItemNames[i])).Append("</Value></Eq>");
                        sb.Append("</Or>");
                    }
                }
            }
            //add where and the And with its first condition before the Or conditions
            sb.Insert(0, "<Where><And><Eq><FieldRef Name='" + andFieldName + "' /><Value Type='Number'>" + EscapeCamlValue(andItem) + "</Value></Eq>");
            // isOneItem stays true when the list has one entry, so that lone Eq is appended
            // directly as the And's second operand with no Or around it.
            if (isOneItem)
            {
                sb.Append("<Eq><FieldRef Name='").Append(orFieldName).Append("' /><Value Type='Text'>").Append(EscapeCamlValue(orItemNames[0])).Append("</Value></Eq>");
            }
            // Closes the And whose opening and first operand were inserted at position 0 after the
            // Or chain was built. For example, andItem 5 with names A and B gives
            // <Where><And><Eq>and=5</Eq><Or><Eq>A</Eq><Eq>B</Eq></Or></And></Where>.
            sb.Append("</And>");

            sb.Append("</Where>");
            return sb.ToString();
        }

        #endregion CAMLQuery

        #region List
        /// <summary>
        /// Opens a fresh SPSite and SPWeb from the context web's URL and scans every list title
        /// case-insensitively. The using blocks dispose both even when the method returns early
        /// from inside the loop.
        /// </summary>
        internal static bool IsListExists(string listName)
        {
            SPWeb contextWeb = Microsoft.SharePoint.WebControls.SPControl.GetContextWeb(HttpContext.Current);
            string siteUrl = contextWeb.Url;
            using (SPSite siteCollection = new SPSite(siteUrl))
            {
                using (SPWeb web = siteCollection.OpenWeb())
                {
                    foreach (SPList list in web.Lists)
                    {
                        if (list.Title.Equals(listName, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same title scan on a web owned by the caller, which is not disposed here.
        /// </summary>
        internal static bool IsListExists(SPWeb web, string listName)
        {
            foreach (SPList list in web.Lists)
            {
                if (list.Title.Equals(listName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Returns the first list template whose Name matches case-insensitively. Returns null when
        /// web is null or nothing matches.
        /// </summary>
        internal static SPListTemplate GetListTemplate(SPWeb web, string templateName)
        {
            if (web != null)
            {
                SPListTemplateCollection templates = web.ListTemplates;
                foreach (SPListTemplate item in templates)
                {
                    if (item.Name.Equals(templateName, StringComparison.OrdinalIgnoreCase))
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a presence icon whose onload calls IMNRC with the e-mail address, and whose id
        /// has the form CSRP_IN_&lt;uniqueId&gt;,type=smtp. The e-mail is ECMAScript-encoded and
        /// then HTML-encoded because it sits in a script string inside an HTML attribute. uniqueId
        /// is only HTML-encoded.
        /// </summary>
        internal static string GetOnlinePresenceString(string text, string email, string uniqueId)
        {
            //This is for getting online presence without the powerfull of the SPWEbControlsFastTrack - FAST
            System.Text.StringBuilder onlinePresence = new System.Text.StringBuilder();

            onlinePresence.Append(@"<span style='white-space:nowrap;' ><img src='/_layouts/images/imnhdr.gif' alt='Online Presence' style='width:12px; height:12px; border:0; vertical-align:middle; margin-right:5px;' onload=""javascript:IMNRC('").Append(SPHttpUtility.HtmlEncode(SPHttpUtility.EcmaScriptStringLiteralEncode(email))).Append(@"');"" ShowOfflinePawn='1' ").Append(@"id='CSRP_IN_").Append(SPHttpUtility.HtmlEncode(uniqueId)).Append(@",type=smtp'/></span>");
            return onlinePresence.ToString();
        }


        /// <summary>
        /// Appends /Lists/ and the title CCUserInfoList to the context web URL. The result is right
        /// only while the list's URL folder equals its title.
        /// </summary>
        public static string GetUserInfoListUrl()
        {
            return SPContext.Current.Web.Url+"/Lists/"+ Common.Constants.UserInfoListName;
        }

        /// <summary>
        /// Opens the site and web that contain strUrl and resolves the list by its URL. A failure
        /// in GetList is traced and null is returned. Exceptions from the SPSite constructor or
        /// OpenWeb are not caught.
        /// </summary>
        internal static SPList GetSPListFromUrl(string strUrl)
        {
            SPList list = null;
            using (SPSite siteCollection = new SPSite(strUrl))
            {
                using (SPWeb web = siteCollection.OpenWeb())
                {
                    try
                    {
                        list = web.GetList(strUrl);
                    }
                    catch (Exception ex) { Diagnostics.TraceProvider.WriteTrace(ex, typeof(Utilities)); }
                    return list;
                }
            }
        }

        /// <summary>
        /// Works like the other ListBox search but also returns the matched item's Text through
        /// name. name is set to empty when nothing matches.
        /// </summary>
        internal static int GetListItemIndexByValueInvariant(ListBox list, string value, out string name)
        {
            var tempValue = value.ToLowerInvariant();
            if (list != null && list.Items != null && list.Items.Count > 0)
            {
                int i = 0;
                foreach (ListItem li in list.Items)
                {
                    var liValue = li.Value.ToLowerInvariant();
                    if (liValue.Equals(tempValue))
                    {
                        name = li.Text;
                        return i;
                    }
                    i++;
                }
            }
            name = string.Empty;
            return -1;
        }

        #endregion
        /// <summary>
        /// Returns the constant true.
        /// </summary>
        public static bool IsMossInstalled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Checks under elevated privileges that each listed feature definition ID exists in the
        /// local farm. The result is set to true inside the delegate and becomes false at the first
        /// missing definition or lookup exception, which also ends the loop.
        /// </summary>
        private static bool IsMossSpecificFeaturesInstalled
        {
            get
            {
                bool returnMessage = false;

                List<string> mossFeatureList = new List<string>();
                mossFeatureList.Add("99ee0928-7342-4739-865d-35b61ea4eaf0");
                mossFeatureList.Add("e4e6a041-bc5b-45cb-beab-885a27079f74");
                mossFeatureList.Add("a573867a-37ca-49dc-86b0-7d033a7ed2c8");
                mossFeatureList.Add("a10b6aa4-135d-4598-88d1-8d4ff5691d13");
                mossFeatureList.Add("cdfa39c6-6413-4508-bccf-bf30368472b3");

                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    returnMessage = true;

                    Microsoft.SharePoint.Administration.SPFeatureDefinition feature;
                    foreach (string featureId in mossFeatureList)
                    {
                        try
                        {
                            feature = Microsoft.SharePoint.Administration.SPFarm.Local.FeatureDefinitions[new Guid(featureId)];
                            //If not installed
                            if (feature == null)
                            {
                                returnMessage = false;
                                break;
                            }
                        }
                        catch (Exception)
                        {
                            returnMessage = false;
                            break;
                        }
                    }
                });
                return returnMessage;
            }
        }

        /// <summary>
        /// Removes serverRelativeUrl from siteUrl, leaving scheme and host when the relative path
        /// appears only at the end. String.Replace removes every occurrence of the path, wherever
        /// it appears.
        /// </summary>
        internal static string GetBaseUrl(string serverRelativeUrl, string siteUrl)
        {
            return siteUrl.Replace(serverRelativeUrl, "");
        }

        /// <summary>
        /// Parses the fields.
        /// </summary>
        /// <param name="resultTable">The result table.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <returns></returns>
        public static IEnumerable<string> ParseFields(SPListItemCollection resultTable, string fieldName, bool isCalculatedField)
        {
            // Returns null, not an empty list, when resultTable is null or has no items. Otherwise
            // each non-empty value is kept once, in first-seen order and casing. Duplicates are
            // found through the second list, which holds the lower-cased copies.
            List<string> processingTitlesListTemp = null;
            List<string> processingTitlesListCheckValuesTemp = new List<string>();

            if (resultTable != null)
            {
                int totalRowsCount = resultTable.Count;
                if (totalRowsCount > 0) //Populate Managed People  Filter
                {
                    processingTitlesListTemp = new List<string>();
                    string titlesTemp;
                    foreach (SPListItem webRecord in resultTable)
                    {
                        titlesTemp = webRecord[fieldName] == null ? null : webRecord[fieldName].ToString();
                        if (isCalculatedField && titlesTemp != null)
                        {
                            // A calculated field value carries a type prefix ending in "#", so
                            // "string;#Sales" becomes "Sales" (IndexOf gives 7, and the substring
                            // starts at 8). Without a "#", IndexOf gives -1 and the whole text is
                            // kept.
                            titlesTemp = titlesTemp.Substring(titlesTemp.IndexOf("#") + 1);
                        }

                        if (!string.IsNullOrEmpty(titlesTemp) && !processingTitlesListCheckValuesTemp.Contains(titlesTemp.ToLower()))
                        {
                            processingTitlesListTemp.Add(titlesTemp);
                            processingTitlesListCheckValuesTemp.Add(titlesTemp.ToLower());
                        }
                    }
                }
            }

            return processingTitlesListTemp;
        }

    }
}
