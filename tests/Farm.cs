// Test helper: a farm deployed by the example host into a fresh folder.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PeopleDirectory.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Xunit;

    /// <summary>A freshly deployed farm; the farm folder is the process's current farm.</summary>
    internal static class Farm
    {
        internal static readonly Guid SiteFeature = new Guid("fcb26aae-5ae7-49f5-91cb-105755e10076");
        internal static readonly Guid[] ListFeatures =
        {
            new Guid("C71FF401-C5EF-41fe-812B-5EDAE4DFA289"), new Guid("9BA5DE96-0AF4-47A3-BE3C-14F87A44E487"), new Guid("E69541F5-9E2D-40a2-BA96-9AE1B2263EC3"),
        };

        /// <summary>Deploys into a new folder and returns it.</summary>
        internal static string Deploy()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pd-farm-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable(FarmStore.FarmDirVariable, dir);
            FarmStore.Reload();
            PeopleDirectory.Host.Program.Deploy(null);
            return dir;
        }

        /// <summary>The farm file as saved.</summary>
        internal static XElement File()
        {
            return XDocument.Load(FarmStore.FarmFile).Root;
        }

        /// <summary>The ids of the features recorded on the site with this URL in the saved farm file.</summary>
        internal static Guid[] Features(string siteUrl)
        {
            return File().Descendants("Site").Single(s => (string)s.Attribute("url") == siteUrl).Elements("Feature").Select(f => new Guid((string)f.Attribute("id"))).ToArray();
        }

        /// <summary>The names of the Web Part Gallery items of the site's root web.</summary>
        internal static string[] Gallery(SPSite site)
        {
            return site.GetCatalog(SPListTemplateType.WebPartCatalog).Items.Select(i => i.Name).OrderBy(n => n).ToArray();
        }
    }
}
