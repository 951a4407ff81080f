// Stand-in for SharePoint: list views, the <View name default rowLimit> elements of a <List> in farm.xml with an
// optional CAML <Query> and <ViewFields><FieldRef Name=""/></ViewFields>; a list without one has an "All Items" view.
namespace Microsoft.SharePoint
{
    using System;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>A view of a list.</summary>
    public class SPView
    {
        internal SPView(XElement element)
        {
            this.Title = (string)element.Attribute("name");
            this.DefaultView = (bool?)element.Attribute("default") ?? false;
            this.RowLimit = (uint?)element.Attribute("rowLimit") ?? 0;
            XElement query = element.Element("Query");
            this.Query = query == null ? string.Empty : string.Concat(query.Elements().Select(e => e.ToString(SaveOptions.DisableFormatting)));
            XElement viewFields = element.Element("ViewFields");
            this.ViewFieldsXml = viewFields == null ? string.Empty : string.Concat(viewFields.Elements().Select(e => e.ToString(SaveOptions.DisableFormatting)));
        }

        /// <summary>The view name.</summary>
        public string Title { get; private set; }

        /// <summary>Whether this is the list's default view.</summary>
        public bool DefaultView { get; private set; }

        /// <summary>The view's CAML query (Where and OrderBy).</summary>
        public string Query { get; private set; }

        /// <summary>The most items the view shows at once (0: all).</summary>
        public uint RowLimit { get; private set; }

        /// <summary>The view's FieldRef elements.</summary>
        internal string ViewFieldsXml { get; private set; }
    }

    /// <summary>The views and settings of a list.</summary>
    public partial class SPList
    {
        /// <summary>Whether the list is hidden from navigation.</summary>
        public bool Hidden
        {
            get { return (bool?)this.Element.Attribute("hidden") ?? false; }
            set { this.Element.SetAttributeValue("hidden", value ? "true" : "false"); }
        }

        /// <summary>The description.</summary>
        public string Description
        {
            get { return (string)this.Element.Attribute("description") ?? string.Empty; }
            set { this.Element.SetAttributeValue("description", value); }
        }

        /// <summary>The default view: the View marked default, else the first, else "All Items" (all items, all fields).</summary>
        public SPView DefaultView
        {
            get
            {
                XElement view = this.Element.Elements("View").FirstOrDefault(v => (bool?)v.Attribute("default") ?? false)
                    ?? this.Element.Elements("View").FirstOrDefault()
                    ?? new XElement("View", new XAttribute("name", "All Items"), new XAttribute("default", "true"));
                return new SPView(view);
            }
        }
    }
}
