// Stand-in for SharePoint: the context of a request (its site collection and web, found from the request URL)
// and the current login.
namespace Microsoft.SharePoint
{
    using System;
    using System.Linq;
    using System.Web;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;

    /// <summary>The site collection and web of the current request.</summary>
    public sealed class SPContext
    {
        /// <summary>The environment variable naming the current login (read when CurrentLogin is not set; seen by every AppDomain).</summary>
        public const string UserVariable = "PEOPLEDIRECTORY_USER";

        private const string ItemKey = "Microsoft.SharePoint.SPContext";

        private SPContext(SPWeb web)
        {
            this.Web = web;
            this.Site = web.Site;
        }

        /// <summary>
        /// The login of the current user, set by the host (for this AppDomain). When null, the environment variable
        /// PEOPLEDIRECTORY_USER is used, and when that is unset the farm's defaultUser. An empty login is anonymous.
        /// </summary>
        public static string CurrentLogin { get; set; }

        /// <summary>The context of the current request; null when there is no HttpContext.</summary>
        public static SPContext Current
        {
            get { return HttpContext.Current == null ? null : GetContext(HttpContext.Current); }
        }

        /// <summary>The site collection.</summary>
        public SPSite Site { get; private set; }

        /// <summary>The web.</summary>
        public SPWeb Web { get; private set; }

        /// <summary>The login in effect: CurrentLogin, else PEOPLEDIRECTORY_USER, else the farm's defaultUser.</summary>
        internal static string CurrentLoginOrDefault
        {
            get
            {
                return CurrentLogin
                    ?? Environment.GetEnvironmentVariable(UserVariable)
                    ?? (string)FarmStore.Root.Attribute("defaultUser");
            }
        }

        /// <summary>A context for a web.</summary>
        public static SPContext GetContext(SPWeb web)
        {
            return new SPContext(web);
        }

        /// <summary>
        /// The context of a request, kept for the request: its site collection (as new SPSite(url) finds it), and that site
        /// collection's web with the longest server-relative URL the path starts with (the root web when none); the
        /// part of the path from a segment starting with '_' (_layouts, _vti_bin, _catalogs) belongs to the web before it.
        /// </summary>
        public static SPContext GetContext(HttpContext context)
        {
            SPContext current = context.Items[ItemKey] as SPContext;
            if (current == null)
            {
                Uri url = context.Request.Url;
                string path = Uri.UnescapeDataString(url.AbsolutePath);
                current = new SPContext(FindWeb(new SPSite(url.AbsoluteUri).AsCurrentUser(), path));
                context.Items[ItemKey] = current;
            }

            return current;
        }

        private static bool IsUnder(string path, string prefix)
        {
            prefix = "/" + prefix.Trim('/');
            return prefix == "/" || string.Equals(path.TrimEnd('/'), prefix, StringComparison.OrdinalIgnoreCase) || path.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase);
        }

        private static SPWeb FindWeb(SPSite site, string path)
        {
            string[] segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            int reserved = Array.FindIndex(segments, s => s.StartsWith("_", StringComparison.Ordinal));
            string webPath = "/" + string.Join("/", reserved < 0 ? segments : segments.Take(reserved));
            XElement best = null;
            int bestLength = -1;
            foreach (XElement web in site.Element.Elements("Web"))
            {
                string url = "/" + ((string)web.Attribute("url")).Trim('/');
                if (IsUnder(webPath, url) && url.Length > bestLength)
                {
                    best = web;
                    bestLength = url.Length;
                }
            }

            return best == null ? site.RootWeb : new SPWeb(site, best);
        }
    }
}
