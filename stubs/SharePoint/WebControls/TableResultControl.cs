// Stand-in for SharePoint: the result table of a picker dialog.
namespace Microsoft.SharePoint.WebControls
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Globalization;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// The results of a <see cref="PickerDialog"/> as a table: a header of <see cref="ColumnDisplayNames"/> (widths
    /// <see cref="ColumnWidths"/>) and, per result row (at most <see cref="PageSize"/> when it is above 0), the values of
    /// <see cref="ColumnNames"/>. A click on a row adds the row's entity key (the query control's GetEntity) to the dialog's editor.
    /// </summary>
    public class TableResultControl : WebControl
    {
        private readonly ArrayList columnDisplayNames = new ArrayList();
        private readonly ArrayList columnNames = new ArrayList();
        private readonly ArrayList columnWidths = new ArrayList();

        /// <summary>Creates the result control.</summary>
        public TableResultControl()
        {
            this.PageSize = 100;
        }

        /// <summary>The column headers.</summary>
        public ArrayList ColumnDisplayNames
        {
            get { return this.columnDisplayNames; }
        }

        /// <summary>The result columns shown.</summary>
        public ArrayList ColumnNames
        {
            get { return this.columnNames; }
        }

        /// <summary>The column widths (e.g. "50%").</summary>
        public ArrayList ColumnWidths
        {
            get { return this.columnWidths; }
        }

        /// <summary>The most rows shown (0 or less: all).</summary>
        public int PageSize { get; set; }

        /// <summary>The dialog this control belongs to (set by the dialog).</summary>
        public PickerDialog PickerDialog { get; internal set; }

        /// <summary>Writes the table of the dialog's results (nothing before a query, a message when none).</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            DataTable results = this.PickerDialog == null ? null : this.PickerDialog.Results;
            if (results == null)
            {
                return;
            }

            if (results.Rows.Count == 0)
            {
                writer.Write("<div class=\"ms-pickernoresults\" id=\"" + this.ClientID + "\">No results were found.</div>");
                return;
            }

            writer.Write("<table class=\"ms-pickerresulttable\" id=\"" + this.ClientID + "\" cellpadding=\"2\" cellspacing=\"0\" width=\"100%\"><tr>");
            for (int i = 0; i < this.columnNames.Count; i++)
            {
                string header = i < this.columnDisplayNames.Count ? Convert.ToString(this.columnDisplayNames[i], CultureInfo.InvariantCulture) : Convert.ToString(this.columnNames[i], CultureInfo.InvariantCulture);
                string width = i < this.columnWidths.Count ? " width=\"" + HttpUtility.HtmlAttributeEncode(Convert.ToString(this.columnWidths[i], CultureInfo.InvariantCulture)) + "\"" : string.Empty;
                writer.Write("<th class=\"ms-ph\" align=\"left\"" + width + ">" + HttpUtility.HtmlEncode(header) + "</th>");
            }

            writer.Write("</tr>");
            string editorId = this.PickerDialog.EditorControl.ClientID;
            string multi = this.PickerDialog.MultiSelect ? "true" : "false";
            int shown = 0;
            foreach (DataRow row in results.Rows)
            {
                if (this.PageSize > 0 && shown >= this.PageSize)
                {
                    break;
                }

                PickerEntity entity = this.PickerDialog.QueryControl.GetEntity(row);
                if (entity == null || string.IsNullOrEmpty(entity.Key))
                {
                    continue;
                }

                shown++;
                string click = "PickerDialog_Add(" + PickerDialog.JsString(editorId) + "," + PickerDialog.JsString(entity.Key) + "," + multi + ");";
                writer.Write("<tr class=\"ms-pickerresultrow\" style=\"cursor:pointer\" data-key=\"" + HttpUtility.HtmlAttributeEncode(entity.Key)
                    + "\" onclick=\"" + HttpUtility.HtmlAttributeEncode(click) + "\">");
                foreach (object column in this.columnNames)
                {
                    string name = Convert.ToString(column, CultureInfo.InvariantCulture);
                    string value = results.Columns.Contains(name) ? Convert.ToString(row[name], CultureInfo.InvariantCulture) : string.Empty;
                    writer.Write("<td class=\"ms-vb\">" + HttpUtility.HtmlEncode(value) + "</td>");
                }

                writer.Write("</tr>");
            }

            writer.Write("</table>");
        }
    }
}
