// Test helper: a farm deployed by the example host into a fresh folder.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PeopleDirectory.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Xunit;

    /// <summary>A freshly deployed farm; the farm folder is the process's current farm.</summary>
    internal static class Farm
    {
        /// <summary>
        /// There is one site application for the whole run; see Agent.
        /// </summary>
        private static SiteAgent agent;

        internal static readonly Guid SiteFeature = new Guid("fcb26aae-5ae7-49f5-91cb-105755e10076");
        internal static readonly Guid[] ListFeatures =
        {
            new Guid("C71FF401-C5EF-41fe-812B-5EDAE4DFA289"), new Guid("9BA5DE96-0AF4-47A3-BE3C-14F87A44E487"), new Guid("E69541F5-9E2D-40a2-BA96-9AE1B2263EC3"),
        };

        /// <summary>Deploys into a new folder and returns it.</summary>
        internal static string Deploy()
        {
            // Each deployment gets a new folder, so no farm sees another's files. "N" gives 32 hex
            // digits without hyphens.
            string dir = Path.Combine(Path.GetTempPath(), "pd-farm-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable(FarmStore.FarmDirVariable, dir);
            // The store is reloaded from the new folder before Deploy writes the farm.
            FarmStore.Reload();
            PeopleDirectory.Host.Program.Deploy(null);
            return dir;
        }

        /// <summary>
        /// Runs code in the deployed site's application (where the product's resources resolve) for a request of
        /// this URL as this login; returns what the code returns, or "threw Type: message". The farm is read anew after.
        /// </summary>
        internal static string Run(string url, string login, Func<string> code)
        {
            string result = Agent().Run(url, login, code);
            // The code may change the farm in the site's application domain. Reloading keeps this
            // domain from reading an older copy.
            FarmStore.Reload();
            return result;
        }

        /// <summary>Sends a request to the deployed site through the example host, as this login; the farm is read anew after.</summary>
        internal static PeopleDirectory.Host.SiteResponse Request(string method, string url, string login, string form = null, params string[] headers)
        {
            // Environment variables belong to the process, so the site's application domain sees
            // this login.
            Environment.SetEnvironmentVariable(SPContext.UserVariable, login);
            byte[] body = form == null ? null : System.Text.Encoding.UTF8.GetBytes(form);
            // The form type is sent only when there is a body, so the site reads it as form
            // fields.
            PeopleDirectory.Host.SiteResponse response = Agent().Request(method, url, form == null ? headers : headers.Concat(new[] { "Content-Type: application/x-www-form-urlencoded" }).ToArray(), body);
            FarmStore.Reload();
            return response;
        }

        /// <summary>
        /// The site application, started on first use over the current farm's site folder and kept for the run: every
        /// deployed site folder is the same, and each request reads the current farm (Mono crashes now and then when
        /// ASP.NET application domains come and go).
        /// </summary>
        private static SiteAgent Agent()
        {
            // Tests run one after another, because the assembly disables parallel runs. This
            // shared agent and the process-wide variables depend on that.
            return agent ?? (agent = SiteAgent.Start());
        }

        /// <summary>The farm file as saved.</summary>
        internal static XElement File()
        {
            return XDocument.Load(FarmStore.FarmFile).Root;
        }

        /// <summary>The ids of the features recorded on the site with this URL in the saved farm file.</summary>
        internal static Guid[] Features(string siteUrl)
        {
            // Single throws unless exactly one site has the URL. The URL must match exactly,
            // trailing slash included.
            return File().Descendants("Site").Single(s => (string)s.Attribute("url") == siteUrl).Elements("Feature").Select(f => new Guid((string)f.Attribute("id"))).ToArray();
        }

        /// <summary>The names of the Web Part Gallery items of the site's root web.</summary>
        internal static string[] Gallery(SPSite site)
        {
            // The names are sorted so tests can compare them with ordered arrays.
            return site.GetCatalog(SPListTemplateType.WebPartCatalog).Items.Select(i => i.Name).OrderBy(n => n).ToArray();
        }

        /// <summary>The page as a login sees it (asserting it is served).</summary>
        internal static string Get(string url, string login)
        {
            PeopleDirectory.Host.SiteResponse response = Request("GET", url, login);
            Assert.Equal(200, response.Status);
            return response.Text;
        }

        /// <summary>The values a browser posts from this form: inputs (checked ones only), selected options (the first of a drop-down when none).</summary>
        internal static List<KeyValuePair<string, string>> Fields(string html)
        {
            List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
            foreach (Match tag in Regex.Matches(html, "<input [^>]*>|<select [^>]*>.*?</select>", RegexOptions.Singleline))
            {
                // Only the opening tag is read, so option attributes are not taken for the
                // select's.
                string open = Regex.Match(tag.Value, "^<[^>]*>").Value;
                string name = WebUtility.HtmlDecode(Regex.Match(open, " name=\"([^\"]*)\"").Groups[1].Value);
                string type = Regex.Match(open, " type=\"([^\"]*)\"").Groups[1].Value;
                // Pairs are skipped as a browser skips them: unnamed or disabled fields, submit
                // and image buttons, and unchecked boxes and radios.
                if (name.Length == 0 || open.Contains("disabled=") || type == "submit" || type == "image" || ((type == "checkbox" || type == "radio") && !open.Contains("checked=")))
                {
                    continue;
                }

                if (open.StartsWith("<select", StringComparison.Ordinal))
                {
                    MatchCollection options = Regex.Matches(tag.Value, "<option ([^>]*)>");
                    List<Match> chosen = options.Cast<Match>().Where(o => o.Value.Contains("selected=")).ToList();
                    // A single-select with no option marked posts its first option. A multiple
                    // select with none marked, or an empty select, posts nothing.
                    if (chosen.Count == 0 && !open.Contains("multiple=") && options.Count > 0)
                    {
                        chosen.Add(options[0]);
                    }

                    // A multiple select gives one pair per selected option, all under one name.
                    fields.AddRange(chosen.Select(o => new KeyValuePair<string, string>(name, WebUtility.HtmlDecode(Regex.Match(o.Value, " value=\"([^\"]*)\"").Groups[1].Value))));
                }
                else
                {
                    Match value = Regex.Match(open, " value=\"([^\"]*)\"");
                    // A checked box or radio without a value posts "on", as browsers do. Other
                    // inputs without a value post an empty string.
                    fields.Add(new KeyValuePair<string, string>(name, value.Success ? WebUtility.HtmlDecode(value.Groups[1].Value) : (type == "checkbox" || type == "radio" ? "on" : string.Empty)));
                }
            }

            return fields;
        }

        /// <summary>The name of the form field (input, textarea or button) whose id ends with this.</summary>
        internal static string Field(string html, string idEnd)
        {
            // Regex.Escape makes the id end literal. A field that is not found fails the test at
            // the next line.
            string tag = Regex.Match(html, "<(input|textarea|button)[^>]* id=\"[^\"]*" + Regex.Escape(idEnd) + "\"[^>]*>").Value;
            Assert.NotEqual(string.Empty, tag);
            return WebUtility.HtmlDecode(Regex.Match(tag, " name=\"([^\"]*)\"").Groups[1].Value);
        }

        /// <summary>Posts the form of this page back as a login, with these name/value pairs set (a null value: left out).</summary>
        internal static PeopleDirectory.Host.SiteResponse PostBack(string url, string login, string html, params string[] changes)
        {
            List<KeyValuePair<string, string>> fields = Fields(html);
            for (int i = 0; i < changes.Length; i += 2)
            {
                string name = changes[i];
                // RemoveAll drops every pair of the name, e.g. all options of a multiple select,
                // so a change replaces instead of adding. A null value only removes.
                fields.RemoveAll(f => f.Key == name);
                if (changes[i + 1] != null)
                {
                    fields.Add(new KeyValuePair<string, string>(name, changes[i + 1]));
                }
            }

            // WebUtility.UrlEncode turns spaces into '+', so "Sales people" is posted as
            // "Sales+people".
            return Request("POST", url, login, string.Join("&", fields.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value))));
        }

        /// <summary>The text of the cells of the rows of the page's grid (header row left out), one array per row.</summary>
        internal static string[][] GridRows(string html)
        {
            string grid = Regex.Match(html, "<table class=\"ms-listviewtable\".*?</table>", RegexOptions.Singleline).Value;
            // Skip(1) drops the header row. Tags are stripped from each cell before it is decoded
            // and trimmed.
            return Regex.Matches(grid, "<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>().Skip(1)
                .Select(r => Regex.Matches(r.Groups[1].Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Cast<Match>().Select(c => WebUtility.HtmlDecode(Regex.Replace(c.Groups[1].Value, "<[^>]*>", string.Empty).Trim())).ToArray())
                .ToArray();
        }
    }
}

namespace PeopleDirectory.Tests
{
    using System;
    using System.IO;
    using System.Web;
    using System.Web.Hosting;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Runs test code inside the deployed site's ASP.NET application (where the product's global resources
    /// resolve), in the HttpContext of a request for a URL, as a given login.
    /// </summary>
    public class SiteAgent : MarshalByRefObject
    {
        /// <summary>Starts the site of the current farm (deployed with this test assembly in its bin).</summary>
        internal static SiteAgent Start()
        {
            // This starts a new ASP.NET application domain rooted at the farm's site folder and
            // returns a proxy to the agent made there, which is why SiteAgent derives from
            // MarshalByRefObject.
            return (SiteAgent)ApplicationHost.CreateApplicationHost(typeof(SiteAgent), "/", Path.Combine(FarmStore.FarmDir, "site"));
        }

        /// <summary>Lives as long as the test run.</summary>
        public override object InitializeLifetimeService()
        {
            // A null lease never expires. Otherwise remoting would drop the idle proxy, after five
            // minutes by default, and later calls would fail.
            return null;
        }

        /// <summary>Sends a request to the site, as the example host does.</summary>
        public PeopleDirectory.Host.SiteResponse Request(string method, string url, string[] headers, byte[] body)
        {
            return new PeopleDirectory.Host.SiteBridge().Process(method, url, headers, body);
        }

        /// <summary>Runs the code for a request of this URL; returns what it returns, or the message of what it throws.</summary>
        public string Run(string url, string login, Func<string> code)
        {
            Uri uri = new Uri(url);
            // This runs inside the site's domain, so the login is set directly instead of through
            // the environment variable.
            Microsoft.SharePoint.SPContext.CurrentLogin = login;
            FarmStore.Reload();
            // HttpRequest wants the query without its leading '?'.
            HttpContext.Current = new HttpContext(new HttpRequest(string.Empty, url, uri.Query.TrimStart('?')), new HttpResponse(TextWriter.Null));
            try
            {
                return code();
            }
            catch (Exception ex)
            {
                // A failure comes back as text, so tests can assert on it without the exception
                // crossing the domain boundary.
                return "threw " + ex.GetType().Name + ": " + ex.Message;
            }
            finally
            {
                // Both are cleared so a later run or request does not inherit this request's
                // context or login.
                HttpContext.Current = null;
                Microsoft.SharePoint.SPContext.CurrentLogin = null;
            }
        }
    }
}
