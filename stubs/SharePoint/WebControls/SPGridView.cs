// Stand-in for SharePoint: SharePoint's grid view, a plain ASP.NET GridView.
namespace Microsoft.SharePoint.WebControls
{
    using System.Web.UI.WebControls;

    /// <summary>
    /// SharePoint's grid view: an ASP.NET GridView with SharePoint's list look and the filter settings the product
    /// sets. The column filter menu is not drawn: the filter settings are kept, not applied.
    /// </summary>
    public class SPGridView : GridView
    {
        /// <summary>Creates the grid view with SharePoint's list look.</summary>
        public SPGridView()
        {
            this.CssClass = "ms-listviewtable";
            this.GridLines = GridLines.None;
            this.HeaderStyle.CssClass = "ms-viewheadertr";
            this.AlternatingRowStyle.CssClass = "ms-alternating";
        }

        /// <summary>Whether the column headers offer a filter menu (kept, not drawn).</summary>
        public bool AllowFiltering { get; set; }

        /// <summary>The comma-separated data fields that can be filtered on (kept, not applied).</summary>
        public string FilterDataFields { get; set; }

        /// <summary>The data source property a filter is written to (kept, not applied).</summary>
        public string FilteredDataSourcePropertyName { get; set; }

        /// <summary>The format of a filter written to the data source (kept, not applied).</summary>
        public string FilteredDataSourcePropertyFormat { get; set; }
    }
}
