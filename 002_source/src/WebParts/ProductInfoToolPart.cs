using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using BraleTo.SharePoint.PeopleDirectory.Common;
using System.Web.UI.HtmlControls;


namespace BraleTo.SharePoint.PeopleDirectory.WebParts
{
    /// <summary>
    /// This class defines the tool part that shows the product information.
    /// </summary>
    ///
    public class ProductInfoToolPart : ToolPart
    {

        #region Private Variables

        private TableRow row;        
        private TableCell cell;       
        private Panel pnlDottedLine;
        
        #endregion        

     
        #region Overridden Methods

       

        /// <summary>
        /// This method is overridden to set the title of the tool part
        /// shown on the property pane.
        /// </summary>
        protected override void CreateChildControls()
        {
            // A missing resource entry makes ToString throw, and that ends up in HandleException.
            try
            {
                //set the title of the tool part
                Title=HttpContext.GetGlobalResourceObject("VelnoVo","PeopleDirectory_ProductInformation",System.Globalization.CultureInfo.CurrentCulture).ToString();                
            }
            catch (Exception ex)
            {
                HandleException(ex);

            }
        }

        /// <summary>
        /// Nothing is written back to the web part, because this tool part only displays
        /// information.
        /// </summary>
        public override void ApplyChanges()
        {
        }

        protected override void OnPreRender(EventArgs e)
        {
            
        }

        /// <summary>
        /// This method is overridden to Render the tool panel
        /// content.
        /// </summary>
        /// <param name="output">
        /// data stream where the content to be rendered.
        /// </param>
        protected override void RenderToolPart(HtmlTextWriter output)
        {
            try
            {
                //This will build the html structure of the tool part
                Table tblToolPart = new Table();
                tblToolPart.BorderWidth = Unit.Pixel(0);
                tblToolPart.CellPadding = 2;
                tblToolPart.CellSpacing = 2;
                tblToolPart.Width = Unit.Percentage(100);

                row = new TableRow();
                cell = new TableCell();

                //Creat a hyperlink button
                HyperLink hyImage = new HyperLink();
                hyImage.Text = "http://store.example";
                hyImage.NavigateUrl="http://store.example";
                // A new window keeps the property pane open.
                hyImage.Target = "_blank";
                cell.Controls.Add(hyImage);
                row.Cells.Add(cell);
                
                tblToolPart.Rows.Add(row);

                pnlDottedLine = new Panel();
          

                //Panelo having layout
                Panel pnlLayoutHeading = new Panel();
                pnlLayoutHeading.CssClass = "UserSectionHead";

                Panel pnlLayout = new Panel();
                pnlLayout.CssClass = "UserSectionBody";               

               
                // Fresh instances are needed for the second row, since adding the first cell again
                // would move it out of the first row.
                row = new TableRow();
                cell = new TableCell();

                //Header Label
                Label lblLayout = new Label();
                lblLayout.Text = Constants.ProductName + " " +Constants.ProductVersion;
                cell.Controls.Add(lblLayout);
                row.Cells.Add(cell); 
                
                tblToolPart.Rows.Add(row);                
                // The table is rendered directly rather than added to Controls, so it is rebuilt
                // on every render and keeps no view state.
                tblToolPart.RenderControl(output);

            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
        #endregion

        #region Static Methods
        private static void HandleException(Exception ex)
        {
            // Every failure becomes a WebPartPageUserException with only the message, so the stack
            // trace and the inner exception are lost.
            throw new WebPartPageUserException(ex.Message);
        }

        #endregion
    }
}
