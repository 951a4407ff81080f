// Stand-in for SharePoint: the fields (columns) of a list: its <Field name displayName type hidden canBeDeleted/>
// elements in farm.xml, after the built-in ID counter.
namespace Microsoft.SharePoint
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>Field types.</summary>
    public enum SPFieldType
    {
        Invalid = 0,
        Integer = 1,
        Text = 2,
        Note = 3,
        DateTime = 4,
        Counter = 5,
        Choice = 6,
        Lookup = 7,
        Boolean = 8,
        Number = 9,
        Currency = 10,
        URL = 11,
        Computed = 12,
        MultiChoice = 15,
        Calculated = 17,
        User = 20
    }

    /// <summary>A field of a list.</summary>
    public class SPField
    {
        internal SPField(string internalName, string title, string type, bool hidden, bool canBeDeleted)
        {
            this.InternalName = internalName;
            this.Title = title ?? internalName;
            this.TypeAsString = string.IsNullOrEmpty(type) ? "Text" : type;
            this.Hidden = hidden;
            this.CanBeDeleted = canBeDeleted;
        }

        internal SPField(XElement element)
            : this(
                (string)element.Attribute("name"),
                (string)element.Attribute("displayName"),
                (string)element.Attribute("type"),
                (bool?)element.Attribute("hidden") ?? false,
                (bool?)element.Attribute("canBeDeleted") ?? !IsBaseField((string)element.Attribute("name")))
        {
        }

        /// <summary>The internal name.</summary>
        public string InternalName { get; private set; }

        /// <summary>The display name.</summary>
        public string Title { get; private set; }

        /// <summary>The type, as written in the list's schema.</summary>
        public string TypeAsString { get; private set; }

        /// <summary>The type (Invalid when the stand-in does not know it).</summary>
        public SPFieldType Type
        {
            get
            {
                SPFieldType type;
                return Enum.TryParse(this.TypeAsString, true, out type) ? type : SPFieldType.Invalid;
            }
        }

        /// <summary>Whether the field is hidden.</summary>
        public bool Hidden { get; private set; }

        /// <summary>Whether the field may be deleted (false for the base fields ID and Title unless the schema says otherwise).</summary>
        public bool CanBeDeleted { get; private set; }

        /// <summary>The built-in ID field.</summary>
        internal static SPField Id
        {
            get { return new SPField("ID", "ID", "Counter", false, false); }
        }

        private static bool IsBaseField(string name)
        {
            return string.Equals(name, "ID", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "Title", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>The fields of a list.</summary>
    public class SPFieldCollection : IEnumerable<SPField>
    {
        private readonly List<SPField> fields;

        internal SPFieldCollection(SPList list)
        {
            this.fields = new List<SPField> { SPField.Id };
            this.fields.AddRange(list.Element.Elements("Field").Select(f => new SPField(f)).Where(f => !string.Equals(f.InternalName, "ID", StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>The number of fields.</summary>
        public int Count
        {
            get { return this.fields.Count; }
        }

        /// <summary>The field with this display name (or internal name); throws when there is none.</summary>
        public SPField this[string displayName]
        {
            get
            {
                SPField field = this.Find(displayName);
                if (field == null)
                {
                    throw new ArgumentException("Value does not fall within the expected range. (no field '" + displayName + "')");
                }

                return field;
            }
        }

        /// <summary>The field at this index.</summary>
        public SPField this[int index]
        {
            get { return this.fields[index]; }
        }

        /// <summary>Whether the list has a field with this display or internal name.</summary>
        public bool ContainsField(string fieldName)
        {
            return this.Find(fieldName) != null;
        }

        /// <summary>Enumerates the fields.</summary>
        public IEnumerator<SPField> GetEnumerator()
        {
            return this.fields.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>The field with this display name, else this internal name; null when none.</summary>
        internal SPField Find(string name)
        {
            return this.fields.FirstOrDefault(f => string.Equals(f.Title, name, StringComparison.OrdinalIgnoreCase))
                ?? this.fields.FirstOrDefault(f => string.Equals(f.InternalName, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>The fields of a list.</summary>
    public partial class SPList
    {
        /// <summary>The fields of the list.</summary>
        public SPFieldCollection Fields
        {
            get { return new SPFieldCollection(this); }
        }
    }

    /// <summary>The fields and web of a list item.</summary>
    public partial class SPListItem
    {
        /// <summary>The fields of the item's list.</summary>
        public SPFieldCollection Fields
        {
            get { return this.ParentList.Fields; }
        }

        /// <summary>The web of the item's list.</summary>
        public SPWeb Web
        {
            get { return this.ParentList.ParentWeb; }
        }
    }
}
