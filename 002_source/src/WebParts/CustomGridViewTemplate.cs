using System;
using System.Data;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BraleTo.SharePoint.PeopleDirectory.Common;

namespace BraleTo.SharePoint.PeopleDirectory.WebParts
{
    /// <summary>
    /// Item template of the picture and name columns of the list view. "Image" holds the profile picture
    /// (imgProfilePicture), "OPandName" the online presence (lblOPField) and the link to the user's My Site
    /// (hypMySiteLink), "OPandNameWithOutLink" the online presence and the name without a link.
    /// The RowDataBound handlers of the grids fill the online presence and the link.
    /// </summary>
    public class CustomGridViewTemplate : ITemplate
    {
        /// <summary>
        /// The display name of the column.
        /// </summary>
        private string _columnName;

        /// <summary>
        /// The template type: Image, OPandName or OPandNameWithOutLink.
        /// </summary>
        private string _templateType;

        /// <summary>
        /// The width of the picture, in pixels.
        /// </summary>
        private int _imageWidth;

        /// <summary>
        /// The height of the picture, in pixels.
        /// </summary>
        private int _imageHeight;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomGridViewTemplate"/> class.
        /// </summary>
        /// <param name="columnName">The display name of the column.</param>
        /// <param name="templateType">The template type: Image, OPandName or OPandNameWithOutLink.</param>
        public CustomGridViewTemplate(string columnName, string templateType)
            : this(columnName, templateType, Constants.DefaultImageWidth, Constants.DefaultImageWidth)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomGridViewTemplate"/> class.
        /// </summary>
        /// <param name="columnName">The display name of the column.</param>
        /// <param name="templateType">The template type: Image, OPandName or OPandNameWithOutLink.</param>
        /// <param name="imageWidth">The width of the picture, in pixels.</param>
        /// <param name="imageHeight">The height of the picture, in pixels.</param>
        public CustomGridViewTemplate(string columnName, string templateType, int imageWidth, int imageHeight)
        {
            this._columnName = columnName;
            this._templateType = templateType;
            this._imageWidth = imageWidth;
            this._imageHeight = imageHeight;
        }

        /// <summary>
        /// Adds the controls of the template to the grid cell.
        /// </summary>
        /// <param name="container">The grid cell.</param>
        public void InstantiateIn(Control container)
        {
            // Matching is exact and case-sensitive; any other type string adds nothing, leaving
            // the cell empty.
            switch (this._templateType)
            {
                case "Image":
                    Image imgProfilePicture = new Image();
                    imgProfilePicture.ID = "imgProfilePicture";
                    imgProfilePicture.AlternateText = this._columnName;
                    imgProfilePicture.Width = Unit.Pixel(this._imageWidth);
                    imgProfilePicture.Height = Unit.Pixel(this._imageHeight);
                    // The URL can only be read once the row's data item is bound, hence the
                    // handler.
                    imgProfilePicture.DataBinding += new EventHandler(this.ImgProfilePicture_DataBinding);
                    container.Controls.Add(imgProfilePicture);
                    break;

                case "OPandName":
                    Label lblOPField = new Label();
                    lblOPField.ID = "lblOPField";
                    container.Controls.Add(lblOPField);

                    HyperLink hypMySiteLink = new HyperLink();
                    hypMySiteLink.ID = "hypMySiteLink";
                    container.Controls.Add(hypMySiteLink);
                    break;

                case "OPandNameWithOutLink":
                    Label lblOPFieldWithOutLink = new Label();
                    // Same ID as in "OPandName", so one FindControl("lblOPField") in the row
                    // handlers finds the presence label under either template.
                    lblOPFieldWithOutLink.ID = "lblOPField";
                    container.Controls.Add(lblOPFieldWithOutLink);

                    Label lblName = new Label();
                    lblName.ID = "lblName";
                    lblName.DataBinding += new EventHandler(this.LblName_DataBinding);
                    container.Controls.Add(lblName);
                    break;
            }
        }

        /// <summary>
        /// Sets the picture URL of the row.
        /// </summary>
        /// <param name="sender">The picture.</param>
        /// <param name="e">The event arguments.</param>
        private void ImgProfilePicture_DataBinding(object sender, EventArgs e)
        {
            Image imgProfilePicture = (Image)sender;
            string pictureUrl = GetRowValue(imgProfilePicture, Constants.PropertyNamePictureUrl);
            // Without a picture the Image keeps no ImageUrl rather than getting an empty one.
            if (!string.IsNullOrEmpty(pictureUrl))
            {
                imgProfilePicture.ImageUrl = pictureUrl;
            }
        }

        /// <summary>
        /// Sets the name of the row.
        /// </summary>
        /// <param name="sender">The name label.</param>
        /// <param name="e">The event arguments.</param>
        private void LblName_DataBinding(object sender, EventArgs e)
        {
            Label lblName = (Label)sender;
            string name = GetRowValue(lblName, Constants.PropertyNamePreferredName);
            // A missing or empty first column falls back to the second; since missing columns read
            // as empty, whichever of the two the table carries is shown.
            if (string.IsNullOrEmpty(name))
            {
                name = GetRowValue(lblName, Constants.PropertyNamePreferredNameListData);
            }

            // Label.Text is written to the page unencoded, so the name is HTML-encoded here; an
            // empty name gives an empty label.
            lblName.Text = HttpUtility.HtmlEncode(name);
        }

        /// <summary>
        /// Reads a column of the data row the control is bound to.
        /// </summary>
        /// <param name="control">The control in the grid row.</param>
        /// <param name="columnName">The column name.</param>
        /// <returns>The column value, or an empty string when the row has no such column.</returns>
        private static string GetRowValue(Control control, string columnName)
        {
            // Template controls have the grid row as naming container, and the row exposes the
            // bound item through IDataItemContainer; outside a bound row the lookup yields null.
            IDataItemContainer row = control.NamingContainer as IDataItemContainer;
            DataRowView rowView = row == null ? null : row.DataItem as DataRowView;
            // A row that is not a DataRowView, or a table without the column, yields an empty
            // string instead of the exception the DataRowView indexer throws for an unknown
            // column.
            if (rowView == null || !rowView.DataView.Table.Columns.Contains(columnName))
            {
                return string.Empty;
            }

            // Convert.ToString turns DBNull into an empty string, and the invariant culture keeps
            // numbers and dates independent of the request culture.
            return Convert.ToString(rowView[columnName], CultureInfo.InvariantCulture);
        }
    }
}
