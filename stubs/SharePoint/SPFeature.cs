// Stand-in for SharePoint: features read from the hive's TEMPLATE\FEATURES\*\Feature.xml, activated per site
// collection (<Feature> elements of the <Site> in farm.xml), with their elements provisioned and receivers called.
namespace Microsoft.SharePoint.Administration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;

    /// <summary>A feature definition of the hive.</summary>
    public class SPFeatureDefinition
    {
        private static readonly XNamespace Ns = "http://schemas.microsoft.com/sharepoint/";
        private readonly XElement feature;

        private SPFeatureDefinition(string file)
        {
            this.feature = XDocument.Load(file).Root;
            this.RootDirectory = Path.GetDirectoryName(file);
        }

        /// <summary>Every feature definition of the hive.</summary>
        public static IList<SPFeatureDefinition> All
        {
            get
            {
                string features = SPUtility.GetGenericSetupPath(@"TEMPLATE\FEATURES");
                // Every hive folder holding a Feature.xml counts as installed here, while
                // SharePoint knows only the feature definitions installed in the farm, whatever
                // the folder holds.
                return Directory.Exists(features)
                    ? Directory.GetDirectories(features).Select(d => Path.Combine(d, "Feature.xml")).Where(File.Exists).Select(f => new SPFeatureDefinition(f)).ToList()
                    : new List<SPFeatureDefinition>();
            }
        }

        /// <summary>The feature id.</summary>
        public Guid Id
        {
            get { return new Guid((string)this.feature.Attribute("Id")); }
        }

        /// <summary>The feature's name: its folder name.</summary>
        public string DisplayName
        {
            get { return Path.GetFileName(this.RootDirectory); }
        }

        /// <summary>The feature folder name.</summary>
        public string Name
        {
            get { return this.DisplayName; }
        }

        /// <summary>The feature folder.</summary>
        public string RootDirectory { get; private set; }

        /// <summary>The id of the solution whose manifest lists this feature (empty when none).</summary>
        public Guid SolutionId
        {
            get
            {
                SPSolution solution = new SPFarm().Solutions.FirstOrDefault(s => s.FeatureManifests.Any(m => string.Equals(m.Replace('\\', '/').Split('/')[0], this.Name, StringComparison.OrdinalIgnoreCase)));
                return solution == null ? Guid.Empty : solution.Id;
            }
        }

        /// <summary>Calls the receiver's FeatureUninstalling for the feature as seen from a site collection.</summary>
        public void Uninstall(SPSite site)
        {
            SPFeatureReceiver receiver = this.CreateReceiver();
            if (receiver != null)
            {
                receiver.FeatureUninstalling(new SPFeatureReceiverProperties(new SPFeature(site, this)));
            }
        }

        internal static SPFeatureDefinition Find(Guid id)
        {
            SPFeatureDefinition definition = All.FirstOrDefault(d => d.Id == id);
            if (definition == null)
            {
                throw new SPException("Feature with Id '" + id + "' is not installed in this farm, and cannot be added to this scope.");
            }

            return definition;
        }

        internal SPFeatureReceiver CreateReceiver()
        {
            string assembly = (string)this.feature.Attribute("ReceiverAssembly");
            string type = (string)this.feature.Attribute("ReceiverClass");
            if (string.IsNullOrEmpty(assembly) || string.IsNullOrEmpty(type))
            {
                return null;
            }

            // Only the simple name of ReceiverAssembly is loaded, so its version, culture and
            // public key token are ignored, whereas SharePoint loads the receiver assembly by its
            // full name.
            return (SPFeatureReceiver)Activator.CreateInstance(Assembly.Load(new AssemblyName(assembly).Name).GetType(type, true));
        }

        /// <summary>Provisions list templates into the root web and module files into their lists.</summary>
        internal void Provision(SPSite site)
        {
            SPWeb web = site.RootWeb;
            foreach (XElement manifest in this.feature.Descendants(Ns + "ElementManifest"))
            {
                XElement elements = XDocument.Load(Path.Combine(this.RootDirectory, (string)manifest.Attribute("Location"))).Root;
                // Only ListTemplate elements and Module elements with a List attribute are
                // provisioned, so Field, ContentType, CustomAction and other element types are
                // skipped, unlike SharePoint, which provisions them on activation.
                foreach (XElement template in elements.Elements(Ns + "ListTemplate"))
                {
                    string name = (string)template.Attribute("Name");
                    web.Element.Elements("ListTemplate").Where(t => (string)t.Attribute("name") == name).Remove();
                    string schema = Path.Combine(Path.Combine(this.RootDirectory, name), "schema.xml");
                    web.Element.Add(new XElement(
                        "ListTemplate",
                        new XAttribute("name", name),
                        new XAttribute("type", (string)template.Attribute("Type")),
                        new XAttribute("title", (string)template.Attribute("DisplayName") ?? name),
                        new XAttribute("featureId", this.Id),
                        File.Exists(schema)
                            ? XDocument.Load(schema).Descendants(Ns + "Field").Select(f => new XElement(
                                "Field",
                                new XAttribute("name", (string)f.Attribute("Name")),
                                new XAttribute("displayName", (string)f.Attribute("DisplayName") ?? (string)f.Attribute("Name")),
                                new XAttribute("type", (string)f.Attribute("Type") ?? "Text")))
                            : null));
                }

                foreach (XElement module in elements.Elements(Ns + "Module").Where(m => m.Attribute("List") != null))
                {
                    SPList list = web.EnsureList((int)module.Attribute("List"));
                    foreach (XElement file in module.Elements(Ns + "File"))
                    {
                        string url = (string)file.Attribute("Url") ?? (string)file.Attribute("Path");
                        // A module file becomes a list item carrying only Name and Title, with no
                        // file content, where SharePoint uploads the file's contents into the
                        // list.
                        if (!list.Items.Any(i => string.Equals(i.Name, url, StringComparison.OrdinalIgnoreCase)))
                        {
                            SPListItem item = list.Items.Add();
                            item["Name"] = url;
                            item["Title"] = Path.GetFileNameWithoutExtension(url);
                            item.Update();
                        }
                    }
                }
            }
        }
    }
}

namespace Microsoft.SharePoint
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Utilities;

    /// <summary>A feature activated on a site collection.</summary>
    public class SPFeature
    {
        internal SPFeature(object parent, SPFeatureDefinition definition)
        {
            this.Parent = parent;
            this.Definition = definition;
        }

        /// <summary>The site collection the feature is activated on.</summary>
        public object Parent { get; private set; }

        /// <summary>The definition.</summary>
        public SPFeatureDefinition Definition { get; private set; }

        /// <summary>The definition's id.</summary>
        public Guid DefinitionId
        {
            get { return this.Definition.Id; }
        }
    }

    /// <summary>The features activated on a site collection.</summary>
    public class SPFeatureCollection : IEnumerable<SPFeature>
    {
        private readonly SPSite site;

        internal SPFeatureCollection(SPSite site)
        {
            this.site = site;
        }

        /// <summary>The activated feature with this id, or null.</summary>
        public SPFeature this[Guid featureId]
        {
            get { return this.FirstOrDefault(f => f.DefinitionId == featureId); }
        }

        /// <summary>Activates a feature: records it, provisions its elements and calls FeatureActivated (undone when that throws).</summary>
        public SPFeature Add(Guid featureId, bool force)
        {
            if (this[featureId] != null && !force)
            {
                throw new SPException("Feature '" + featureId + "' is already activated at scope '" + this.site.Url + "'.");
            }

            SPFeatureDefinition definition = SPFeatureDefinition.Find(featureId);
            this.Record(featureId, true);
            SPFeature feature = new SPFeature(this.site, definition);
            try
            {
                definition.Provision(this.site);
                SPFeatureReceiver receiver = definition.CreateReceiver();
                if (receiver != null)
                {
                    receiver.FeatureActivated(new SPFeatureReceiverProperties(feature));
                }
            }
            catch
            {
                this.Record(featureId, false);
                throw;
            }

            return feature;
        }

        /// <summary>Activates a feature.</summary>
        public SPFeature Add(Guid featureId)
        {
            return this.Add(featureId, false);
        }

        /// <summary>Deactivates a feature: calls FeatureDeactivating, then removes the record.</summary>
        public void Remove(Guid featureId, bool force)
        {
            SPFeature feature = this[featureId];
            if (feature == null)
            {
                if (force)
                {
                    return;
                }

                throw new SPException("Feature '" + featureId + "' is not activated at this scope.");
            }

            SPFeatureReceiver receiver = feature.Definition.CreateReceiver();
            if (receiver != null)
            {
                receiver.FeatureDeactivating(new SPFeatureReceiverProperties(feature));
            }

            this.Record(featureId, false);
        }

        /// <summary>Deactivates a feature.</summary>
        public void Remove(Guid featureId)
        {
            this.Remove(featureId, false);
        }

        /// <summary>Enumerates the activated features.</summary>
        public IEnumerator<SPFeature> GetEnumerator()
        {
            Dictionary<Guid, SPFeatureDefinition> definitions = SPFeatureDefinition.All.ToDictionary(d => d.Id);
            return this.site.Element.Elements("Feature")
                .Select(e => new Guid((string)e.Attribute("id")))
                .Where(definitions.ContainsKey)
                .Select(id => new SPFeature(this.site, definitions[id])).ToList().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private void Record(Guid featureId, bool active)
        {
            this.site.Element.Elements("Feature").Where(e => new Guid((string)e.Attribute("id")) == featureId).Remove();
            if (active)
            {
                this.site.Element.AddFirst(new XElement("Feature", new XAttribute("id", featureId)));
            }

            FarmStore.Save();
        }
    }

    /// <summary>Receives a feature's events.</summary>
    public abstract class SPFeatureReceiver
    {
        /// <summary>After activation.</summary>
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties)
        {
        }

        /// <summary>Before deactivation.</summary>
        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }

        /// <summary>After installation.</summary>
        public virtual void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        /// <summary>Before uninstallation.</summary>
        public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }
    }

    /// <summary>What a feature receiver is handed.</summary>
    public class SPFeatureReceiverProperties
    {
        internal SPFeatureReceiverProperties(SPFeature feature)
        {
            this.Feature = feature;
        }

        /// <summary>The feature.</summary>
        public SPFeature Feature { get; private set; }

        /// <summary>The feature's definition.</summary>
        public SPFeatureDefinition Definition
        {
            get { return this.Feature.Definition; }
        }
    }
}
