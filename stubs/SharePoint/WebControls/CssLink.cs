// Stand-in for SharePoint: the page's style sheet links.
namespace Microsoft.SharePoint.WebControls
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.UI;

    /// <summary>
    /// Writes a &lt;link rel=stylesheet&gt; for <see cref="DefaultUrl"/> and one for each
    /// <see cref="CssRegistration"/> on the page (put it in the page head).
    /// </summary>
    public class CssLink : Control
    {
        private const string RegisteredKey = "Microsoft.SharePoint.WebControls.CssRegistration";

        /// <summary>Creates the link with SharePoint's core style sheet.</summary>
        public CssLink()
        {
            this.DefaultUrl = "/_layouts/1033/styles/Themable/corev4.css";
        }

        /// <summary>The main style sheet (empty for none).</summary>
        public string DefaultUrl { get; set; }

        /// <summary>The style sheets registered for the current request.</summary>
        internal static List<string> Registered(HttpContext context)
        {
            List<string> list = context.Items[RegisteredKey] as List<string>;
            if (list == null)
            {
                list = new List<string>();
                context.Items[RegisteredKey] = list;
            }

            return list;
        }

        /// <summary>Writes the links.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            List<string> urls = new List<string>();
            if (!string.IsNullOrEmpty(this.DefaultUrl))
            {
                urls.Add(this.DefaultUrl);
            }

            if (this.Context != null)
            {
                foreach (string url in Registered(this.Context))
                {
                    if (!urls.Contains(url))
                    {
                        urls.Add(url);
                    }
                }
            }

            foreach (string url in urls)
            {
                writer.Write("<link rel=\"stylesheet\" type=\"text/css\" href=\"" + HttpUtility.HtmlAttributeEncode(url) + "\" />");
            }
        }
    }

    /// <summary>Registers the style sheet <see cref="Name"/> (under /_layouts/1033/styles/ unless absolute) for the page's <see cref="CssLink"/>.</summary>
    public class CssRegistration : Control
    {
        /// <summary>The style sheet.</summary>
        public string Name { get; set; }

        /// <summary>Registers the style sheet before the page renders.</summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (!string.IsNullOrEmpty(this.Name) && this.Context != null)
            {
                string url = this.Name.StartsWith("/", StringComparison.Ordinal) || this.Name.Contains("://")
                    ? this.Name
                    : "/_layouts/1033/styles/" + this.Name;
                CssLink.Registered(this.Context).Add(url);
            }
        }
    }
}
