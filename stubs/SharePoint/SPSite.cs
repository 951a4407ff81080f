// Stand-in for SharePoint: a site collection of the farm (a <Site> element of farm.xml).
namespace Microsoft.SharePoint
{
    using System;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;

    /// <summary>A site collection.</summary>
    public partial class SPSite : IDisposable
    {
        private readonly XElement element;
        private readonly string authority;

        internal SPSite(XElement element)
        {
            this.element = element;
        }

        /// <summary>Opens the site collection whose path is the longest prefix of this URL's, on the same host
        /// (any port: the example host serves the farm on a port of its own); its URLs keep the requested authority.</summary>
        public SPSite(string requestUrl)
            : this(FindByUrl(requestUrl))
        {
            this.authority = new Uri(requestUrl).GetLeftPart(UriPartial.Authority);
        }

        /// <summary>Opens the site collection with this id.</summary>
        public SPSite(Guid id)
            : this(FindById(id))
        {
        }

        internal XElement Element
        {
            get { return this.element; }
        }

        /// <summary>The site collection id.</summary>
        public Guid ID
        {
            get { return new Guid((string)this.element.Attribute("id")); }
        }

        /// <summary>The absolute URL, without a trailing slash.</summary>
        public string Url
        {
            get
            {
                string url = ((string)this.element.Attribute("url")).TrimEnd('/');
                return this.authority == null ? url : this.authority + new Uri(url).AbsolutePath.TrimEnd('/');
            }
        }

        /// <summary>The web application.</summary>
        public SPWebApplication WebApplication
        {
            get { return new SPWebApplication(this.element.Parent); }
        }

        /// <summary>The features activated on the site collection.</summary>
        public SPFeatureCollection Features
        {
            get { return new SPFeatureCollection(this); }
        }

        /// <summary>Whether changes on GET are allowed (kept, not enforced).</summary>
        public bool AllowUnsafeUpdates { get; set; }

        /// <summary>The top-level web.</summary>
        public SPWeb RootWeb
        {
            get { return this.OpenWeb(); }
        }

        /// <summary>Opens the top-level web.</summary>
        public SPWeb OpenWeb()
        {
            return new SPWeb(this, this.element.Elements("Web").First());
        }

        /// <summary>Opens the web with this server-relative URL.</summary>
        public SPWeb OpenWeb(string serverRelativeUrl)
        {
            string url = "/" + (serverRelativeUrl ?? string.Empty).Trim('/');
            XElement web = this.element.Elements("Web").FirstOrDefault(w => string.Equals("/" + ((string)w.Attribute("url")).Trim('/'), url, StringComparison.OrdinalIgnoreCase));
            if (web == null)
            {
                throw new System.IO.FileNotFoundException("There is no Web named \"" + url + "\".");
            }

            return new SPWeb(this, web);
        }

        /// <summary>A catalog list of the root web.</summary>
        public SPList GetCatalog(SPListTemplateType typeCatalog)
        {
            return this.RootWeb.EnsureList((int)typeCatalog);
        }

        /// <summary>Nothing to release.</summary>
        public void Dispose()
        {
        }

        private static XElement FindByUrl(string requestUrl)
        {
            Uri uri = new Uri(requestUrl);
            XElement best = null;
            foreach (XElement site in FarmStore.Root.Elements("WebApplication").Elements("Site"))
            {
                Uri siteUri = new Uri((string)site.Attribute("url"));
                if (string.Equals(Host(siteUri), Host(uri), StringComparison.OrdinalIgnoreCase)
                    && uri.AbsolutePath.StartsWith(siteUri.AbsolutePath.TrimEnd('/'), StringComparison.OrdinalIgnoreCase)
                    && (best == null || siteUri.AbsolutePath.Length > new Uri((string)best.Attribute("url")).AbsolutePath.Length))
                {
                    best = site;
                }
            }

            if (best == null)
            {
                throw new System.IO.FileNotFoundException("The site " + requestUrl + " could not be found in the Web application.");
            }

            return best;
        }

        private static string Host(Uri uri)
        {
            return uri.IsLoopback ? "localhost" : uri.Host;
        }

        private static XElement FindById(Guid id)
        {
            XElement site = FarmStore.Root.Elements("WebApplication").Elements("Site").FirstOrDefault(s => new Guid((string)s.Attribute("id")) == id);
            if (site == null)
            {
                throw new System.IO.FileNotFoundException("The site with the id " + id + " could not be found.");
            }

            return site;
        }
    }

    /// <summary>List template types.</summary>
    public enum SPListTemplateType
    {
        InvalidType = -1,
        GenericList = 100,
        DocumentLibrary = 101,
        WebPartCatalog = 113,
        UserInformation = 112
    }
}
