using System;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using BraleTo.SharePoint.PeopleDirectory.Common;
using System.Data;
using System.Collections.Generic;
using System.Security.Permissions;
using BraleTo.SharePoint.Diagnostics;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Administration;

namespace BraleTo.SharePoint.PeopleDirectory.Pages
{
    /// <summary>
    /// The CCManageProperties class is a page class that is used for Adding/removing People Profile properties.
    /// It handles the page load and the add, remove and cancel button events.
    /// </summary>
    public class CCManageProperties : LayoutsPageBase
    {
        protected SPGridView gvManageProperties;
        protected Button btnRemoveTop;
        protected Button btnRemoveBottom;
        protected Label lblEmptyProperties;
        protected Button btnCancel;
        protected Button btnAddProperty;
        protected Label lblExceptionHandlingText;
        protected Literal litEnterPeopleDescription;
        protected TextBox txtPropertyName;
        protected TextBox txtDisplayName;
        protected CheckBox chkIsMultiValued;

        /// <summary>
        /// Gets current context URL
        /// </summary>
        public string CurrentContextUrl
        {
            get
            {
                return SPContext.Current.Web.Url;
            }
        }


        /// <summary>
        /// Gets source URL
        /// </summary>
        public string SourceUrl
        {
            // Returns the source query-string value when present, otherwise the current web URL.
            // The value is not checked here; btnCancel_Click checks it before redirecting.
            get
            {
                if (Request.QueryString[Constants.QsSourcePage] != null)
                {
                    return Request.QueryString[Constants.QsSourcePage];
                }
                else
                {
                    return CurrentContextUrl;
                }
            }
        }

        /// <summary>
        /// This method is executed when the page is loaded.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">EventArgs argument</param>
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // List setup, grid binding and the client-side check run only on the first
                // request. On postback the event handlers rebind the grid themselves.
                if (!Page.IsPostBack)
                {
                    FieldCollection.EnsureList();
                    //Bind the gridview 
                    BindGridToList();
                    // The client ID is passed because the rendered ID differs from the server ID.
                    // A false return from validateForm cancels the postback.
                    btnAddProperty.Attributes.Add("onclick", "return validateForm('" + txtPropertyName.ClientID + "');");
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// This method is to handle the Button Add event.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">EventArgs argument</param>
        protected void btnAddProperty_Click(object sender, EventArgs e)
        {
            try
            {
                // A blank or whitespace-only name is ignored without any message.
                if (string.IsNullOrEmpty(txtPropertyName.Text.Trim()))
                    return;

                // The display name defaults to the trimmed property name when left blank.
                string displayName = txtDisplayName.Text.Trim();
                if (string.IsNullOrEmpty(displayName))
                    displayName = txtPropertyName.Text.Trim();

                FieldCollection.AddProperty(txtPropertyName.Text.Trim(), displayName, chkIsMultiValued.Checked);
                // The form is cleared only after a successful add. If AddProperty throws, neither
                // step runs and the entered values stay.
                ResetControls();
                BindGridToList();

            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// This method is to handle the Button Remove event
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">EventArgs argument</param>
        protected void btnRemove_Click(object sender, EventArgs e)
        {
            try
            {
                List<string> lstProperties = new List<string>();
                foreach (GridViewRow gridViewRow in gvManageProperties.Rows)
                {
                    // Rows without the checkbox control are skipped.
                    CheckBox checkbox = (CheckBox)gridViewRow.FindControl("chkColumn");
                    if (checkbox != null && checkbox.Checked)
                    {
                        // The property name is read from cell index 1, so the name must stay in
                        // the grid's second column.
                        if (!string.IsNullOrEmpty(gridViewRow.Cells[1].Text))
                        {
                            lstProperties.Add(gridViewRow.Cells[1].Text);
                        }
                    }
                }

                if (lstProperties.Count > 0)
                {
                    FieldCollection.DeleteProperties(lstProperties);
                }
                else
                {
                    // With nothing selected, a localized alert is shown instead of calling
                    // DeleteProperties.
                    ClientScript.RegisterStartupScript(GetType(), "SelectError", "alert('" + Utilities.GetLocalizedString("ManagePeoplePage_SelectError") + "');", true);
                }
                // The grid is rebound in both branches so it reflects the current list.
                BindGridToList();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// This method is to handle the Button Cancel event
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">EventArgs argument</param>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(SourceUrl))
                {
                    // Only targets with the same scheme and server are followed; anything else
                    // returns to the current web. Passing false for endResponse avoids the
                    // ThreadAbortException that ending the response would raise inside this try
                    // block.
                    Response.Redirect(IsLocalUrl(SourceUrl) ? SourceUrl : CurrentContextUrl, false);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Shows the remove buttons only when the grid has rows.
        /// </summary>
        /// <param name="e">The EventArgs</param>
        protected override void OnPreRender(EventArgs e)
        {
            try
            {
                base.OnPreRender(e);

                // This runs after the click handlers have rebound the grid, so visibility matches
                // the rows actually rendered.
                if (gvManageProperties.Rows.Count == 0)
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
                HandleException(ex);
            }
        }

        /// <summary>
        /// This method is used to bind the GridView Data with the UserProfile properties
        /// </summary>
        private void BindGridToList()
        {
            DataTable dtProperties = FieldCollection.GetUserProfileProperties();
            // A null table is bound as an empty one. The grid then shows its empty state, and
            // Rows.Count is 0, which hides the remove buttons.
            if (dtProperties != null)
            {
                gvManageProperties.DataSource = dtProperties.DefaultView;
                gvManageProperties.DataBind();
            }
            else
            {
                DataTable emptyTable = new DataTable();
                gvManageProperties.DataSource = emptyTable.DefaultView;
                gvManageProperties.DataBind();
            }
        }

        /// <summary>
        /// This method will handle the exception when throws
        /// </summary>
        /// <param name="ex">The Exception</param>
        private void HandleException(Exception ex)
        {
            // Users see only the generic localized message; exception details go to the trace log.
            lblExceptionHandlingText.Visible = true;
            lblExceptionHandlingText.Text = Utilities.GetLocalizedString("Config_ErrorMsgStd");
            TraceProvider.WriteTrace(ex, GetType());
        }

        /// <summary>
        /// Checks whether the given URL points to the same scheme and server as the current site.
        /// </summary>
        /// <param name="url">The URL to check</param>
        /// <returns>True when the URL stays on the current server</returns>
        private bool IsLocalUrl(string url)
        {
            string value = url.Trim();
            // Control characters and a leading '//', '\' or '/\' are rejected before parsing,
            // because browsers can read such values as a reference to another host.
            if (value.IndexOfAny(new char[] { '\t', '\r', '\n' }) >= 0
                || value.StartsWith("//") || value.StartsWith("\\") || value.StartsWith("/\\"))
            {
                return false;
            }

            Uri baseUri = new Uri(CurrentContextUrl);
            Uri target;
            if (!Uri.TryCreate(baseUri, value, out target))
            {
                return false;
            }

            return Uri.Compare(target, baseUri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// This method is reset all the controls text property and set the value as empty.
        /// </summary>
        private void ResetControls()
        {
            txtPropertyName.Text = "";
            txtDisplayName.Text = "";
            chkIsMultiValued.Checked = false;

        }

    }


}
