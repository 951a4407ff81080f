// Stand-in for SharePoint: a toolbar, a row of controls.
namespace Microsoft.SharePoint.WebControls
{
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>A toolbar: its child controls (also those declared inside its tag) side by side in one table row.</summary>
    [ParseChildren(false)]
    [PersistChildren(true)]
    public class ToolBar : WebControl, INamingContainer
    {
        /// <summary>Creates the toolbar.</summary>
        public ToolBar()
        {
            this.CssClass = "ms-menutoolbar";
        }

        /// <summary>Writes one table row with a cell per child control.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<table class=\"" + this.CssClass + "\" id=\"" + this.ClientID + "\" cellpadding=\"0\" cellspacing=\"0\"><tr>");
            foreach (Control child in this.Controls)
            {
                writer.Write("<td class=\"ms-toolbar\">");
                child.RenderControl(writer);
                writer.Write("</td>");
            }

            writer.Write("</tr></table>");
        }
    }
}
