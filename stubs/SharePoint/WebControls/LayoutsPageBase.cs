// Stand-in for SharePoint: the base class of the _layouts application pages.
namespace Microsoft.SharePoint.WebControls
{
    using System.Web.UI;

    /// <summary>
    /// A _layouts page: a plain ASP.NET page that knows the current site and web. The page's .aspx names its
    /// master page (~/_layouts/application.master) itself.
    /// </summary>
    public class LayoutsPageBase : Page
    {
        /// <summary>The current web (SPContext.Current.Web).</summary>
        public SPWeb Web
        {
            get { return SPContext.Current.Web; }
        }

        /// <summary>The current site collection (SPContext.Current.Site; hides the component site of Control.Site).</summary>
        public new SPSite Site
        {
            get { return SPContext.Current.Site; }
        }

        /// <summary>Whether only a site collection administrator may open the page; the stand-in does not enforce it.</summary>
        protected virtual bool RequireSiteAdministrator
        {
            get { return false; }
        }
    }
}
