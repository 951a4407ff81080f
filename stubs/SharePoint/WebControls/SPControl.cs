// Stand-in for SharePoint: the base of SharePoint's controls, with the site and web of a request.
namespace Microsoft.SharePoint.WebControls
{
    using System.Web;
    using System.Web.UI;

    /// <summary>A SharePoint control; its static members answer the site and web of the current request.</summary>
    public class SPControl : Control
    {
        /// <summary>The web of the request (the stand-in's current web, SPContext.Current.Web).</summary>
        public static SPWeb GetContextWeb(HttpContext context)
        {
            return SPContext.Current.Web;
        }

        /// <summary>The site collection of the request (the stand-in's current site, SPContext.Current.Site).</summary>
        public static SPSite GetContextSite(HttpContext context)
        {
            return SPContext.Current.Site;
        }
    }
}
