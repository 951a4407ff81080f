using System;
using System.Linq;
using Microsoft.SharePoint.WebControls;
using System.Collections;
using BraleTo.SharePoint.Diagnostics;
using BraleTo.SharePoint.PeopleDirectory.Common;

namespace BraleTo.SharePoint.PeopleDirectory.Controls {
    /// <summary>
    /// The CustomPickerDialog class derives from PickerDialog base class. The class has a constructor to set some properties of pickerdialog class
    /// </summary>
    public class CustomPickerDialog : PickerDialog {
        #region Constructor
        
        /// <summary>
        /// This is the constructor of CustomPickerDialog that initialize the components and set some properties
        /// </summary>
        public CustomPickerDialog() : base(new CustomQueryControl(), new TableResultControl(), new CustomEntityEditor()) {
            // The three lists are parallel: entry i of each describes the same column, so adds
            // must stay in the same order.
            try {
                ArrayList displayNames = ((TableResultControl)this.ResultControl).ColumnDisplayNames;//Property that returns a collection of strings that represent the column names to display.
                displayNames.Clear();
                displayNames.Add(Constants.PropertyNameUserName);
                displayNames.Add(Constants.PropertyNameAccountName);

                ArrayList columnNames = ((TableResultControl)this.ResultControl).ColumnNames;//Property that returns a collection of strings that represent the column names that contain data for the selection control.
                columnNames.Clear();
                columnNames.Add(Constants.PropertyNameUserName);
                columnNames.Add(Constants.PropertyNameAccountName);

                ArrayList columnWidths = ((TableResultControl)this.ResultControl).ColumnWidths;
                columnWidths.Clear();
                // The widths together should total 100% across the two columns.
                columnWidths.Add("50%");
                columnWidths.Add("50%");

            }
            catch (Exception ex) {
                TraceProvider.WriteTrace(ex, GetType());
            }
        }

        #endregion

    }
}
