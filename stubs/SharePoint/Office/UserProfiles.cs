// Stand-in for SharePoint Server (Microsoft.Office.Server.UserProfiles): the profile property schema,
// read from <UserProfiles><Property .../></UserProfiles> in farm.xml (see FarmStore.cs).
namespace Microsoft.Office.Server.UserProfiles
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;

    /// <summary>Entry point to the profile store.</summary>
    public class UserProfileManager
    {
        public UserProfileManager(ServerContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
        }

        /// <summary>The profile properties, in file order.</summary>
        public PropertyCollection Properties
        {
            get { return new PropertyCollection(ProfileStore.Properties()); }
        }
    }

    /// <summary>The profile property schema.</summary>
    public class PropertyCollection : IEnumerable<Property>
    {
        private readonly List<Property> items;

        internal PropertyCollection(List<Property> items)
        {
            this.items = items;
        }

        /// <summary>The property of that name (case-insensitive), or null.</summary>
        public Property GetPropertyByName(string name)
        {
            return items.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<Property> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>A profile property: &lt;Property name displayName managedName searchable multivalued&gt;.</summary>
    public class Property
    {
        internal Property(XElement e)
        {
            Name = (string)e.Attribute("name");
            DisplayName = (string)e.Attribute("displayName") ?? Name;
            ManagedPropertyName = (string)e.Attribute("managedName");
            IsSearchable = (bool?)e.Attribute("searchable") ?? false;
            IsMultivalued = (bool?)e.Attribute("multivalued") ?? false;
            DisplayNameLocalized = new LocalizedStringDictionary(e.Elements("DisplayName")
                .ToDictionary(d => (int)d.Attribute("lcid"), d => d.Value));
        }

        public string Name { get; }

        public string DisplayName { get; }

        /// <summary>Display names by LCID (from &lt;DisplayName lcid=""&gt; children); null for a missing LCID.</summary>
        public LocalizedStringDictionary DisplayNameLocalized { get; }

        /// <summary>The search managed property the profile property is crawled into (null if none).</summary>
        public string ManagedPropertyName { get; }

        public bool IsSearchable { get; }

        public bool IsMultivalued { get; }
    }

    /// <summary>Strings by LCID.</summary>
    public class LocalizedStringDictionary
    {
        private readonly Dictionary<int, string> values;

        internal LocalizedStringDictionary(Dictionary<int, string> values)
        {
            this.values = values;
        }

        public string this[int lcid]
        {
            get { return values.TryGetValue(lcid, out string value) ? value : null; }
        }
    }

    /// <summary>Reads the &lt;UserProfiles&gt; element of the farm.</summary>
    internal static class ProfileStore
    {
        internal static List<Property> Properties()
        {
            return Element().Elements("Property").Select(e => new Property(e)).ToList();
        }

        /// <summary>Each profile as its values by property name (case-insensitive).</summary>
        internal static List<Dictionary<string, string>> Profiles()
        {
            return Element().Elements("Profile")
                .Select(p => p.Elements("Value")
                    .GroupBy(v => (string)v.Attribute("name"), StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => g.First().Value, StringComparer.OrdinalIgnoreCase))
                .ToList();
        }

        private static XElement Element()
        {
            return FarmStore.Root.Element("UserProfiles") ?? new XElement("UserProfiles");
        }
    }
}
