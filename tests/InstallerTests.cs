// Part 1: the farm installer, the timer feature, the timer jobs and the feature log, as the example host joins them.
namespace PeopleDirectory.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Utilities;
    using VelnoVo;
    using Xunit;

    public class InstallerTests
    {
        private static SPFeatureDefinition Definition(string folder)
        {
            return SPFeatureDefinition.All.Single(d => d.Name == folder);
        }

        private static string[] JobTypes(SPWebApplication webApplication)
        {
            return webApplication.JobDefinitions.Select(j => j.GetType().Name).ToArray();
        }

        [Fact]
        public void InstallerActivatesTheSiteFeaturesOnlyWhereTheSolutionIsDeployed()
        {
            // Deploys before reading the features; Equal(6, ...) below pins the number of active
            // feature ids, so an extra or missing activation fails even when both Contains checks
            // pass.
            Farm.Deploy();
            Guid[] active = Farm.Features("http://localhost/");
            Assert.Contains(Farm.SiteFeature, active);
            Assert.All(Farm.ListFeatures, id => Assert.Contains(id, active));
            Assert.Equal(6, active.Length);

            using (SPSite extranet = new SPSite("http://extranet.contoso.com/"))
            {
                // Activating the installer on a site of a web application without the solution
                // must throw; only the start of the message is compared, so any detail after it
                // may vary.
                Exception refused = Assert.ThrowsAny<Exception>(() => extranet.Features.Add(Definition("VelnoVoFarmInstaller").Id, true));
                Assert.StartsWith("People Directory feature is not deployed to this WebApplication", refused.Message);
            }

            // A refused activation must leave nothing behind: the extranet site has no active
            // features afterwards.
            Assert.Empty(Farm.Features("http://extranet.contoso.com/"));
        }

        [Fact]
        public void InstallerDeactivationRemovesTheFeaturesAndTheWebParts()
        {
            Farm.Deploy();
            using (SPSite site = new SPSite("http://localhost/"))
            {
                // Before removal the gallery holds exactly these two web part files, in this
                // order; the Empty check after removal then shows deactivation took both out.
                Assert.Equal(new[] { "PeopleDirectorySearchFilters.webpart", "PeopleDirectorySearchResults.webpart" }, Farm.Gallery(site));
                // Removing with force true deactivates the installer on the root site; the checks
                // after the using block confirm the site feature and every list feature went with
                // it.
                site.Features.Remove(Definition("VelnoVoFarmInstaller").Id, true);
                Assert.Empty(Farm.Gallery(site));
            }

            Guid[] active = Farm.Features("http://localhost/");
            Assert.DoesNotContain(Farm.SiteFeature, active);
            Assert.Empty(Farm.ListFeatures.Intersect(active));
        }

        [Fact]
        public void InstallerUninstallingCleansEverySiteOfTheDeployedWebApplications()
        {
            Farm.Deploy();
            using (SPSite site = new SPSite("http://localhost/"))
            {
                // Calls Uninstall on the definition itself rather than removing the feature from
                // the site, to check that uninstalling also empties the gallery and deactivates
                // the site and list features.
                Definition("VelnoVoFarmInstaller").Uninstall(site);
                Assert.Empty(Farm.Gallery(site));
            }

            Guid[] active = Farm.Features("http://localhost/");
            Assert.DoesNotContain(Farm.SiteFeature, active);
            // Only the first two list features are checked here, by index, so ListFeatures must
            // hold at least two ids.
            Assert.DoesNotContain(Farm.ListFeatures[0], active);
            Assert.DoesNotContain(Farm.ListFeatures[1], active);
        }

        [Fact]
        public void TimerFeatureLeavesOneUpdateJobOnActivationAndOneResetJobOnDeactivation()
        {
            Farm.Deploy();
            using (SPSite site = new SPSite("http://localhost/"))
            {
                Guid timer = Definition("CCPSFeature").Id;
                // Adds an extra update job scheduled a day ahead; the exact array checks then show
                // deactivation leaves exactly one reset job, with no update job left over, and
                // reactivation leaves exactly one update job.
                new TimerJobUpdate("velnoVoAddResourceJob", site.WebApplication) { Schedule = new SPOneTimeSchedule { Time = DateTime.Now.AddDays(1) } }.Update();
                site.Features.Remove(timer, true);
                Assert.Equal(new[] { "TimerJobReset" }, JobTypes(site.WebApplication));
                site.Features.Add(timer, true);
                Assert.Equal(new[] { "TimerJobUpdate" }, JobTypes(site.WebApplication));
            }
        }

        [Fact]
        public void TimerJobsCopyAndDeleteTheResources()
        {
            string farm = Farm.Deploy();
            // The resource folder under the deployed site's App_GlobalResources, where the shipped
            // .resx files must appear after deployment.
            string resources = Path.Combine(farm, "site", "App_GlobalResources", "VelnoVo");
            // File names only of the .resx files shipped in the installer feature's AppResources
            // folder, compared in Directory.GetFiles order against the deployed folder.
            string[] shipped = Directory.GetFiles(SPUtility.GetGenericSetupPath(@"TEMPLATE\FEATURES\VelnoVoFarmInstaller\AppResources\VelnoVo"), "*.resx").Select(Path.GetFileName).ToArray();
            Assert.Contains("VelnoVo.resx", shipped);
            Assert.Equal(shipped, Directory.GetFiles(resources).Select(Path.GetFileName).ToArray());

            SPWebApplication webApplication = SPFarm.Local.WebApplications.First();
            // Runs the jobs directly with an empty id instead of through the timer: reset deletes
            // the whole resource folder, then update recreates it with VelnoVo.resx inside.
            new TimerJobReset("reset", webApplication).Execute(Guid.Empty);
            Assert.False(Directory.Exists(resources));
            new TimerJobUpdate("update", webApplication).Execute(Guid.Empty);
            Assert.True(File.Exists(Path.Combine(resources, "VelnoVo.resx")));
        }

        [Fact]
        public void FeatureLogAppendsMessageMethodAndTime()
        {
            Farm.Deploy();
            LogException.WriteLog("tested", "FeatureLogTest");
            // Takes the last non-empty line, so a trailing newline after the entry doesn't leave
            // the test reading an empty line.
            string last = File.ReadAllLines(GeneralConstants.FeatureLogFilePath).Last(l => l.Length > 0);
            Assert.StartsWith("tested_FeatureLogTest_", last);
            // The entry is message, underscore, method name, underscore, then a timestamp;
            // everything after that fixed prefix must parse as a DateTime.
            Assert.True(DateTime.TryParse(last.Substring("tested_FeatureLogTest_".Length), out DateTime unused));
        }
    }
}
