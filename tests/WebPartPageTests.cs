// Part 2: the web part page (licence check, tool pane), the manage people page and the people picker, through the pages the example host serves.
namespace PeopleDirectory.Tests
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using BraleTo.SharePoint.PeopleDirectory.Controls;
    using PeopleDirectory.Host;
    using Xunit;

    public class WebPartPageTests
    {
        private const string Admin = "contoso\\administrator";
        private const string Page = "http://localhost/default.aspx";
        private const string ManagePeople = "http://localhost/_layouts/BraleTo/VelnoVo/Pages/CcManagePeople.aspx";
        /// <summary>
        /// The exact markup the first web part renders in place of its content when the licence is
        /// refused.
        /// </summary>
        private const string LicenceRefused = "<div class=\"ms-error\">The product licence could not be verified.</div>";

        /// <summary>The class's farm, deployed once.</summary>
        private static readonly Lazy<string> Deployed = new Lazy<string>(Farm.Deploy);

        /// <summary>The picker page as the manage people page's Browse link opens it.</summary>
        private static string Picker
        {
            // The assembly-qualified type name is URL-encoded so that its commas, spaces and
            // equals signs survive as a single parameter value.
            get { return "http://localhost/_layouts/Picker.aspx?PickerDialogType=" + WebUtility.UrlEncode(typeof(CustomPickerDialog).AssemblyQualifiedName) + "&MultiSelect=True&EditorId=opener"; }
        }

        /// <summary>Posts a page back as the administrator: its form with these fields set, each named by the end of its id (or by its name when it holds a '$').</summary>
        private static string PostBack(string url, string html, params string[] fields)
        {
            // The fields come as name/value pairs, so even indexes hold names and odd indexes hold
            // values.
            string[] named = new string[fields.Length];
            for (int i = 0; i < fields.Length; i += 2)
            {
                // A name that holds '$' is already a full control name; any other name is resolved
                // to the control's full name from the page's markup.
                named[i] = fields[i].Contains("$") ? fields[i] : Farm.Field(html, fields[i]);
                named[i + 1] = fields[i + 1];
            }

            SiteResponse response = Farm.PostBack(url, Admin, html, named);
            // Any status other than 200 fails the test here, before the returned page is read.
            Assert.Equal(200, response.Status);
            return response.Text;
        }

        /// <summary>The accounts in the manage people list, as saved in the farm file, with their data source.</summary>
        private static string[] Hidden()
        {
            // This reads the saved farm file instead of a page. Sorting each item's values by name
            // turns each item into "account:datasource", as the assertions expect.
            return Farm.File().Descendants("List").Single(l => (string)l.Attribute("title") == "CCManagePeople").Elements("Item")
                .Select(i => string.Join(":", i.Elements("Value").OrderBy(v => (string)v.Attribute("name")).Select(v => v.Value))).ToArray();
        }

        /// <summary>The text of the entity editor's entities (resolved ones as shown, unresolved ones with their matches) and its error message.</summary>
        private static string Entities(string html, string editorId)
        {
            // Group 1 captures what follows the editor's table in its container: an optional
            // entities div and an optional error span, either of which may be absent.
            string editor = Regex.Match(html, "id=\"[^\"]*" + editorId + "_container\"><table.*?</table>((<div class=\"ms-entityeditor-entities\">.*?</div>)?(<span class=\"ms-error\">[^<]*</span>)?)</div>", RegexOptions.Singleline).Groups[1].Value;
            // Tags are stripped before decoding, so an encoded '<' in the text is not taken for a
            // tag.
            return WebUtility.HtmlDecode(Regex.Replace(editor, "<[^>]*>", string.Empty)).Trim();
        }

        [Fact]
        public void BothWebPartsStopAtTheRefusedLicence()
        {
            // Reading the Lazy deploys the farm on first use; later tests reuse that deployment.
            string unused = Deployed.Value;
            foreach (string url in new[] { Page, Page + "?viewid=1&k=FirstName%3AE&start1=1" })
            {
                string html = Farm.Get(url, Admin);
                string zone = Regex.Match(html, "<td valign=\"top\" id=\"WebPartZone\">(.*?)</td>", RegexOptions.Singleline).Groups[1].Value;
                // Each web part body is cut at the start of the next one or at the end of the
                // zone.
                string[] parts = Regex.Matches(zone, "<div class=\"ms-WPBody\">(.*?)</div>\\s*(?=<div class=\"ms-WPBody\">|$)", RegexOptions.Singleline).Cast<Match>().Select(m => m.Groups[1].Value.Trim()).ToArray();
                // The first web part shows the refusal, and the second renders nothing.
                Assert.Equal(new[] { LicenceRefused, string.Empty }, parts);
                Assert.DoesNotContain("ms-ToolPane", html);
            }
        }

        [Fact]
        public void ToolPaneShowsProductInformationBesideTheStandardToolParts()
        {
            string unused = Deployed.Value;
            // ToolPaneView=2 is the SharePoint parameter that opens the tool pane for editing.
            string html = Farm.Get(Page + "?ToolPaneView=2", Admin);
            string filters = Regex.Match(html, "<div class=\"ms-ToolPane\" id=\"FiltersToolPane\">.*?(?=<div class=\"ms-ToolPane\"|$)", RegexOptions.Singleline).Value;
            string[] titles = Regex.Matches(filters, "<div class=\"ms-TPHeader\">([^<]*)</div>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            // The product's tool part comes before the standard Miscellaneous and Appearance
            // parts.
            Assert.Equal(new[] { "velnoVo", "Miscellaneous", "Appearance" }, titles);
            Assert.Contains("<a href=\"http://store.example\" target=\"_blank\">http://store.example</a>", filters);
            Assert.Contains("People Directory 1.0", filters);
            Assert.Contains("value=\"Contoso Owners\"", filters);
        }

        [Fact]
        public void ManagePeopleFromProfilesChecksNamesHidesAndUnhides()
        {
            string unused = Deployed.Value;
            string html = Farm.Get(ManagePeople, Admin);
            string checkedNames = PostBack(ManagePeople, html, "entityPickerCustom", "Erin; edward", "entityPickerCustom_checkNames", "1");
            // An ambiguous name stays unresolved and lists its match in parentheses; a unique one
            // resolves to the account; the message follows.
            Assert.Equal("Erin (editor); contoso\\edward.young; No exact match was found.", Entities(checkedNames, "entityPickerCustom"));

            string added = PostBack(ManagePeople, html, "entityPickerCustom", "edward", "btnManagePeople", "Add");
            // A profile account added to the list shows its account and work email, and it is
            // saved with data source 0.
            Assert.Contains(new[] { string.Empty, "contoso\\edward.young", "edward.young@contoso.com" }, Farm.GridRows(added));
            Assert.Contains("contoso\\edward.young:0", Hidden());
            Assert.Equal(string.Empty, Entities(added, "entityPickerCustom"));

            // Posting from the page after the add finds the account already hidden; the result is
            // an error and no second item.
            string again = PostBack(ManagePeople, added, "entityPickerCustom", "edward", "btnManagePeople", "Add");
            Assert.Equal("edward; This Person is Already in the list", Entities(again, "entityPickerCustom"));
            Assert.Single(Hidden(), h => h.StartsWith("contoso\\edward.young", StringComparison.Ordinal));

            // This finds the row checkbox whose next cell holds the account, so the right row is
            // removed.
            string box = Regex.Match(added, "name=\"([^\"]*chkColumn)\"[^>]*>\\s*</td><td><span>contoso\\\\edward.young</span>").Groups[1].Value;
            string removed = PostBack(ManagePeople, added, box, "on", "btnRemoveBottom", "Remove");
            Assert.DoesNotContain(Farm.GridRows(removed), r => r.Contains("contoso\\edward.young"));
            Assert.DoesNotContain(Hidden(), h => h.StartsWith("contoso\\edward.young", StringComparison.Ordinal));
        }

        [Fact]
        public void ManagePeopleFromAListTakesSemicolonSeparatedAccounts()
        {
            string unused = Deployed.Value;
            // Posting the second radio button as __EVENTTARGET switches to the list source, and
            // the entity picker gives way to a text box.
            string html = PostBack(ManagePeople, Farm.Get(ManagePeople, Admin), "ctl00$PlaceHolderMain$rblDataSource", "1", "__EVENTTARGET", "ctl00$PlaceHolderMain$rblDataSource$1");
            Assert.DoesNotContain("entityPickerCustom", html);

            // Input made only of spaces counts as empty.
            string empty = PostBack(ManagePeople, html, "txtManagePeople", " ", "btnManagePeople", "Add");
            Assert.Contains(">Please enter at least one account.</span>", empty);

            string added = PostBack(ManagePeople, html, "txtManagePeople", "contoso\\Ryan.Roberts; ;contoso\\amy.chen;", "btnManagePeople", "Add");
            // Entries are split on ';', blanks are skipped, and accounts are trimmed and
            // lower-cased.
            Assert.Equal(new[] { "contoso\\ryan.roberts", "contoso\\amy.chen" }, Farm.GridRows(added).Select(r => r[1]).ToArray());
            Assert.Contains("contoso\\ryan.roberts:1", Hidden());
            Assert.Contains("contoso\\amy.chen:1", Hidden());
        }

        [Fact]
        public void PickerSearchLeavesHiddenPeopleOutAndAChosenRowBecomesAnEntity()
        {
            string unused = Deployed.Value;
            // An account is hidden first, so the picker search below has one to leave out.
            PostBack(ManagePeople, Farm.Get(ManagePeople, Admin), "entityPickerCustom", "david", "btnManagePeople", "Add");
            string html = Farm.Get(Picker, Admin);
            string found = PostBack(Picker, html, "Query_QueryText", "d", "Query_Search", "Search");
            string[] keys = Regex.Matches(found, "<tr class=\"ms-pickerresultrow\"[^>]* data-key=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            // Only one account matches, so the hidden one is not among the picker's rows.
            Assert.Equal(new[] { "daniel.scott" }, keys);
            Assert.Contains("1 found", found);

            // Posting the row key into the editor and checking names resolves it to the full
            // account, shown with a trailing ';'.
            string chosen = PostBack(Picker, found, "PickerDialog_Editor", keys[0], "PickerDialog_Editor_checkNames", "1");
            Assert.Equal("contoso\\daniel.scott;", Entities(chosen, "PickerDialog_Editor"));
        }
    }
}
