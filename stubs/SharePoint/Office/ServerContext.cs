// Stand-in for SharePoint Server (Microsoft.Office.Server): the context the User Profile service is reached through.
namespace Microsoft.Office.Server
{
    using System;
    using Microsoft.SharePoint;

    /// <summary>The server context of a site; the farm has one profile store, so it only remembers the site.</summary>
    public sealed class ServerContext
    {
        private ServerContext(SPSite site)
        {
            Site = site;
        }

        internal SPSite Site { get; }

        /// <summary>The context of the given site.</summary>
        public static ServerContext GetContext(SPSite site)
        {
            if (site == null)
            {
                throw new ArgumentNullException(nameof(site));
            }

            return new ServerContext(site);
        }
    }
}
