// Stand-in for SharePoint: the SharePoint web part base class over the real ASP.NET web part.
namespace Microsoft.SharePoint.WebPartPages
{
    using System.Web.UI;

    /// <summary>A SharePoint web part.</summary>
    public partial class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        /// <summary>Writes only the contents: Mono's WebPart.Direction, read by the panel's begin tag, is not implemented.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            this.RenderContents(writer);
        }
    }
}
