using System;
using System.Linq;
using BraleTo.SharePoint.Diagnostics;
using BraleTo.SharePoint.PeopleDirectory.Common;
using Microsoft.SharePoint;
using System.Web;
using Microsoft.SharePoint.WebControls;
using System.Data;
using System.Web.UI.WebControls;

namespace BraleTo.SharePoint.PeopleDirectory.Controls {
    /// <summary>
    /// The CustomQueryControl class inherits from the abstract SimpleQueryControl class and overrides both the Load method and the IssueQuery method.	
    /// The search control uses these methods to issue a search query for matching people.
    /// </summary>
    public class CustomQueryControl : SimpleQueryControl {
        #region Constructor
        /// <summary>
        /// Constructor to create event handler for the Search control Load event
        /// </summary>
        public CustomQueryControl() {
            // Attached in the constructor so the handler is in place before the Load event fires.
            this.Load += new EventHandler(CustomQueryControl_Load);

        }
        #endregion

        #region Load Event

        /// <summary>
        /// This is a handler method for the Load event from the SimpleQueryControl class that contains the People Picker Search control.
        /// This method makes sure that the routine is not called during a post back operation.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">EventArgs</param>
        private void CustomQueryControl_Load(object sender, EventArgs e) {
            try {
                // Runs only on the first request, not on postbacks.
                if (!Page.IsPostBack) {
                    //Make sure child controls are created.
                    this.EnsureChildControls();

                    //Disables the search areas dropdown list on the People Picker Search control
                    mColumnList.Visible = false;
                }
            }
            catch (Exception ex) {
                // Failures are traced and swallowed so the dialog still renders.
                TraceProvider.WriteTrace(ex, GetType());
            }
        }

        #endregion

        #region IssueQueue Method

        /// <summary>
        /// This method overrides the SimpleQueryControl.IssueQuery method and issues a search query for matching people.
        /// </summary>
        /// <param name="search">Search string</param>
        /// <param name="groupName">Group name for Group Search</param>
        /// <param name="pageIndex">Page Index for setting the page size</param>
        /// <param name="pageSize">Page size for Number of back of records on page</param>
        /// <returns>This method will return the number of results found</returns>
        protected override int IssueQuery(string search, string groupName, int pageIndex, int pageSize) {
            try {
                // The whole result set goes to the dialog, with the page size equal to the row
                // count so one page shows every match. For example, 12 matches give one page of
                // 12.
                DataTable dtResult = GetPeople(search);
                //Assign the data result to Picker dialogs result.
                base.PickerDialog.Results = dtResult;
                //Set the pagesize for the result control, so that all the results will be shown in a page
                base.PickerDialog.ResultControl.PageSize = dtResult.Rows.Count;
                //Return the row count.
                return dtResult.Rows.Count;
            }
            catch (Exception ex) {
                TraceProvider.WriteTrace(ex, GetType());
                // Zero tells the dialog that nothing was found when the query throws.
                return 0;
            }
        }

        /// <summary>
        /// This method will maintain the data as data table by getting matching people record for the search
        /// </summary>
        /// <param name="search">Serch string</param>
        /// <returns>Data Table storing search ersult in a table</returns>
        private DataTable GetPeople(string search) {
            //Call method to get the matched results
            string searchResult = string.Empty;
            // The match status from the out parameter is discarded here; only the rows are used.
            return PeopleManager.GetMatchingPeople(search, out searchResult);
        }

        #endregion

        #region GetEntity Method
        /// <summary>overrides SimpleQueryControl.GetEntity.</summary>
        /// <param name="dr">DataRow with valid data used to create PickerEntity</param>
        /// <returns>Returns PickerEntity that matches the DataRow parameter</returns>
        public override PickerEntity GetEntity(DataRow dr) {
            // Both DisplayText and Key come from the user name column. Concatenating with an empty
            // string turns a null or DBNull cell into an empty string instead of throwing.
            try {
                //Create new instance of PickerEntity
                PickerEntity pe = new PickerEntity();
                //Assign the display text of the control with User Name
                pe.DisplayText = "" + dr[Constants.PropertyNameUserName];
                //Assign the key of the control with User Name
                pe.Key = "" + dr[Constants.PropertyNameUserName];
                //Set IsResolved property of the PickerEntity as true
                pe.IsResolved = true;
                //return the PickerEntity
                return pe;
            }
            catch (Exception ex) {
                TraceProvider.WriteTrace(ex, GetType());
                // Returns null when the row lacks the user name column or anything else throws.
                return null;
            }
        }

        #endregion

    }
}
