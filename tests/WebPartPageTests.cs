// Part 2: the web part page (licence check, tool pane), the manage people page and the people picker, through the pages the example host serves.
namespace PeopleDirectory.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using BraleTo.SharePoint.PeopleDirectory;
    using BraleTo.SharePoint.PeopleDirectory.Controls;
    using PeopleDirectory.Host;
    using Xunit;

    public class WebPartPageTests
    {
        private const string Admin = "contoso\\administrator";
        private const string Page = "http://localhost/default.aspx";
        private const string ManagePeople = "http://localhost/_layouts/BraleTo/VelnoVo/Pages/CcManagePeople.aspx";
        private const string LicenceRefused = "<div class=\"ms-error\">The product licence could not be verified.</div>";

        /// <summary>A deployed farm whose manage people list exists, as the web parts leave it once their licence check passes.</summary>
        private static readonly Lazy<string> Deployed = new Lazy<string>(() =>
        {
            string dir = Farm.Deploy();
            Assert.Equal("ok", Farm.Run(Page, Admin, EnsureManagePeopleList));
            return dir;
        });

        /// <summary>The picker page as the manage people page's Browse link opens it.</summary>
        private static string Picker
        {
            get { return "http://localhost/_layouts/Picker.aspx?PickerDialogType=" + WebUtility.UrlEncode(typeof(CustomPickerDialog).AssemblyQualifiedName) + "&MultiSelect=True&EditorId=opener"; }
        }

        /// <summary>Ensures the manage people list (what the web parts do once their licence check passes).</summary>
        private static string EnsureManagePeopleList()
        {
            PeopleManager.EnsureList();
            return "ok";
        }

        /// <summary>The text of the cells of the grid rows of a page (header row left out), one array per row.</summary>
        private static string[][] GridRows(string html)
        {
            string grid = Regex.Match(html, "<table class=\"ms-listviewtable\".*?</table>", RegexOptions.Singleline).Value;
            return Regex.Matches(grid, "<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>().Skip(1)
                .Select(r => Regex.Matches(r.Groups[1].Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Cast<Match>().Select(c => WebUtility.HtmlDecode(Regex.Replace(c.Groups[1].Value, "<[^>]*>", string.Empty).Trim())).ToArray())
                .ToArray();
        }

        /// <summary>The name of the form field (input, textarea or button) whose id ends with this.</summary>
        private static string Field(string html, string idEnd)
        {
            string tag = Regex.Match(html, "<(input|textarea|button)[^>]* id=\"[^\"]*" + Regex.Escape(idEnd) + "\"[^>]*>").Value;
            Assert.NotEqual(string.Empty, tag);
            return WebUtility.HtmlDecode(Regex.Match(tag, " name=\"([^\"]*)\"").Groups[1].Value);
        }

        /// <summary>Posts a page back: its hidden fields plus these fields, each named by the end of its id (or by its name when it holds a '$').</summary>
        private static string PostBack(string url, string html, params string[] fields)
        {
            Dictionary<string, string> form = Regex.Matches(html, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
            for (int i = 0; i < fields.Length; i += 2)
            {
                form[fields[i].Contains("$") ? fields[i] : Field(html, fields[i])] = fields[i + 1];
            }

            string body = string.Join("&", form.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value)));
            SiteResponse response = Farm.Request("POST", url, Admin, body);
            Assert.Equal(200, response.Status);
            return response.Text;
        }

        /// <summary>Gets a page as the administrator.</summary>
        private static string Get(string url)
        {
            SiteResponse response = Farm.Request("GET", url, Admin);
            Assert.Equal(200, response.Status);
            return response.Text;
        }

        /// <summary>The accounts in the manage people list, as saved in the farm file, with their data source.</summary>
        private static string[] Hidden()
        {
            return Farm.File().Descendants("List").Single(l => (string)l.Attribute("title") == "CCManagePeople").Elements("Item")
                .Select(i => string.Join(":", i.Elements("Value").OrderBy(v => (string)v.Attribute("name")).Select(v => v.Value))).ToArray();
        }

        /// <summary>The text of the entity editor's entities (resolved ones as shown, unresolved ones with their matches) and its error message.</summary>
        private static string Entities(string html, string editorId)
        {
            string editor = Regex.Match(html, "id=\"[^\"]*" + editorId + "_container\"><table.*?</table>((<div class=\"ms-entityeditor-entities\">.*?</div>)?(<span class=\"ms-error\">[^<]*</span>)?)</div>", RegexOptions.Singleline).Groups[1].Value;
            return WebUtility.HtmlDecode(Regex.Replace(editor, "<[^>]*>", string.Empty)).Trim();
        }

        [Fact]
        public void BothWebPartsStopAtTheRefusedLicence()
        {
            string unused = Deployed.Value;
            foreach (string url in new[] { Page, Page + "?viewid=1&k=FirstName%3AE&start1=1" })
            {
                string html = Get(url);
                string zone = Regex.Match(html, "<td valign=\"top\" id=\"WebPartZone\">(.*?)</td>", RegexOptions.Singleline).Groups[1].Value;
                string[] parts = Regex.Matches(zone, "<div class=\"ms-WPBody\">(.*?)</div>\\s*(?=<div class=\"ms-WPBody\">|$)", RegexOptions.Singleline).Cast<Match>().Select(m => m.Groups[1].Value.Trim()).ToArray();
                Assert.Equal(new[] { LicenceRefused, string.Empty }, parts);
                Assert.DoesNotContain("ms-ToolPane", html);
            }
        }

        [Fact]
        public void ToolPaneShowsProductInformationBesideTheStandardToolParts()
        {
            string unused = Deployed.Value;
            string html = Get(Page + "?ToolPaneView=2");
            string filters = Regex.Match(html, "<div class=\"ms-ToolPane\" id=\"FiltersToolPane\">.*?(?=<div class=\"ms-ToolPane\"|$)", RegexOptions.Singleline).Value;
            string[] titles = Regex.Matches(filters, "<div class=\"ms-TPHeader\">([^<]*)</div>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(new[] { "velnoVo", "Miscellaneous", "Appearance" }, titles);
            Assert.Contains("<a href=\"http://store.example\" target=\"_blank\">http://store.example</a>", filters);
            Assert.Contains("People Directory 1.0", filters);
            Assert.Contains("value=\"Contoso Owners\"", filters);
        }

        [Fact]
        public void ManagePeopleFromProfilesChecksNamesHidesAndUnhides()
        {
            string unused = Deployed.Value;
            string html = Get(ManagePeople);
            string checkedNames = PostBack(ManagePeople, html, "entityPickerCustom", "Erin; edward", "entityPickerCustom_checkNames", "1");
            Assert.Equal("Erin (editor); contoso\\edward.young; No exact match was found.", Entities(checkedNames, "entityPickerCustom"));

            string added = PostBack(ManagePeople, html, "entityPickerCustom", "edward", "btnManagePeople", "Add");
            Assert.Contains(new[] { string.Empty, "contoso\\edward.young", "edward.young@contoso.com" }, GridRows(added));
            Assert.Contains("contoso\\edward.young:0", Hidden());
            Assert.Equal(string.Empty, Entities(added, "entityPickerCustom"));

            string again = PostBack(ManagePeople, added, "entityPickerCustom", "edward", "btnManagePeople", "Add");
            Assert.Equal("edward; This Person is Already in the list", Entities(again, "entityPickerCustom"));
            Assert.Single(Hidden(), h => h.StartsWith("contoso\\edward.young", StringComparison.Ordinal));

            string box = Regex.Match(added, "name=\"([^\"]*chkColumn)\"[^>]*>\\s*</td><td><span>contoso\\\\edward.young</span>").Groups[1].Value;
            string removed = PostBack(ManagePeople, added, box, "on", "btnRemoveBottom", "Remove");
            Assert.DoesNotContain(GridRows(removed), r => r.Contains("contoso\\edward.young"));
            Assert.DoesNotContain(Hidden(), h => h.StartsWith("contoso\\edward.young", StringComparison.Ordinal));
        }

        [Fact]
        public void ManagePeopleFromAListTakesSemicolonSeparatedAccounts()
        {
            string unused = Deployed.Value;
            string html = PostBack(ManagePeople, Get(ManagePeople), "ctl00$PlaceHolderMain$rblDataSource", "1", "__EVENTTARGET", "ctl00$PlaceHolderMain$rblDataSource$1");
            Assert.DoesNotContain("entityPickerCustom", html);

            string empty = PostBack(ManagePeople, html, "txtManagePeople", " ", "btnManagePeople", "Add");
            Assert.Contains(">Please enter at least one account.</span>", empty);

            string added = PostBack(ManagePeople, html, "txtManagePeople", "contoso\\Ryan.Roberts; ;contoso\\amy.chen;", "btnManagePeople", "Add");
            Assert.Equal(new[] { "contoso\\ryan.roberts", "contoso\\amy.chen" }, GridRows(added).Select(r => r[1]).ToArray());
            Assert.Contains("contoso\\ryan.roberts:1", Hidden());
            Assert.Contains("contoso\\amy.chen:1", Hidden());
        }

        [Fact]
        public void PickerSearchLeavesHiddenPeopleOutAndAChosenRowBecomesAnEntity()
        {
            string unused = Deployed.Value;
            PostBack(ManagePeople, Get(ManagePeople), "entityPickerCustom", "david", "btnManagePeople", "Add");
            string html = Get(Picker);
            string found = PostBack(Picker, html, "Query_QueryText", "d", "Query_Search", "Search");
            string[] keys = Regex.Matches(found, "<tr class=\"ms-pickerresultrow\"[^>]* data-key=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(new[] { "daniel.scott" }, keys);
            Assert.Contains("1 found", found);

            string chosen = PostBack(Picker, found, "PickerDialog_Editor", keys[0], "PickerDialog_Editor_checkNames", "1");
            Assert.Equal("contoso\\daniel.scott;", Entities(chosen, "PickerDialog_Editor"));
        }
    }
}
