/*
 * Renders people search results as a print-ready page and asks the browser to print it. Page_Load
 * rebuilds the search view and search parameters from the query string. It then either binds a
 * list-view grid or runs the search XML through the view's XSLT into a card-view block. The grid
 * path registers GrvPrintPeople_RowDataBound, which relies on fields Page_Load fills first: the
 * current view, the work email column index and the flag saying that column exists. Failures are
 * written to the trace rather than shown, so a failed search still produces a page, just without
 * results.
 */
namespace BraleTo.SharePoint.PeopleDirectory
{
    using BraleTo.SharePoint.Diagnostics;
    using BraleTo.SharePoint.PeopleDirectory.Common;
    using BraleTo.SharePoint.PeopleDirectory.WebParts;
    using Microsoft.SharePoint.WebControls;
    using System;
    using System.Collections.Specialized;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Xml.Xsl;

    /// <summary>
    /// Customized Print People Page
    /// </summary>
    public class CcPrintPeople : Page
    {
        /// <summary>
        /// Field currentView as x type <see cref="SearchView"/>
        /// </summary>
        private SearchView _currentView;

        /// <summary>
        /// Field searchInfo as x type <see cref="SearchInfo"/>
        /// </summary>
        private SearchInfo _searchInfo;

        /// <summary>
        /// Field receiver as x type <see cref="SearchProcessor"/>
        /// </summary>
        private SearchProcessor _receiver;

        /// <summary>
        /// Field displayFields as x type <see cref="FieldCollection"/>
        /// </summary>
        private FieldCollection displayFields;

        /// <summary>
        /// Field _workEmailColumnID as x type Int.
        /// </summary>
        private int _workEmailColumnID = -1;

        /// <summary>
        /// Field _isWorkEmailPresent as x type Boolean
        /// </summary>
        private bool _isWorkEmailPresent;

        /// <summary>
        /// Field _strOnlinePresenceImage as x type string
        /// to define a string variable that includes link for online presence image.
        /// </summary>
        private string _strOnlinePresenceImage = "/_layouts/images/imnhdr.gif";

        /// <summary>
        /// The page head.
        /// </summary>
        protected HtmlHead Head1;

        /// <summary>
        /// The page form.
        /// </summary>
        protected HtmlForm form1;

        /// <summary>
        /// The print button.
        /// </summary>
        protected Button btnprint;

        /// <summary>
        /// The grid for the list view.
        /// </summary>
        protected SPGridView grvPrintPeople;

        /// <summary>
        /// The container for the card view.
        /// </summary>
        protected HtmlGenericControl divCardView;

        /// <summary>
        /// Method Page_Load as meta data attribute type <see cref="Microsoft.SharePoint.Security.SharePointPermission"/>
        /// </summary>
        /// <param name="sender">Event Sender as <see cref="Object"/></param>
        /// <param name="e">Arguments as <see cref="System.EventArgs"/></param>
        [Microsoft.SharePoint.Security.SharePointPermission(System.Security.Permissions.SecurityAction.InheritanceDemand, ObjectModel = true)]
        [Microsoft.SharePoint.Security.SharePointPermission(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
        protected void Page_Load(object sender, EventArgs e)
        {
            // Any failure while building the page is caught here and traced, so the user gets a
            // page, possibly empty, instead of an error.
            try
            {
                this.grvPrintPeople.Attributes.Add("style", "font-family:verdana,arial,helvetica,sans-serif;font-size:9pt;");
                this.grvPrintPeople.AlternatingRowStyle.BackColor = ColorTranslator.FromHtml("#f9f9f9");
                this.grvPrintPeople.CellPadding = 3;
                this.grvPrintPeople.HeaderStyle.ForeColor = ColorTranslator.FromHtml("#3966bf");

                // Nothing is searched or printed unless the request carries a search key or a
                // start record; a bare request renders an empty page with no print prompt.
                if (this.Page.Request.QueryString[Constants.QsSearchKey] != null ||
                    this.Page.Request.QueryString[Constants.QsStartRecord] != null)
                {
                    // Every key except the print option (compared case-insensitively) is copied
                    // with its value, so the view and search info are parsed only from the
                    // search's own parameters.
                    NameValueCollection queryString = this.Page.Request.QueryString;
                    NameValueCollection queryStringNew = new NameValueCollection();
                    for (int i = 0; i < queryString.Count; i++)
                    {
                        if (queryString.AllKeys[i].ToLowerInvariant() !=
                            Constants.PrintOption.ToLowerInvariant())
                        {
                            queryStringNew.Add(queryString.AllKeys[i], queryString[queryString.AllKeys[i]]);
                        }
                    }

                    // get the current view, will be from the source passed from the listing
                    this._currentView = SearchView.Parse(queryStringNew);
                    // Presence icons are switched off for printing; the RowDataBound handler
                    // checks this flag before building presence markup.
                    this._currentView.ShowOnlinePresence = false;
                    this.displayFields = this._currentView.DisplayFields;

                    // get the search info, current view and the underlying view may differ for the initial request
                    // in this case, the current view is the fallback view, while the underlying view was used as the base to create that request
                    if (this._currentView != null)
                    {
                        this._searchInfo = SearchInfo.Parse(queryStringNew, this._currentView);
                    }

                    // The scope is forced to the people scope whatever the query string carried.
                    this._searchInfo.Scope = Constants.PeopleScope;

                    // Print option 3 keeps the incoming start record and page size, so only the
                    // requested page prints; any other value, including a missing one, prints from
                    // record 1 with a page size fixed by the view type.
                    if (queryString[Constants.PrintOption] != "3")
                    {
                        // reset the start row to 1 even on paged requests
                        this._searchInfo.StartRecord = 1;

                        // List view takes the search row limit and card view the card-view print
                        // limit as its page size.
                        if (this._currentView.ViewType == SearchResultViewType.ListView)
                        {
                            this._searchInfo.PageSize = Constants.SearchRowLimit;
                        }
                        else
                        {
                            this._searchInfo.PageSize = Constants.CardViewPrintLimit;
                        }
                    }

                    // create the processor instance, the properties are targeted using indexes, 
                    // so it will work for all conditions
                    this._receiver = new SearchProcessor(this._searchInfo);
                    // List view binds results to the grid, card view hides the grid and renders
                    // XSLT output, and any other view type adds no content but still gets the
                    // print script.
                    if (this._currentView.ViewType == SearchResultViewType.ListView)
                    {
                        // The handler is attached before DataBind so it runs for the header and
                        // for each data row as the grid creates them.
                        this.grvPrintPeople.RowDataBound += this.GrvPrintPeople_RowDataBound;

                        TemplateField imageTemplate;

                        // The picture column, when shown, is column 0, so the work email index
                        // moves from -1 to 0 to account for it.
                        if (this._currentView.ShowMySiteImage)
                        {
                            imageTemplate = new TemplateField();
                            imageTemplate.ItemTemplate = new CustomGridViewTemplate(
                                Constants.PropertyDisplayNamePicture,
                                "Image",
                                this._currentView.ImageDimension,
                                this._currentView.ImageDimension);
                            imageTemplate.HeaderText = Constants.PropertyDisplayNamePicture;
                            imageTemplate.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
                            imageTemplate.HeaderStyle.Wrap = false;
                            imageTemplate.HeaderStyle.ForeColor = ColorTranslator.FromHtml("#3966bf");
                            this.grvPrintPeople.Columns.Add(imageTemplate);
                            this._workEmailColumnID++;
                        }

                        StringBuilder sbDispFlds = new StringBuilder();

                        //Added for Preffered Name, this is the Default Display name
                        sbDispFlds.Append(",").Append(Constants.PropertyNamePreferredName).Append(",");
                        // Each display field except the URL field becomes a bound column, and the
                        // work email index advances with each column up to and including the work
                        // email one, then stops. With a picture column and fields Name, Title,
                        // WorkEmail, Phone: -1 becomes 0 for the picture, then 1, 2, 3, and stays
                        // 3 for Phone, which is the work email column's position.
                        foreach (Field field in this.displayFields)
                        {
                            if (string.Compare(field.Name, Constants.PropertyNameUrl,
                                               StringComparison.OrdinalIgnoreCase) != 0)
                            {
                                sbDispFlds.Append(field.Name).Append(",");
                                BoundField colBoundField = new BoundField();
                                colBoundField.DataField = field.Name;
                                // Multivalued fields and fields in the default sort exclusion list
                                // get no sort expression, so their headers cannot sort.
                                if (!(field.IsMultivalued ||
                                      Constants.DefaultSortExcludeFields.Contains(field.Name)))
                                {
                                    colBoundField.SortExpression = field.Name;
                                }

                                colBoundField.HeaderText = field.DisplayName;
                                colBoundField.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
                                colBoundField.HeaderStyle.Wrap = false;
                                colBoundField.HeaderStyle.ForeColor = ColorTranslator.FromHtml("#3966bf");
                                this.grvPrintPeople.Columns.Add(colBoundField);
                                colBoundField.ItemStyle.Wrap = false;
                                // The increment comes before the name check so the work email
                                // column counts itself; after the flag is set no later column
                                // moves the index.
                                if (!this._isWorkEmailPresent)
                                {
                                    this._workEmailColumnID++;
                                }

                                if (string.Compare(field.Name, Constants.PropertyNameWorkEmail,
                                                   StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    this._isWorkEmailPresent = true;
                                }
                            }
                        }

                        // A failed search is traced and leaves the grid unbound, but the print
                        // script below is still registered.
                        try
                        {
                            this._receiver.Search();
                            this.grvPrintPeople.DataSource = this._receiver.SearchResult;
                            this.grvPrintPeople.DataBind();
                        }
                        catch (Exception ex)
                        {
                            TraceProvider.WriteTrace(ex, this.GetType());
                        }
                    }
                    else if (this._currentView.ViewType == SearchResultViewType.CardView)
                    {
                        // get a long, tab-separated string with results
                        this.grvPrintPeople.Visible = false;
                        Literal ltl = new Literal();
                        using (StringWriter xmlString = new StringWriter())
                        {
                            try
                            {
                                // The search writes its results as XML into the writer; an empty
                                // result skips the transform and leaves the literal blank.
                                this._receiver.Search(xmlString);
                                string xml = xmlString.ToString();
                                if (!string.IsNullOrEmpty(xml))
                                {
                                    // The current view supplies both the XSLT argument list and
                                    // the style sheet that turn the result XML into HTML.
                                    XsltArgumentList xslArgs = XsltTransformation.CreateXsltArgumentList(
                                        this._currentView);

                                    ltl.Text = XsltTransformation.GetTransformedHtml(
                                        xml,
                                        this._currentView.Xslt,
                                        xslArgs);
                                }
                            }
                            catch (Exception ex)
                            {
                                TraceProvider.WriteTrace(ex, this.GetType());
                            }
                            finally
                            {
                                if (xmlString != null)
                                {
                                    xmlString.Dispose();
                                }
                            }
                        }

                        // The literal is added whether or not the search and transform succeeded,
                        // so a failure leaves an empty card area.
                        this.divCardView.Controls.Add(ltl);
                    }

                    // The startup script calls window.print when the browser loads the page, in
                    // both the list and card paths.
                    this.Page.ClientScript.RegisterStartupScript(
                        this.GetType(),
                        "Print",
                        "<script type=\"text/JavaScript\"> window.print();</script>");
                }
            }
            catch (Exception ex)
            {
                TraceProvider.WriteTrace(ex, this.GetType());
            }
        }

        /// <summary>
        /// Handled RowDataBound event
        /// </summary>
        /// <param name="sender">Event sender as object</param>
        /// <param name="e">GridViewRowEventArgs as type <see cref="System.Web.UI.WebControls.GridViewRowEventArgs"/></param>
        private void GrvPrintPeople_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // Runs once for each row the grid creates; a failure on one row is traced and the rest
            // of that row's changes are skipped.
            try
            {
                // The header row's CSS class is cleared, leaving the inline header styles set on
                // the grid and columns.
                if (e.Row.RowType == DataControlRowType.Header)
                {
                    e.Row.CssClass = string.Empty;
                }

                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // Presence markup is built only when the view asks for it and the row holds a
                    // control named lblOPField.
                    if (this._currentView.ShowOnlinePresence && e.Row.FindControl("lblOPField") != null)
                    {
                        Label lblOPField = (Label)e.Row.FindControl("lblOPField");
                        if (lblOPField != null)
                        {
                            DataRowView currentRow = (DataRowView)e.Row.DataItem;

                            // The row index makes the span and image ids unique: for row 0 they
                            // become 0_imSpan and 0_im,type=smtp, and the work email fills both
                            // the sip attribute and the IMNRC call.
                            if (currentRow[Constants.PropertyNameWorkEmail] != null)
                            {
                                int rowindex = e.Row.RowIndex;
                                string rowid = rowindex.ToString();
                                string paraWorkEmail = currentRow[Constants.PropertyNameWorkEmail].ToString();

                                // online presence
                                string strOnlinePresence = "<SPAN id=\"" + rowid +
                                                           "_imSpan\" style=\"width:16 align:left; \"><img border=\"0\" height=12 width=12 src=\"" +
                                                           this._strOnlinePresenceImage + "\" sip=\"" + paraWorkEmail +
                                                           "\" onload=\"IMNRC('" + paraWorkEmail +
                                                           "')\" name=\"imnmark\" ShowOfflinePawn=1 id=\"" + rowid +
                                                           "_im,type=smtp\"></SPAN>";
                                lblOPField.Text = strOnlinePresence;
                            }

                            // The nowrap attribute keeps the presence cell's content on one line.
                            TableCell parent = lblOPField.Parent as TableCell;
                            if (parent != null)
                            {
                                parent.Attributes.Add("nowrap", string.Empty);
                            }
                        }
                    }

                    // this is a hack as the picture size cannot be set from properties but is returned
                    if (e.Row.FindControl("imgProfilePicture") != null)
                    {
                        // Both sides are set to ImageDimension, giving a square picture of that
                        // many pixels.
                        System.Web.UI.WebControls.Image imgProfilePicture = (System.Web.UI.WebControls.Image)e.Row.FindControl("imgProfilePicture");
                        if (imgProfilePicture != null)
                        {
                            imgProfilePicture.Width = Unit.Pixel(this._currentView.ImageDimension);
                            imgProfilePicture.Height = Unit.Pixel(this._currentView.ImageDimension);
                        }
                    }

                    // The cell is rewritten only if Page_Load found a work email column and its
                    // index lies within this row's cells; the trimmed text becomes the mailto
                    // address and the untrimmed text the link label.
                    if (this._isWorkEmailPresent &&
                        this._workEmailColumnID < e.Row.Cells.Count)
                    {
                        e.Row.Cells[this._workEmailColumnID].Text = "<a href=\"mailto:" +
                                                                    e.Row.Cells[this._workEmailColumnID].Text.Trim() +
                                                                    "\" >" + e.Row.Cells[this._workEmailColumnID].Text +
                                                                    "</a>";
                    }
                }
            }
            catch (Exception ex)
            {
                TraceProvider.WriteTrace(ex, this.GetType());
            }
        }
    }
}
