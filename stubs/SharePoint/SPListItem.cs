// Stand-in for SharePoint: a list item (an <Item> element of its <List> in farm.xml).
namespace Microsoft.SharePoint
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;

    /// <summary>A list item.</summary>
    public partial class SPListItem
    {
        private readonly SPList list;
        private readonly Dictionary<string, object> pending = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private XElement element;

        internal SPListItem(SPList list, XElement element)
        {
            this.list = list;
            this.element = element;
        }

        /// <summary>The list.</summary>
        public SPList ParentList
        {
            get { return this.list; }
        }

        /// <summary>The item id (0 until the first Update).</summary>
        public int ID
        {
            get { return this.element == null ? 0 : (int)this.element.Attribute("id"); }
        }

        /// <summary>The item's name: its file name in a library, its title elsewhere.</summary>
        public string Name
        {
            get { return Convert.ToString(this["Name"] ?? this["Title"], CultureInfo.InvariantCulture); }
        }

        /// <summary>The title.</summary>
        public string Title
        {
            get { return Convert.ToString(this["Title"], CultureInfo.InvariantCulture); }
        }

        /// <summary>A field value, typed by the field's type; null when empty.</summary>
        public object this[string fieldName]
        {
            get
            {
                string name = this.list.FieldName(fieldName);
                if (string.Equals(name, "ID", StringComparison.OrdinalIgnoreCase))
                {
                    return this.ID;
                }

                object value;
                if (this.pending.TryGetValue(name, out value))
                {
                    return value;
                }

                XElement stored = this.element == null ? null : this.element.Elements("Value").FirstOrDefault(v => string.Equals((string)v.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
                return stored == null ? null : Typed(this.list.FieldType(name), stored.Value);
            }

            set
            {
                this.pending[this.list.FieldName(fieldName)] = value;
            }
        }

        /// <summary>Stores the item (a new item gets the next id); refused without the right to add or edit items.</summary>
        public void Update()
        {
            this.Demand(this.element == null ? SPBasePermissions.AddListItems : SPBasePermissions.EditListItems);
            if (this.element == null)
            {
                int id = (int?)this.list.Element.Attribute("nextId") ?? (this.list.Element.Elements("Item").Select(i => (int)i.Attribute("id")).DefaultIfEmpty(0).Max() + 1);
                this.list.Element.SetAttributeValue("nextId", id + 1);
                this.element = new XElement("Item", new XAttribute("id", id));
                this.list.Element.Add(this.element);
            }

            foreach (KeyValuePair<string, object> change in this.pending)
            {
                this.element.Elements("Value").Where(v => string.Equals((string)v.Attribute("name"), change.Key, StringComparison.OrdinalIgnoreCase)).Remove();
                if (change.Value != null)
                {
                    this.element.Add(new XElement("Value", new XAttribute("name", change.Key), Stored(change.Value)));
                }
            }

            this.pending.Clear();
            FarmStore.Save();
        }

        /// <summary>Deletes the item; refused without the right to delete items.</summary>
        public void Delete()
        {
            this.Demand(SPBasePermissions.DeleteListItems);
            if (this.element != null)
            {
                this.element.Remove();
                FarmStore.Save();
            }
        }

        /// <summary>Throws access denied when the current user lacks these permissions on the list's web.</summary>
        private void Demand(SPBasePermissions permissions)
        {
            if (!this.list.ParentWeb.DoesUserHavePermissions(permissions))
            {
                throw new UnauthorizedAccessException("Access denied.");
            }
        }

        /// <summary>A stored text as the field type's value.</summary>
        internal static object Typed(string type, string text)
        {
            switch (type)
            {
                case "Number":
                case "Currency":
                    return double.Parse(text, CultureInfo.InvariantCulture);
                case "Counter":
                case "Integer":
                    return int.Parse(text, CultureInfo.InvariantCulture);
                case "Boolean":
                    return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
                default:
                    return text;
            }
        }

        private static string Stored(object value)
        {
            if (value is bool)
            {
                return (bool)value ? "1" : "0";
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
