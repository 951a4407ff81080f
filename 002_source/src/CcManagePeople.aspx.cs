/*
 * Backs a layouts page that lists people and lets the user add or remove them using one of two
 * sources chosen in a radio list. Index 0 of that list pairs an entity picker with
 * SearchProcessor.GetManagePeople, and index 1 pairs a free-text box with
 * SearchProcessor.GetManagePeopleSPList. The first load sets up the grid columns and picks a
 * usable source. Each add, remove, source change or pager click ends by calling BindGridToList,
 * and OnPreRender then shows the remove buttons only when the refreshed grid has rows. Cancel
 * sends the user back to a same-host Source URL, carrying the view id along.
 */
using System;
using System.Collections.Generic;
using System.Data;
using BraleTo.SharePoint.Diagnostics;
using BraleTo.SharePoint.PeopleDirectory.Common;
using BraleTo.SharePoint.PeopleDirectory.Controls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;

namespace BraleTo.SharePoint.PeopleDirectory
{
    public class CcManagePeople : LayoutsPageBase
    {
        protected System.Web.UI.WebControls.Label lblPageDescription;
        protected System.Web.UI.WebControls.Label lblExceptionHandlingText;
        protected CustomEntityEditor entityPickerCustom;
        protected System.Web.UI.WebControls.Button btnManagePeople;
        protected SPGridView gvManagePeople;
        protected System.Web.UI.WebControls.Button btnRemoveTop;
        protected System.Web.UI.WebControls.Button btnRemoveBottom;
        protected System.Web.UI.WebControls.RadioButtonList rblDataSource;
        protected System.Web.UI.WebControls.TextBox txtManagePeople;
        protected System.Web.UI.WebControls.Label lblEmptyUsers;
        /// <summary>
        /// -999 means the query string has not been read yet. QueryStringViewId replaces it on
        /// first access, and later reads reuse the stored value.
        /// </summary>
        private int _qsViewId = -999;

        /// <summary>
        /// Gets or sets the query string view id.
        /// </summary>
        /// <value>The query string view id.</value>
        public int QueryStringViewId
        {
            // Reads the query string lazily and only once. If the view id parameter is absent, the
            // value becomes -1, which RedirectToCallingPage treats as having no view to pass back.
            get
            {
                if (_qsViewId == -999)
                {
                    if (Page.Request.QueryString[Common.Constants.QsViewId] != null)
                    {
                        _qsViewId = Utilities.ConvertStringToInt(Page.Request.QueryString[Common.Constants.QsViewId]);
                    }
                    else
                    {
                        _qsViewId = -1;
                    }
                }

                return _qsViewId;
            }

            set
            {
                _qsViewId = value;
            }
        }

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        [SharePointPermission(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
        [SharePointPermission(System.Security.Permissions.SecurityAction.InheritanceDemand, ObjectModel = true)]
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Columns are added and the source is chosen only on the first request, so
                // postbacks keep the state they already have.
                if (!Page.IsPostBack)
                {
                    try
                    {
                        // Option 0 needs the profile-based source. If Utilities.IsMossInstalled is
                        // false, that option is disabled and option 1 is selected.
                        if (!Utilities.IsMossInstalled)
                        {
                            rblDataSource.Items[0].Enabled = false;
                            rblDataSource.SelectedIndex = 1;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while checking gives the same fallback to option 1, and the
                        // exception message is shown on the page instead of being swallowed.
                        rblDataSource.Items[0].Enabled = false;
                        rblDataSource.SelectedIndex = 1;
                        lblExceptionHandlingText.Visible = true;
                        lblExceptionHandlingText.Text = ex.Message;
                    }

                    // Only the first and third keys become columns here: AccountName and
                    // WorkEmail, in that order.
                    string[] itemsForGridView = { "AccountName", "PreferredName", "WorkEmail" };

                    //Get the Profile Property Display Names to render Grid Header Fields
                    Dictionary<string, string> displayNames = PeopleManager.GetProfilePropertiesDisplayNamesLocalized(itemsForGridView);
                    SPBoundField bField = new SPBoundField();
                    // The header uses the localized display name when the lookup returns one;
                    // otherwise it uses a fixed English label.
                    if (displayNames.ContainsKey(itemsForGridView[0]) && displayNames[itemsForGridView[0]] != null)
                    {
                        bField.HeaderText = displayNames[itemsForGridView[0]];
                    }
                    else
                    {
                        bField.HeaderText = "Account name";
                    }

                    bField.DataField = "AccountName";
                    gvManagePeople.Columns.Add(bField);

                    bField = new SPBoundField();
                    if (displayNames.ContainsKey(itemsForGridView[2]) && displayNames[itemsForGridView[2]] != null)
                    {
                        bField.HeaderText = displayNames[itemsForGridView[2]];
                    }
                    else
                    {
                        bField.HeaderText = "Email address";
                    }

                    bField.DataField = "WorkEmail";
                    gvManagePeople.Columns.Add(bField);

                    BindGridToList();
                }
            }
            catch (Exception ex)
            {
                TraceProvider.WriteTrace(ex, GetType());
            }
        }

        /// <summary>
        /// Binds the grid to list.
        /// </summary>
        private void BindGridToList()
        {
            // Any index other than 0 uses the list-based source, so index 1 and an unselected list
            // (-1) behave the same.
            DataTable dt = rblDataSource.SelectedIndex == 0 ? SearchProcessor.GetManagePeople() : SearchProcessor.GetManagePeopleSPList();
            if (dt != null)
            {
                gvManagePeople.DataSource = dt.DefaultView;
                gvManagePeople.DataBind();
            }
            else
            {
                // A null result is replaced with an empty table. The grid then still binds, shows
                // zero rows, and OnPreRender hides the remove buttons.
                dt = new DataTable();
                gvManagePeople.DataSource = dt.DefaultView;
                gvManagePeople.DataBind();
            }
        }

        /// <summary>
        /// Handles the Click event of the btnManagePeople control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void btnManagePeople_Click(object sender, EventArgs e)
        {
            try
            {
                // Picker mode adds only after the picker validates and has at least one resolved
                // entity. If either check fails, userProps stays null, nothing is added, and the
                // picker keeps what the user typed.
                if (rblDataSource.SelectedIndex == 0)
                {
                    if (entityPickerCustom != null)
                    {
                        entityPickerCustom.Validate();
                        if (entityPickerCustom.IsValid)
                        {
                            List<string> userProps = null;
                            if (entityPickerCustom.ResolvedEntities.Count > 0)
                            {
                                userProps = PeopleManager.GetPeoplePickerUsers(entityPickerCustom);
                            }

                            if (userProps != null)
                            {
                                // The selected index is passed on so AddListItems knows which
                                // source the accounts came from. The picker is cleared only after
                                // the add call returns.
                                PeopleManager.AddListItems(userProps, rblDataSource.SelectedIndex);
                                entityPickerCustom.Entities.Clear();
                                entityPickerCustom.ErrorMessage = string.Empty;
                            }
                        }
                    }
                }
                else
                {
                    // The text is lower-cased and trimmed before the empty check. Input of only
                    // spaces therefore shows the localized empty message and returns early,
                    // skipping the rebind.
                    if (string.IsNullOrEmpty(txtManagePeople.Text.ToLowerInvariant().Trim())) { lblEmptyUsers.Text = Utilities.GetLocalizedString("ManagePeoplePage_EmptyManagePeopleCollection"); return; }
                    // GetUsers receives the same lower-cased, trimmed text that passed the check
                    // above.
                    List<string> userProps = PeopleManager.GetUsers(txtManagePeople.Text.ToLowerInvariant().Trim());
                    PeopleManager.AddListItems(userProps, rblDataSource.SelectedIndex);
                    txtManagePeople.Text = string.Empty;
                }

                BindGridToList();
            }
            catch (Exception ex)
            {
                TraceProvider.WriteTrace(ex, GetType());
            }
        }

        /// <summary>
        /// Handles the Click event of the btnCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                // The lazily read view id is used, so a view id from the query string survives the
                // round trip back to the source page.
                RedirectToCallingPage(QueryStringViewId);
            }
            catch (Exception ex)
            {
                TraceProvider.WriteTrace(ex, GetType());
            }
        }

        /// <summary>
        /// Handles the Click event of the btnUnhidePeople control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void btnUnhidePeople_Click(object sender, EventArgs e)
        {
            try
            {
                List<string> userProps = new List<string>();
                // Collects the entries in rows whose checkbox is ticked. A row counts only when
                // its "chkColumn" checkbox exists and the label in cell 1 has non-empty text.
                foreach (System.Web.UI.WebControls.GridViewRow row in gvManagePeople.Rows)
                {
                    System.Web.UI.WebControls.CheckBox cbx = (System.Web.UI.WebControls.CheckBox)row.FindControl("chkColumn");
                    // Cell 1 is cast to a Label, so this relies on the grid markup placing a Label
                    // first in that cell.
                    if (cbx != null && cbx.Checked && !string.IsNullOrEmpty(((System.Web.UI.WebControls.Label)row.Cells[1].Controls[0]).Text))
                    {
                        userProps.Add(((System.Web.UI.WebControls.Label)row.Cells[1].Controls[0]).Text);
                    }
                }

                // DeleteListItems is called even when no row was ticked, in which case it gets an
                // empty list.
                PeopleManager.DeleteListItems(userProps);
                BindGridToList();
            }
            catch (Exception ex)
            {
                TraceProvider.WriteTrace(ex, GetType());
            }
        }

        /// <summary>
        /// Handles the OnPreRender event of the Page control.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            try
            {
                // This runs after the click and change handlers have rebound the grid, so the row
                // count reflects the data about to be rendered.
                base.OnPreRender(e);

                if (gvManagePeople.Rows.Count == 0)
                {
                    btnRemoveTop.Visible = false;
                    btnRemoveBottom.Visible = false;
                }
                else
                {
                    btnRemoveTop.Visible = true;
                    btnRemoveBottom.Visible = true;
                }
            }
            catch (Exception ex)
            {
                TraceProvider.WriteTrace(ex, GetType());
            }
        }

        /// <summary>
        /// Redirect to the calling page.
        /// </summary>
        /// <param name="viewId">View ID</param>
        [SharePointPermission(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
        [SharePointPermission(System.Security.Permissions.SecurityAction.InheritanceDemand, ObjectModel = true)]
        private void RedirectToCallingPage(int viewId)
        {
            string source = Request.QueryString["Source"];
            if (!string.IsNullOrEmpty(source) && IsLocalUrl(source))
            {
                // A view id of 0 or more is appended, joined with "&" if the source already has a
                // query string and "?" if not. For example, "/p.aspx?a=1" with view id 3 becomes
                // "/p.aspx?a=1&" plus the view id parameter "=3". A view id of -1 adds nothing.
                string urlViewId = viewId > -1 ? (source.Contains("?") ? "&" : "?") + Common.Constants.QsViewId + "=" + viewId : string.Empty;
                // Passing false to Response.Redirect means the current response is not ended, so
                // the rest of the page lifecycle still runs.
                Response.Redirect(source + urlViewId, false);
            }
            else
            {
                // A missing Source, or one that fails IsLocalUrl, falls back to the current web's
                // URL.
                Response.Redirect(SPContext.Current.Web.Url, false);
            }
        }

        /// <summary>
        /// Determines whether the url points to the current host.
        /// </summary>
        /// <param name="url">The url to check.</param>
        /// <returns>True if the url is relative or on the current host.</returns>
        private bool IsLocalUrl(string url)
        {
            Uri uri;
            // Strings that are not valid URIs at all are rejected.
            if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri))
            {
                return false;
            }

            if (!uri.IsAbsoluteUri)
            {
                // Relative paths pass unless they start with "//", "/\" or "\". Browsers treat
                // those forms as references to another host rather than as paths on this one.
                return !url.StartsWith("//", StringComparison.Ordinal) && !url.StartsWith("/\\", StringComparison.Ordinal) && !url.StartsWith("\\", StringComparison.Ordinal);
            }

            return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                && string.Equals(uri.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Event handler for the Please Indicate control.
        /// </summary>
        /// <param name="sender">Sender of the event, radiobutton list</param>
        /// <param name="e">Argument for the event</param>
        protected void rblDataSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The controls are switched first so that the visible input matches the source
                // whose data is bound next.
                ShowHideControls();
                BindGridToList();
            }
            catch (Exception ex)
            {
                TraceProvider.WriteTrace(ex, GetType());
            }
        }

        /// <summary>
        /// Shows or hides the controls.
        /// </summary>
        private void ShowHideControls()
        {
            // Index 0 shows the picker and hides the text box. Any other index hides the picker,
            // turns off its validator and shows the text box.
            if (rblDataSource.SelectedIndex == 0)
            {
                entityPickerCustom.Visible = true;
                txtManagePeople.Visible = false;
            }
            else
            {
                entityPickerCustom.Visible = false;
                // The picker's validator is turned off only in this branch. Choosing index 0 again
                // does not turn it back on here.
                entityPickerCustom.ValidatorEnabled = false;
                txtManagePeople.Visible = true;
            }
        }

        /// <summary>
        /// Paging handlers simply rebind the grid from the currently selected source.
        /// </summary>
        protected void spGridPagerClickPrevious(object sender, EventArgs e)
        {
            BindGridToList();
        }

        protected void spGridPagerClickNext(object sender, EventArgs e)
        {
            BindGridToList();
        }
    }
}
