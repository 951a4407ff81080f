// Stand-in for SharePoint: the search part of a picker dialog — a text box, a column list and Search.
namespace Microsoft.SharePoint.WebControls
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// The search part of a <see cref="PickerDialog"/>: a column list (<see cref="mColumnList"/>), a text box and a
    /// Search button that calls <see cref="IssueQuery"/>, which fills <see cref="PickerDialog"/>.Results.
    /// <see cref="GetEntity"/> turns a result row into the entity chosen.
    /// </summary>
    public abstract class SimpleQueryControl : WebControl, INamingContainer
    {
        /// <summary>The list of columns to search in (its value is IssueQuery's groupName).</summary>
        protected DropDownList mColumnList;

        /// <summary>The search text box.</summary>
        protected TextBox mQueryTextBox;

        /// <summary>The Search button.</summary>
        protected Button mSearchButton;

        /// <summary>Creates the query control.</summary>
        protected SimpleQueryControl()
        {
        }

        /// <summary>The dialog this control belongs to (set by the dialog).</summary>
        public PickerDialog PickerDialog { get; internal set; }

        /// <summary>The number of results of the last query, or -1 before any query.</summary>
        public int ResultCount { get; private set; } = -1;

        /// <summary>Runs the query for a search text (what Search does) and answers the number of results.</summary>
        public int ExecuteQuery(string search)
        {
            this.EnsureChildControls();
            string group = this.mColumnList.Visible ? this.mColumnList.SelectedValue : string.Empty;
            int pageSize = this.PickerDialog == null ? 0 : this.PickerDialog.ResultControl.PageSize;
            this.ResultCount = this.IssueQuery(search ?? string.Empty, group ?? string.Empty, 0, pageSize);
            return this.ResultCount;
        }

        /// <summary>The entity of a result row; the default uses the first column as key and text.</summary>
        public virtual PickerEntity GetEntity(DataRow dr)
        {
            if (dr == null || dr.Table.Columns.Count == 0)
            {
                return null;
            }

            string key = Convert.ToString(dr[0], System.Globalization.CultureInfo.InvariantCulture);
            return new PickerEntity { Key = key, DisplayText = key, IsResolved = true };
        }

        /// <summary>Queries for the search text and sets the dialog's Results; answers the number of results.</summary>
        protected abstract int IssueQuery(string search, string groupName, int pageIndex, int pageSize);

        /// <summary>Creates the column list (the result control's columns), the text box and the Search button.</summary>
        protected override void CreateChildControls()
        {
            this.Controls.Clear();
            this.mColumnList = new DropDownList { ID = "ColumnList" };
            if (this.PickerDialog != null)
            {
                TableResultControl results = this.PickerDialog.ResultControl;
                for (int i = 0; i < results.ColumnNames.Count; i++)
                {
                    string value = Convert.ToString(results.ColumnNames[i], System.Globalization.CultureInfo.InvariantCulture);
                    string text = i < results.ColumnDisplayNames.Count ? Convert.ToString(results.ColumnDisplayNames[i], System.Globalization.CultureInfo.InvariantCulture) : value;
                    this.mColumnList.Items.Add(new ListItem(text, value));
                }
            }

            this.mQueryTextBox = new TextBox { ID = "QueryText", CssClass = "ms-input" };
            this.mSearchButton = new Button { ID = "Search", Text = "Search", CausesValidation = false };
            this.mSearchButton.Click += this.OnSearchClick;
            this.Controls.Add(this.mColumnList);
            this.Controls.Add(this.mQueryTextBox);
            this.Controls.Add(this.mSearchButton);
        }

        /// <summary>Writes the column list (when visible), the text box, Search and, after a query, the number found.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            this.EnsureChildControls();
            writer.Write("<div id=\"" + this.ClientID + "\">");
            if (this.mColumnList.Visible)
            {
                this.mColumnList.RenderControl(writer);
                writer.Write(" ");
            }

            this.mQueryTextBox.RenderControl(writer);
            writer.Write(" ");
            this.mSearchButton.RenderControl(writer);
            if (this.ResultCount >= 0)
            {
                writer.Write(" <span class=\"ms-pickerresultcount\">" + this.ResultCount.ToString(System.Globalization.CultureInfo.InvariantCulture) + " found</span>");
            }

            writer.Write("</div>");
        }

        private void OnSearchClick(object sender, EventArgs e)
        {
            this.ExecuteQuery(this.mQueryTextBox.Text);
        }
    }
}
