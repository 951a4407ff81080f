// Part 2: the manage properties page and the print page, through the pages the example host serves.
namespace PeopleDirectory.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using BraleTo.SharePoint.PeopleDirectory;
    using BraleTo.SharePoint.PeopleDirectory.Common;
    using PeopleDirectory.Host;
    using Xunit;

    public class PagesTests
    {
        private const string Admin = "contoso\\administrator";
        private const string Reader = "contoso\\reader";
        private const string ManageProperties = "http://localhost/_layouts/BraleTo/VelnoVo/Pages/CcManageProperties.aspx";
        private const string Print = "http://localhost/_layouts/BraleTo/VelnoVo/Pages/CcPrintPeople.aspx";

        /// <summary>The class's farm, deployed once, with a list view and a card view (page size 2, sorted by name): their ids.</summary>
        private static readonly Lazy<string[]> Views = new Lazy<string[]>(() =>
        {
            // The Lazy runs this only once, on the first read of Views.Value; tests that don't
            // need the ids call Views.Value.ToString() just to make sure the farm and views exist
            // before their requests.
            Farm.Deploy();
            string ids = Farm.Run("http://localhost/default.aspx", Admin, CreateViews);
            // CreateViews must return two numeric ids; any other text, such as Farm.Run's text for
            // a thrown exception, fails here.
            Assert.Matches("^\\d+,\\d+$", ids);
            return ids.Split(',');
        });

        /// <summary>Makes the product's lists and the two print views, as the create view page saves them.</summary>
        private static string CreateViews()
        {
            FieldCollection.EnsureList();
            SearchView.EnsureList();
            // Creates type "2" first and type "1" second, so Views.Value[0] is the type 2 view and
            // Views.Value[1] the type 1 view; the print tests use index 0 as the list view and
            // index 1 as the card view.
            return string.Join(",", new[] { "2", "1" }.Select(type => SearchView.CreateView(new Dictionary<string, string>
            {
                { Constants.ListColumnNameId, string.Empty },
                { Constants.ListColumnNameViewName, "Print " + type },
                { Constants.ListColumnNameIsDefaultView, "False" },
                { Constants.ListColumnNameShowOnlinePresence, "False" },
                { Constants.ListColumnNameShowMySiteImage, "false" },
                { Constants.ListColumnNameImageDimension, "50" },
                { Constants.ListColumnNameViewType, type },
                { Constants.ListColumnNameFilterFields, "FirstName;LastName;Department" },
                { Constants.ListColumnNameDisplayFields, "PreferredName;Title;Department;WorkEmail" },
                { Constants.ListColumnNameSortField, "PreferredName" },
                { Constants.ListColumnNameSortOrder, "1" },
                { Constants.ListColumnNamePageSize, "2" },
                { Constants.ListColumnNameShowMySiteLink, "false" },
                { Constants.ListColumnNameFilterType, "1" },
                { Constants.ListColumnNameDataSourceType, "0" },
                { Constants.ListColumnNameUserInfoListUrl, string.Empty },
            }).ToString()));
        }

        /// <summary>The preferred names of the people in the farm file whose department starts with this, by name.</summary>
        private static string[] People(string department)
        {
            // Keeps the profiles whose department starts with the given text, ignoring case (an
            // empty text keeps every profile that has a department), and orders them by preferred
            // name, ignoring case, to match the views' sort.
            return Farm.File().Descendants("Profile")
                .Select(p => p.Elements("Value").ToDictionary(v => (string)v.Attribute("name"), v => v.Value))
                .Where(p => p.ContainsKey("Department") && p["Department"].StartsWith(department, StringComparison.OrdinalIgnoreCase))
                .OrderBy(p => p["PreferredName"], StringComparer.OrdinalIgnoreCase).Select(p => p["PreferredName"]).ToArray();
        }

        /// <summary>The property names of the properties list as saved in the farm file.</summary>
        private static string[] SavedProperties()
        {
            // Reads the single PropertyName value of each item; an item with none, or with two,
            // makes Single throw.
            return Farm.File().Descendants("List").Single(l => (string)l.Attribute("title") == "CCManageProperties")
                .Elements("Item").Select(i => i.Elements("Value").Where(v => (string)v.Attribute("name") == "PropertyName").Select(v => v.Value).Single()).ToArray();
        }

        /// <summary>Posts the manage properties page back with a button and these field values (keyed by the end of their ids).</summary>
        private static SiteResponse ManagePropertiesPost(string url, string login, string button, params string[] fields)
        {
            // Gets the page first so the postback carries the page's own form fields; Farm.Field
            // maps each short id to the control's full name in that HTML.
            string html = Farm.Request("GET", url, login).Text;
            // Sending the button's name with any value is what makes the page handle the post as
            // that button's click.
            List<string> named = new List<string> { Farm.Field(html, button), "x" };
            // The remaining arguments are pairs of an id suffix and a value, so their count must
            // be even.
            for (int i = 0; i < fields.Length; i += 2)
            {
                named.Add(Farm.Field(html, fields[i]));
                named.Add(fields[i + 1]);
            }

            return Farm.PostBack(url, login, html, named.ToArray());
        }

        /// <summary>The name of the check box of the grid row of this property.</summary>
        private static string RowCheckBox(string html, string property)
        {
            // Captures the name of the chkColumn input in the cell just before the cell holding
            // the property name; when no row matches, it returns an empty string.
            return Regex.Match(html, "name=\"([^\"]*chkColumn)\"[^>]*>\\s*</td><td>" + property + "</td>").Groups[1].Value;
        }

        [Fact]
        public void ManagePropertiesGridListsThePropertiesList()
        {
            Views.Value.ToString();
            string html = Farm.Request("GET", ManageProperties, Admin).Text;
            string[] saved = SavedProperties();
            Assert.NotEmpty(saved);
            // The grid's second column holds the property names, in the same order as the list
            // items in the farm file.
            Assert.Equal(saved, Farm.GridRows(html).Select(r => r[1]));
            Assert.Equal(saved.Length, Regex.Matches(html, "chkColumn\"").Count);
            Assert.Contains("Manage People Properties", html);
        }

        [Fact]
        public void ManagePropertiesAddsAPropertyAndIgnoresAnEmptyName()
        {
            Views.Value.ToString();
            // The name is posted with spaces around it, and the item found below is matched on the
            // trimmed "Skills".
            SiteResponse added = ManagePropertiesPost(ManageProperties, Admin, "btnAddProperty", "txtPropertyName", " Skills ", "txtDisplayName", "Skills shown", "chkIsMultiValued", "on");
            XElement item = Farm.File().Descendants("Item").Single(i => i.Elements("Value").Any(v => v.Value == "Skills"));
            // The item's values in file order: name, display name, then two flags; a flag saved as
            // "1" reads as True, and the comparison ignores case.
            Assert.Equal(new[] { "Skills", "Skills shown", "True", "True" }, item.Elements("Value").Select(v => v.Value == "1" ? "True" : v.Value).ToArray(), StringComparer.OrdinalIgnoreCase);
            // The grid rendered after the post already shows the new row: an empty check box cell,
            // the name, the display name and the multivalued flag.
            Assert.Contains(new[] { string.Empty, "Skills", "Skills shown", "True" }, Farm.GridRows(added.Text));

            int count = SavedProperties().Length;
            // A name of spaces only adds nothing, so the count stays the same.
            ManagePropertiesPost(ManageProperties, Admin, "btnAddProperty", "txtPropertyName", "  ", "txtDisplayName", "Nothing");
            Assert.Equal(count, SavedProperties().Length);
        }

        [Fact]
        public void ManagePropertiesRemovesCheckedRowsOrAlerts()
        {
            Views.Value.ToString();
            ManagePropertiesPost(ManageProperties, Admin, "btnAddProperty", "txtPropertyName", "Interests");
            Assert.Contains("Interests", SavedProperties());

            string html = Farm.Request("GET", ManageProperties, Admin).Text;
            // Posts the fetched HTML back with the top remove button and only the Interests row
            // checked.
            SiteResponse removed = Farm.PostBack(ManageProperties, Admin, html, Farm.Field(html, "btnRemoveTop"), "x", RowCheckBox(html, "Interests"), "on");
            Assert.DoesNotContain("Interests", SavedProperties());
            Assert.DoesNotContain(Farm.GridRows(removed.Text), r => r[1] == "Interests");

            int count = SavedProperties().Length;
            // Removing with no row checked writes an alert script and deletes nothing.
            SiteResponse none = ManagePropertiesPost(ManageProperties, Admin, "btnRemoveBottom");
            Assert.Contains("alert('Please select at least one person.');", none.Text);
            Assert.Equal(count, SavedProperties().Length);
        }

        [Fact]
        public void ManagePropertiesCancelReturnsToALocalSourceOnly()
        {
            Views.Value.ToString();
            // A Source on the same host is followed as given: cancel answers with a 302 to exactly
            // that address.
            SiteResponse local = ManagePropertiesPost(ManageProperties + "?Source=" + WebUtility.UrlEncode("http://localhost/default.aspx?viewid=2"), Admin, "btnCancel");
            Assert.Equal(302, local.Status);
            Assert.Equal("http://localhost/default.aspx?viewid=2", local.Header("Location"));

            // A Source on another host is not followed; the redirect goes to the site root
            // instead, and TrimEnd accepts that Location with or without a trailing slash.
            SiteResponse foreign = ManagePropertiesPost(ManageProperties + "?Source=" + WebUtility.UrlEncode("http://evil.example.com/x"), Admin, "btnCancel");
            Assert.Equal(302, foreign.Status);
            Assert.Equal("http://localhost", foreign.Header("Location").TrimEnd('/'));
        }
    
        [Fact]
        public void ManagePropertiesReaderSeesTheGridButCannotChangeIt()
        {
            Views.Value.ToString();
            // Adds a row as administrator so the reader has a known row, Schools, to try to
            // remove.
            ManagePropertiesPost(ManageProperties, Admin, "btnAddProperty", "txtPropertyName", "Schools");
            string[] saved = SavedProperties();

            string html = Farm.Request("GET", ManageProperties, Reader).Text;
            Assert.Equal(saved, Farm.GridRows(html).Select(r => r[1]));
            // Both posts by the reader leave the saved properties unchanged, and each response
            // shows the query error text.
            SiteResponse added = ManagePropertiesPost(ManageProperties, Reader, "btnAddProperty", "txtPropertyName", "Pronunciations");
            SiteResponse removed = Farm.PostBack(ManageProperties, Reader, html, Farm.Field(html, "btnRemoveTop"), "x", RowCheckBox(html, "Schools"), "on");
            Assert.Equal(saved, SavedProperties());
            Assert.All(new[] { added, removed }, r => Assert.Contains("The Query Returned an Error.", r.Text));
        }

        [Fact]
        public void PrintAllItemsPrintsEveryPersonOfTheListViewFromTheFirst()
        {
            // printoption=1 prints every person of the list view in sort order, starting from the
            // first, even though start1 asks for 3 and the view's page size is 2.
            string html = Farm.Request("GET", Print + "?viewid=" + Views.Value[0] + "&start1=3&printoption=1", Admin).Text;
            // The first grid column holds the preferred name, in the same order as People returns.
            Assert.Equal(People(string.Empty), Farm.GridRows(html).Select(r => r[0]));
            Assert.Contains("<a href=\"mailto:", html);
            Assert.Contains("window.print();", html);
        }

        [Fact]
        public void PrintCurrentSearchPrintsEveryMatchAndCurrentPageOnlyThePage()
        {
            // Searches Sales departments only; more than three matches are required so that the
            // printed page differs from the full result.
            string search = Print + "?viewid=" + Views.Value[0] + "&k=" + WebUtility.UrlEncode("Department:Sales") + "&start1=3";
            string[] sales = People("Sales");
            Assert.True(sales.Length > 3);
            // printoption=2 prints every match of the search, whatever start1 and the page size
            // are.
            Assert.Equal(sales, Farm.GridRows(Farm.Request("GET", search + "&printoption=2", Admin).Text).Select(r => r[0]));
            // With start1=3 and a page size of 2, printoption=3 prints only results 3 and 4, which
            // are Skip(2).Take(2) of the full list.
            Assert.Equal(sales.Skip(2).Take(2), Farm.GridRows(Farm.Request("GET", search + "&printoption=3", Admin).Text).Select(r => r[0]));
        }

        [Fact]
        public void PrintCardViewWritesThePeopleThroughTheXslt()
        {
            // Prints the card view as the reader; the list view table class must be absent, and
            // every person's name must appear after the card view container.
            string html = Farm.Request("GET", Print + "?viewid=" + Views.Value[1] + "&start1=1&printoption=1", Reader).Text;
            string cards = html.Substring(html.IndexOf("id=\"divCardView\"", StringComparison.Ordinal));
            Assert.DoesNotContain("ms-listviewtable", html);
            Assert.All(People(string.Empty), name => Assert.Contains(name, cards));
            Assert.Contains("window.print();", html);
        }
    }
}
