// Stand-in for SharePoint: links a script file of the _layouts folder into the page.
namespace Microsoft.SharePoint.WebControls
{
    using System;
    using System.Web;
    using System.Web.UI;

    /// <summary>A &lt;script src&gt; for the file <see cref="Name"/> under /_layouts/.</summary>
    public class ScriptLink : Control
    {
        /// <summary>The script file, relative to /_layouts/ (or an absolute path / URL).</summary>
        public string Name { get; set; }

        /// <summary>The script language (written as the script's type when it is not JavaScript).</summary>
        public string Language { get; set; }

        /// <summary>The URL of a script file name: as given when it is absolute, else under /_layouts/.</summary>
        public static string GetUrl(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            if (name.StartsWith("/", StringComparison.Ordinal) || name.Contains("://"))
            {
                return name;
            }

            return "/_layouts/" + name.TrimStart('~');
        }

        /// <summary>Links the script file into the page once (whatever <paramref name="localizable"/> says: no per-language folders).</summary>
        public static void Register(Page page, string name, bool localizable)
        {
            if (page == null)
            {
                throw new ArgumentNullException("page");
            }

            page.ClientScript.RegisterClientScriptInclude(typeof(ScriptLink), name, GetUrl(name));
        }

        /// <summary>Writes the &lt;script src&gt;.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (string.IsNullOrEmpty(this.Name))
            {
                return;
            }

            string type = string.IsNullOrEmpty(this.Language) || this.Language.IndexOf("javascript", StringComparison.OrdinalIgnoreCase) >= 0
                ? "text/javascript"
                : this.Language;
            writer.Write("<script type=\"" + HttpUtility.HtmlAttributeEncode(type) + "\" src=\"" + HttpUtility.HtmlAttributeEncode(GetUrl(this.Name)) + "\"></script>");
        }
    }
}
