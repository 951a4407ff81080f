// Stand-in for SharePoint: SharePoint's bound field, a BoundField whose cell holds a Label.
namespace Microsoft.SharePoint.WebControls
{
    using System;
    using System.Web.UI.WebControls;

    /// <summary>
    /// A bound field whose read-only cells hold a <see cref="Label"/> with the (HTML-encoded) value, so that
    /// code reads the value back with <c>(Label)row.Cells[i].Controls[0]</c>, also on a postback that does not bind again.
    /// </summary>
    public class SPBoundField : BoundField
    {
        /// <summary>Read-only data cells get a label bound to the field's value; other cells are made as BoundField makes them.</summary>
        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            if (cellType != DataControlCellType.DataCell || this.IsEditing(rowState))
            {
                base.InitializeCell(cell, cellType, rowState, rowIndex);
                return;
            }

            // BoundField.InitializeCell would also bind the cell's text, which replaces the label (Mono)
            this.InitializeDataCell(cell, rowState);
        }

        /// <summary>Puts a label bound to the field's value in read-only cells; edit and insert cells stay as BoundField makes them.</summary>
        protected override void InitializeDataCell(DataControlFieldCell cell, DataControlRowState rowState)
        {
            if (this.IsEditing(rowState))
            {
                base.InitializeDataCell(cell, rowState);
                return;
            }

            Label label = new Label();
            if (this.Visible && !string.IsNullOrEmpty(this.DataField))
            {
                label.DataBinding += this.OnLabelDataBinding;
            }

            cell.Controls.Add(label);
        }

        /// <summary>Creates a copy of the field (used by the grid view to copy its columns).</summary>
        protected override DataControlField CreateField()
        {
            return new SPBoundField();
        }

        private bool IsEditing(DataControlRowState rowState)
        {
            return (rowState & (DataControlRowState.Edit | DataControlRowState.Insert)) != 0 && !this.ReadOnly;
        }

        private void OnLabelDataBinding(object sender, EventArgs e)
        {
            Label label = (Label)sender;
            label.Text = this.FormatDataValue(this.GetValue(label.NamingContainer), this.HtmlEncode);
        }
    }
}
