// Stand-in for SharePoint: lists of a web (<List> elements of farm.xml) and their collections.
namespace Microsoft.SharePoint
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;

    /// <summary>The lists of a web, by title or id.</summary>
    public partial class SPListCollection : IEnumerable<SPList>
    {
        private readonly SPWeb web;

        internal SPListCollection(SPWeb web)
        {
            this.web = web;
        }

        /// <summary>The list with this title; throws when there is none.</summary>
        public SPList this[string title]
        {
            get
            {
                SPList list = this.TryGetList(title);
                if (list == null)
                {
                    throw new ArgumentException("List '" + title + "' does not exist at site with URL '" + this.web.Url + "'.");
                }

                return list;
            }
        }

        /// <summary>The list with this id; throws when there is none.</summary>
        public SPList this[Guid id]
        {
            get
            {
                SPList list = this.FirstOrDefault(l => l.ID == id);
                if (list == null)
                {
                    throw new SPException("List does not exist.");
                }

                return list;
            }
        }

        /// <summary>The number of lists.</summary>
        public int Count
        {
            get { return this.web.Element.Elements("List").Count(); }
        }

        /// <summary>The list with this title, or null.</summary>
        public SPList TryGetList(string title)
        {
            return this.FirstOrDefault(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Enumerates the lists.</summary>
        public IEnumerator<SPList> GetEnumerator()
        {
            return this.web.Element.Elements("List").Select(e => new SPList(this.web, e)).ToList().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>A list.</summary>
    public partial class SPList
    {
        private readonly SPWeb web;
        private readonly XElement element;

        internal SPList(SPWeb web, XElement element)
        {
            this.web = web;
            this.element = element;
        }

        internal XElement Element
        {
            get { return this.element; }
        }

        /// <summary>The list id.</summary>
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

        /// <summary>The web the list is in.</summary>
        public SPWeb ParentWeb
        {
            get { return this.web; }
        }

        /// <summary>The number of items.</summary>
        public int ItemCount
        {
            get { return this.element.Elements("Item").Count(); }
        }

        /// <summary>All items of the list, in id order.</summary>
        public SPListItemCollection Items
        {
            get { return new SPListItemCollection(this, this.element.Elements("Item").Select(e => new SPListItem(this, e))); }
        }

        /// <summary>Saves the list.</summary>
        public void Update()
        {
            FarmStore.Save();
        }

        /// <summary>The type of a field of this list ("Text" when unknown).</summary>
        internal string FieldType(string name)
        {
            XElement field = this.element.Elements("Field").FirstOrDefault(f => string.Equals((string)f.Attribute("name"), name, StringComparison.OrdinalIgnoreCase) || string.Equals((string)f.Attribute("displayName"), name, StringComparison.OrdinalIgnoreCase));
            return field == null ? "Text" : (string)field.Attribute("type") ?? "Text";
        }

        /// <summary>The internal name of a field named by internal or display name.</summary>
        internal string FieldName(string name)
        {
            XElement field = this.element.Elements("Field").FirstOrDefault(f => string.Equals((string)f.Attribute("name"), name, StringComparison.OrdinalIgnoreCase))
                ?? this.element.Elements("Field").FirstOrDefault(f => string.Equals((string)f.Attribute("displayName"), name, StringComparison.OrdinalIgnoreCase));
            return field == null ? name : (string)field.Attribute("name");
        }
    }

    /// <summary>A set of list items.</summary>
    public partial class SPListItemCollection : IEnumerable<SPListItem>
    {
        private readonly SPList list;
        private readonly List<SPListItem> items;

        internal SPListItemCollection(SPList list, IEnumerable<SPListItem> items)
        {
            this.list = list;
            this.items = items.ToList();
        }

        /// <summary>The list the items belong to.</summary>
        public SPList List
        {
            get { return this.list; }
        }

        /// <summary>The number of items.</summary>
        public int Count
        {
            get { return this.items.Count; }
        }

        /// <summary>The item at this index.</summary>
        public SPListItem this[int index]
        {
            get { return this.items[index]; }
        }

        /// <summary>A new item, stored on its Update.</summary>
        public SPListItem Add()
        {
            return new SPListItem(this.list, null);
        }

        /// <summary>Deletes the item at this index.</summary>
        public void Delete(int index)
        {
            this.items[index].Delete();
            this.items.RemoveAt(index);
        }

        /// <summary>Enumerates the items.</summary>
        public IEnumerator<SPListItem> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
