// Stand-in for SharePoint: a web's property bag, kept as <Property key="" value=""/> elements of its <Web> in farm.xml.
namespace Microsoft.SharePoint
{
    using System.Collections;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;

    /// <summary>A string dictionary (keys without case) stored by Update.</summary>
    public class SPPropertyBag : StringDictionary
    {
        private readonly XElement owner;

        internal SPPropertyBag(XElement owner)
        {
            this.owner = owner;
            foreach (XElement property in owner.Elements("Property"))
            {
                this[(string)property.Attribute("key")] = (string)property.Attribute("value");
            }
        }

        /// <summary>Stores the properties in the farm.</summary>
        public void Update()
        {
            this.owner.Elements("Property").Remove();
            this.owner.AddFirst(this.Cast<DictionaryEntry>()
                .Select(e => new XElement("Property", new XAttribute("key", (string)e.Key), new XAttribute("value", (string)e.Value ?? string.Empty)))
                .ToList());
            FarmStore.Save();
        }
    }

    /// <summary>The property bag of a web.</summary>
    public partial class SPWeb
    {
        private SPPropertyBag properties;

        /// <summary>The web's property bag (one per SPWeb object; stored by its Update).</summary>
        public SPPropertyBag Properties
        {
            get { return this.properties ?? (this.properties = new SPPropertyBag(this.Element)); }
        }
    }
}
