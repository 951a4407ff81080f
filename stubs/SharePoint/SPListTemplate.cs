// Stand-in for SharePoint: list templates (<ListTemplate name type title featureId> elements with <Field> children,
// provisioned by features into the root web), creating lists from them, and finding a list by URL.
namespace Microsoft.SharePoint
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;

    /// <summary>A list template.</summary>
    public class SPListTemplate
    {
        internal SPListTemplate(XElement element)
        {
            this.Element = element;
        }

        internal XElement Element { get; private set; }

        /// <summary>The display name (the template's DisplayName).</summary>
        public string Name
        {
            get { return (string)this.Element.Attribute("title") ?? this.InternalName; }
        }

        /// <summary>The internal name (the template's Name).</summary>
        public string InternalName
        {
            get { return (string)this.Element.Attribute("name"); }
        }

        /// <summary>The template type.</summary>
        public SPListTemplateType Type
        {
            get { return (SPListTemplateType)((int?)this.Element.Attribute("type") ?? (int)SPListTemplateType.GenericList); }
        }

        /// <summary>The feature that provisioned the template.</summary>
        public Guid FeatureId
        {
            get { return this.Element.Attribute("featureId") == null ? Guid.Empty : new Guid((string)this.Element.Attribute("featureId")); }
        }
    }

    /// <summary>The list templates available in a web.</summary>
    public class SPListTemplateCollection : IEnumerable<SPListTemplate>
    {
        private readonly List<SPListTemplate> templates;

        internal SPListTemplateCollection(IEnumerable<SPListTemplate> templates)
        {
            this.templates = templates.ToList();
        }

        /// <summary>The number of templates.</summary>
        public int Count
        {
            get { return this.templates.Count; }
        }

        /// <summary>Enumerates the templates.</summary>
        public IEnumerator<SPListTemplate> GetEnumerator()
        {
            return this.templates.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>Creating lists.</summary>
    public partial class SPListCollection
    {
        /// <summary>Creates a list from a list template of the web; returns its id.</summary>
        public Guid Add(string title, string description, SPListTemplate template)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }

            return this.Create(title, description, "Lists/" + title, (int)template.Type, template.FeatureId, template.Element.Elements("Field"));
        }

        /// <summary>
        /// Creates a list at a web-relative URL from the template of this type that the feature provisioned (a list
        /// with only a Title field when the feature provisioned none); returns its id.
        /// </summary>
        public Guid Add(string title, string description, string url, string featureId, int templateType, string docTemplateType)
        {
            Guid feature = string.IsNullOrEmpty(featureId) ? Guid.Empty : new Guid(featureId);
            SPListTemplate template = this.web.ListTemplates.FirstOrDefault(t => (int)t.Type == templateType && t.FeatureId == feature);
            IEnumerable<XElement> fields = template != null
                ? template.Element.Elements("Field")
                : new[] { new XElement("Field", new XAttribute("name", "Title"), new XAttribute("displayName", "Title"), new XAttribute("type", "Text")) };
            return this.Create(title, description, url, templateType, feature, fields);
        }

        private Guid Create(string title, string description, string url, int templateType, Guid featureId, IEnumerable<XElement> fields)
        {
            if (string.IsNullOrEmpty(title))
            {
                throw new ArgumentException("The list title is empty.", "title");
            }

            if (this.TryGetList(title) != null)
            {
                throw new SPException("A list, survey, discussion board, or document library with the specified title already exists in this Web site.  Please choose another title.");
            }

            Guid id = Guid.NewGuid();
            this.web.Element.Add(new XElement(
                "List",
                new XAttribute("id", id),
                new XAttribute("title", title),
                new XAttribute("description", description ?? string.Empty),
                new XAttribute("url", (url ?? title).Trim('/')),
                new XAttribute("template", templateType),
                featureId == Guid.Empty ? null : new XAttribute("featureId", featureId),
                new XAttribute("hidden", "false"),
                new XAttribute("nextId", 1),
                fields.Select(f => new XElement(f)),
                new XElement("View", new XAttribute("name", "All Items"), new XAttribute("default", "true"))));
            FarmStore.Save();
            return id;
        }
    }

    /// <summary>List templates and finding lists by URL.</summary>
    public partial class SPWeb
    {
        /// <summary>The list templates of this web and of the root web (where site features provision them).</summary>
        public SPListTemplateCollection ListTemplates
        {
            get
            {
                IEnumerable<XElement> templates = this.Element.Elements("ListTemplate");
                XElement root = this.Site.Element.Elements("Web").First();
                if (root != this.Element)
                {
                    templates = templates.Concat(root.Elements("ListTemplate"));
                }

                return new SPListTemplateCollection(templates.Select(t => new SPListTemplate(t)));
            }
        }

        /// <summary>
        /// The list at this URL (absolute or server-relative; a page of the list, e.g. AllItems.aspx, may follow),
        /// in any web of the site collection; throws FileNotFoundException when there is none.
        /// </summary>
        public SPList GetList(string strUrl)
        {
            string path = Uri.UnescapeDataString(Uri.IsWellFormedUriString(strUrl, UriKind.Absolute) ? new Uri(strUrl).AbsolutePath : (strUrl ?? string.Empty).Split('?')[0]);
            path = "/" + path.Trim('/');
            SPList best = null;
            int bestLength = -1;
            foreach (XElement web in this.Site.Element.Elements("Web"))
            {
                string webUrl = "/" + ((string)web.Attribute("url")).Trim('/');
                foreach (XElement list in web.Elements("List"))
                {
                    string listUrl = (webUrl == "/" ? string.Empty : webUrl) + "/" + ((string)list.Attribute("url") ?? string.Empty).Trim('/');
                    bool matches = string.Equals(path, listUrl, StringComparison.OrdinalIgnoreCase) || path.StartsWith(listUrl + "/", StringComparison.OrdinalIgnoreCase);
                    if (matches && listUrl.Length > bestLength)
                    {
                        best = new SPList(web == this.Element ? this : new SPWeb(this.Site, web), list);
                        bestLength = listUrl.Length;
                    }
                }
            }

            if (best == null)
            {
                throw new FileNotFoundException("The list " + strUrl + " could not be found.");
            }

            return best;
        }
    }
}
