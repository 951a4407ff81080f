// Stand-in for SharePoint: the farm, its solutions and its web applications, kept in farm.xml (see FarmStore).
namespace Microsoft.SharePoint.Administration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>The local farm.</summary>
    public partial class SPFarm
    {
        /// <summary>The farm of this machine.</summary>
        public static SPFarm Local
        {
            get { return new SPFarm(); }
        }

        /// <summary>The solutions installed in the farm.</summary>
        public SPSolutionCollection Solutions
        {
            get { return new SPSolutionCollection(); }
        }

        /// <summary>The web applications of the farm.</summary>
        public IList<SPWebApplication> WebApplications
        {
            get { return FarmStore.Root.Elements("WebApplication").Select(e => new SPWebApplication(e)).ToList(); }
        }

        /// <summary>Runs (and removes) every one-time job whose time has come, as the timer service does.</summary>
        public void RunDueJobs()
        {
            foreach (SPWebApplication webApplication in this.WebApplications)
            {
                foreach (SPJobDefinition job in webApplication.JobDefinitions)
                {
                    if (job.Schedule is SPOneTimeSchedule && ((SPOneTimeSchedule)job.Schedule).Time <= DateTime.Now)
                    {
                        job.Delete();
                        job.Execute(Guid.Empty);
                    }
                }
            }
        }
    }

    /// <summary>The solutions of the farm, by id.</summary>
    public class SPSolutionCollection : IEnumerable<SPSolution>
    {
        /// <summary>The solution with this id, or null.</summary>
        public SPSolution this[Guid id]
        {
            get { return this.FirstOrDefault(s => s.Id == id); }
        }

        /// <summary>Installs a solution from its manifest.xml (the stand-in's form of adding a .wsp).</summary>
        public SPSolution Add(string manifestPath)
        {
            XNamespace ns = "http://schemas.microsoft.com/sharepoint/";
            XElement manifest = XDocument.Load(manifestPath).Root;
            Guid id = new Guid((string)manifest.Attribute("SolutionId"));
            XElement element = FarmStore.Root.Elements("Solution").FirstOrDefault(e => new Guid((string)e.Attribute("id")) == id);
            if (element == null)
            {
                element = new XElement("Solution", new XAttribute("id", id));
                FarmStore.Root.Add(element);
            }

            element.SetAttributeValue("name", Path.GetFileName(Path.GetDirectoryName(Path.GetFullPath(manifestPath))));
            element.Elements("FeatureManifest").Remove();
            foreach (XElement feature in manifest.Descendants(ns + "FeatureManifest"))
            {
                element.Add(new XElement("FeatureManifest", new XAttribute("location", (string)feature.Attribute("Location"))));
            }

            FarmStore.Save();
            return new SPSolution(element);
        }

        /// <summary>Enumerates the solutions.</summary>
        public IEnumerator<SPSolution> GetEnumerator()
        {
            return FarmStore.Root.Elements("Solution").Select(e => new SPSolution(e)).ToList().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>A solution (.wsp) of the farm.</summary>
    public class SPSolution
    {
        private readonly XElement element;

        internal SPSolution(XElement element)
        {
            this.element = element;
        }

        /// <summary>The solution id.</summary>
        public Guid Id
        {
            get { return new Guid((string)this.element.Attribute("id")); }
        }

        /// <summary>The solution name.</summary>
        public string Name
        {
            get { return (string)this.element.Attribute("name"); }
        }

        /// <summary>The web applications the solution is deployed to.</summary>
        public ICollection<SPWebApplication> DeployedWebApplications
        {
            get
            {
                return this.element.Elements("Deployed")
                    .Select(d => new SPFarm().WebApplications.FirstOrDefault(w => w.Id == new Guid((string)d.Attribute("webApplication"))))
                    .Where(w => w != null).ToList();
            }
        }

        /// <summary>The feature manifests (relative to TEMPLATE\FEATURES) the solution carries.</summary>
        public IEnumerable<string> FeatureManifests
        {
            get { return this.element.Elements("FeatureManifest").Select(e => (string)e.Attribute("location")).ToList(); }
        }

        /// <summary>Deploys the solution to a web application.</summary>
        public void Deploy(SPWebApplication webApplication)
        {
            if (!this.DeployedWebApplications.Contains(webApplication))
            {
                this.element.Add(new XElement("Deployed", new XAttribute("webApplication", webApplication.Id)));
                FarmStore.Save();
            }
        }

        /// <summary>Retracts the solution from every web application and removes it from the farm.</summary>
        public void Delete()
        {
            this.element.Remove();
            FarmStore.Save();
        }
    }

    /// <summary>Zones of a web application.</summary>
    public enum SPUrlZone
    {
        Default = 0,
        Intranet = 1,
        Internet = 2,
        Custom = 3,
        Extranet = 4
    }

    /// <summary>The IIS settings of one zone.</summary>
    public class SPIisSettings
    {
        /// <summary>The IIS web site folder.</summary>
        public DirectoryInfo Path { get; set; }
    }

    /// <summary>A web application of the farm.</summary>
    public class SPWebApplication
    {
        private readonly XElement element;

        internal SPWebApplication(XElement element)
        {
            this.element = element;
        }

        internal XElement Element
        {
            get { return this.element; }
        }

        /// <summary>The web application id.</summary>
        public Guid Id
        {
            get { return new Guid((string)this.element.Attribute("id")); }
        }

        /// <summary>The display name.</summary>
        public string DisplayName
        {
            get { return (string)this.element.Attribute("name"); }
        }

        /// <summary>The web application URL.</summary>
        public string Url
        {
            get { return (string)this.element.Attribute("url"); }
        }

        /// <summary>The farm.</summary>
        public SPFarm Farm
        {
            get { return new SPFarm(); }
        }

        /// <summary>The IIS settings by zone.</summary>
        public Dictionary<SPUrlZone, SPIisSettings> IisSettings
        {
            get
            {
                return this.element.Elements("Zone").ToDictionary(
                    z => (SPUrlZone)Enum.Parse(typeof(SPUrlZone), (string)z.Attribute("name")),
                    z => new SPIisSettings { Path = new DirectoryInfo(System.IO.Path.Combine(FarmStore.FarmDir, (string)z.Attribute("path"))) });
            }
        }

        /// <summary>The site collections.</summary>
        public IList<SPSite> Sites
        {
            get { return this.element.Elements("Site").Select(e => new SPSite(e)).ToList(); }
        }

        /// <summary>The timer jobs of this web application.</summary>
        public IList<SPJobDefinition> JobDefinitions
        {
            get { return this.element.Elements("Job").Select(e => SPJobDefinition.Load(e, this)).Where(j => j != null).ToList(); }
        }

        /// <summary>Same web application.</summary>
        public override bool Equals(object obj)
        {
            SPWebApplication other = obj as SPWebApplication;
            return other != null && other.Id == this.Id;
        }

        /// <summary>Hash of the id.</summary>
        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }
    }
}
