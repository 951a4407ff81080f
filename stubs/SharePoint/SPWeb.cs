// Stand-in for SharePoint: a web (a <Web> element of farm.xml) with its lists and property bag.
namespace Microsoft.SharePoint
{
    using System;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;

    /// <summary>A web of a site collection.</summary>
    public partial class SPWeb : IDisposable
    {
        private readonly SPSite site;
        private readonly XElement element;

        internal SPWeb(SPSite site, XElement element)
        {
            this.site = site;
            this.element = element;
        }

        internal XElement Element
        {
            get { return this.element; }
        }

        /// <summary>The web id.</summary>
        public Guid ID
        {
            get { return new Guid((string)this.element.Attribute("id")); }
        }

        /// <summary>The title.</summary>
        public string Title
        {
            get { return (string)this.element.Attribute("title"); }
            set { this.element.SetAttributeValue("title", value); }
        }

        /// <summary>The server-relative URL ("/" for the root web).</summary>
        public string ServerRelativeUrl
        {
            get { return "/" + ((string)this.element.Attribute("url")).Trim('/'); }
        }

        /// <summary>The absolute URL, without a trailing slash.</summary>
        public string Url
        {
            get { return new Uri(new Uri(this.site.Url + "/"), this.ServerRelativeUrl).ToString().TrimEnd('/'); }
        }

        /// <summary>The site collection.</summary>
        public SPSite Site
        {
            get { return this.site; }
        }

        /// <summary>The lists of the web.</summary>
        public SPListCollection Lists
        {
            get { return new SPListCollection(this); }
        }

        /// <summary>Whether changes on GET are allowed (kept, not enforced).</summary>
        public bool AllowUnsafeUpdates { get; set; }

        /// <summary>Saves the web.</summary>
        public void Update()
        {
            FarmStore.Save();
        }

        /// <summary>Nothing to release.</summary>
        public void Dispose()
        {
        }

        /// <summary>The list made from this template type, created when missing (catalogs).</summary>
        internal SPList EnsureList(int templateType)
        {
            XElement list = this.element.Elements("List").FirstOrDefault(l => (int)l.Attribute("template") == templateType);
            if (list == null)
            {
                list = new XElement(
                    "List",
                    new XAttribute("id", Guid.NewGuid()),
                    new XAttribute("title", templateType == (int)SPListTemplateType.WebPartCatalog ? "Web Part Gallery" : "List " + templateType),
                    new XAttribute("url", templateType == (int)SPListTemplateType.WebPartCatalog ? "_catalogs/wp" : "Lists/" + templateType),
                    new XAttribute("template", templateType),
                    new XAttribute("nextId", 1),
                    new XElement("Field", new XAttribute("name", "Title"), new XAttribute("displayName", "Title"), new XAttribute("type", "Text")),
                    new XElement("Field", new XAttribute("name", "Name"), new XAttribute("displayName", "Name"), new XAttribute("type", "Text")));
                this.element.Add(list);
                FarmStore.Save();
            }

            return new SPList(this, list);
        }
    }
}
