using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Data;
using BraleTo.SharePoint.PeopleDirectory.Common;
using BraleTo.SharePoint.Diagnostics;

namespace BraleTo.SharePoint.PeopleDirectory.Controls {
    /// <summary>
    /// The CustomEntityEditor class is a people picker control that allows users to add Username and display name in a text box. When users enter some text and click
    /// Next Matching user button (the yellow check button to the right of the text box), the control resolves the username and retrieves the User's display name string. This class derives from the EntityEditorWithPicker base class
    /// </summary>
    public class CustomEntityEditor : EntityEditorWithPicker
    {
        //private variable to hold the resultvalue
        private string resultValue;

        /// <summary>
        /// Gets the name of the check icon image as displayed in the form.
        /// </summary>
        protected override string DefaultCheckButtonImageName
        {
            get
            {
                return "~/_layouts/images/checknames.gif";
            }
        }

        //Default rows for the text box
        protected override int DefaultRows
        {
            get
            {
                return 3;
            }
        }

        //Overridden onInit
        protected override void OnInit(EventArgs e)
        {
            try
            {
                base.OnInit(e);
                // Set after base.OnInit so the browse dialog opens CustomPickerDialog instead of
                // the default picker dialog.
                PickerDialogType = typeof(CustomPickerDialog);
                // Starts empty so ResolveErrorBySearch can compare against it before any
                // ValidateEntity call has stored a match status.
                resultValue = string.Empty;

                // The check and browse buttons render below the text box rather than beside it.
                PlaceButtonsUnderEntityEditor = true;

            }
            catch (Exception ex)
            {
                // Errors are only traced, so a failed init leaves the control with whatever state
                // was set before the throw.
                HandleException(ex);
            }
        }

        //Overridden onLoad
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                base.OnLoad(e);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        //This method is called when the entered text could not be resolved
        //It returns the people matching the text as resolved picker entities
        protected override PickerEntity[] ResolveErrorBySearch(string unresolvedText)
        {

            try
            {
                // resultValue holds the status left by the most recent ValidateEntity call on this
                // instance. When it says the person is already in the list, the error text is
                // replaced, but the search below still runs and still returns matches.
                if (resultValue.Equals(Constants.PickerEntityAddedinList))
                {
                    ErrorMessage = (string)HttpContext.GetGlobalResourceObject("VelnoVo", "ManagePeople_UserAlreadyAdded", System.Globalization.CultureInfo.CurrentCulture);
                }

                //Get the matching people based on search text
                List<PickerEntity> resultPeople = new List<PickerEntity>();
                string matchType = string.Empty;

                DataTable matches = PeopleManager.GetMatchingPeople(unresolvedText, out matchType);

                // Suggestions show the account name but keep the user name as the key, the same
                // column ValidateEntity stores as Key.
                foreach (DataRow row in matches.Rows)
                {
                    PickerEntity resultentity = new PickerEntity();
                    resultentity.DisplayText = row[Constants.PropertyNameAccountName].ToString();
                    resultentity.Key = row[Constants.PropertyNameUserName].ToString();
                    resultentity.IsResolved = true;
                    resultPeople.Add(resultentity);
                }
                return resultPeople.ToArray();
            }
            catch (Exception ex)
            {
                HandleException(ex);
                // A null result leaves the trace as the only record of the failure.
                return null;
            }
        }

        //Override validate entity method
        public override PickerEntity ValidateEntity(PickerEntity needsValidation)
        {
            try
            {
                //Call method to get the people matching the entered key.
                DataTable matches = PeopleManager.GetMatchingPeople(needsValidation.Key, out resultValue);

                // The out parameter has just overwritten resultValue, and ResolveErrorBySearch
                // reads it later for the same control.
                if (resultValue.Equals(Constants.PickerEntityMatch))
                {
                    // Process search result.  Look for a result whose account name or user name starts with the entered text.
                    if (matches != null)
                    {
                        //If user profile element are more than one,it then checks the string one by one to find a exact
                        //match to select 
                        if (matches.Rows.Count > 0)
                        {
                            bool codeFoundUsingFor = false;
                            for (int loop = 0; loop < matches.Rows.Count; loop++)
                            {
                                // Match account name and user name fields against search text string.
                                string compareText = needsValidation.Key.ToLowerInvariant();
                                DataRow resultRow = matches.Rows[loop];
                                // This is a case-insensitive prefix test on either column, and the
                                // first row that passes wins, so row order decides. For example,
                                // key "jo" with rows John then Joan resolves to John.
                                if (resultRow[Constants.PropertyNameAccountName].ToString().ToLowerInvariant().StartsWith(compareText) || resultRow[Constants.PropertyNameUserName].ToString().ToLowerInvariant().StartsWith(compareText))
                                {
                                    //Assign the Account name to display text of picker control
                                    needsValidation.DisplayText = matches.Rows[loop][Constants.PropertyNameAccountName].ToString();
                                    //Assign the user name to key of picker control
                                    needsValidation.Key = matches.Rows[loop][Constants.PropertyNameUserName].ToString();

                                    //Set IsResolved property as true
                                    needsValidation.IsResolved = true;

                                    codeFoundUsingFor = true;
                                    break;
                                }
                            }
                            //If the string value is found from the for loop then return the needValidation value from the results 
                            if (codeFoundUsingFor)
                            {
                                return needsValidation;
                            }
                            else
                            {
                                //Otherwise set IsResolved property of the picker entity false
                                needsValidation.IsResolved = false;
                                // No exact match, so load multiple matches to support partial entry.
                                foreach (DataRow row in matches.Rows)
                                {
                                    // No row starts with the key, so the entity stays unresolved
                                    // and every row is offered as an alternative, shown by user
                                    // name rather than account name.
                                    PickerEntity resultentity = new PickerEntity();
                                    resultentity.DisplayText = row[Constants.PropertyNameUserName].ToString();
                                    resultentity.Key = row[Constants.PropertyNameUserName].ToString();
                                    resultentity.IsResolved = true;
                                    needsValidation.MultipleMatches.Add(resultentity);
                                }
                            }

                        }

                    }
                }
                else if (resultValue.Equals(Constants.PickerEntityAddedinList))
                {
                    // A person already in the list is returned unresolved with blank display text.
                    needsValidation.DisplayText = string.Empty;
                    needsValidation.IsResolved = false;
                }
                else
                {
                    //Otherwise if the resultvalue is not found then set the IsResolved property to false
                    needsValidation.IsResolved = false;
                }

                // This is also reached when the status is a match but the table is null or empty;
                // the entity then comes back exactly as it arrived.
                return needsValidation;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                // Returns null instead of the entity when anything above throws, including when
                // needsValidation is null.
                return null;
            }
        }

        //Common exception handling method
        private static void HandleException(Exception ex)
        {
            TraceProvider.WriteTrace(ex, typeof(CustomEntityEditor));
        }
    }
}
