// People search: user profiles and SharePoint lists, filters, sorting, paging, card view, picker matching, the
// results web part's data source; run inside the deployed site for requests as the web parts receive them.
namespace PeopleDirectory.Tests
{
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Web;
    using System.Xml.Linq;
    using BraleTo.SharePoint.PeopleDirectory;
    using BraleTo.SharePoint.PeopleDirectory.Common;
    using BraleTo.SharePoint.PeopleDirectory.WebParts;
    using Microsoft.SharePoint.Administration;
    using Xunit;

    /// <summary>The example farm with the product's lists, a profile view (id 2), a people list view (id 3) and hidden people.</summary>
    public class SearchFarm
    {
        internal const string Admin = "contoso\\administrator";
        /// <summary>
        /// The list the list-sourced view reads its people from; the filter tests also pass it
        /// directly to the list filter calls.
        /// </summary>
        internal const string PeopleList = "http://localhost/Lists/ContosoPeople";

        /// <summary>Deploys and sets the farm up as the web parts and the create view and manage people pages do.</summary>
        public SearchFarm()
        {
            // Deployment comes first because Setup runs inside the deployed site through Farm.Run.
            Farm.Deploy();
            // Setup returns the ids of its two new views. Asserting "2,3" pins the ids that the
            // viewid query strings in SearchTests depend on, so a change in view creation shows up
            // here and not as odd results in every search test.
            Assert.Equal("2,3", Farm.Run("http://localhost/default.aspx", Admin, Setup));
        }

        private static string Setup()
        {
            // The activation check and both EnsureList calls come before CreateView and
            // AddListItems so that the lists those calls write to already exist.
            SearchView.CheckFeatureActivation();
            FieldCollection.EnsureList();
            SearchView.EnsureList();
            // Created first; the constructor's assertion expects this profile view to get id 2 and
            // the list view after it to get id 3.
            int profiles = SearchView.CreateView(View("Profiles", UserDataSource.UserProfile, string.Empty));
            int people = SearchView.CreateView(View("People", UserDataSource.SharePointList, PeopleList));
            // The second argument is the data source the account is hidden from. The search
            // results show this: the account hidden with 0 is absent from profile results but
            // listed by the list view, and the one hidden with 1 is the reverse.
            PeopleManager.AddListItems(new List<string> { "contoso\\ethan.ellis" }, 0);
            PeopleManager.AddListItems(new List<string> { "contoso\\emma.evans" }, 1);
            return profiles + "," + people;
        }

        /// <summary>A list view of two people a page, sorted by name, as the create view page stores it.</summary>
        private static Dictionary<string, string> View(string name, UserDataSource dataSource, string listUrl)
        {
            // Enum settings are stored as invariant integer strings, as the create view page saves
            // them. A page size of 2 makes the three Sales matches span two pages, FreeText lets
            // the k parameter carry field:value filters, and an image dimension of 40 yields the
            // width and height the card view test expects.
            return new Dictionary<string, string>
            {
                { Constants.ListColumnNameId, string.Empty },
                { Constants.ListColumnNameViewName, name },
                { Constants.ListColumnNameIsDefaultView, "False" },
                { Constants.ListColumnNameShowOnlinePresence, "True" },
                { Constants.ListColumnNameShowMySiteImage, "True" },
                { Constants.ListColumnNameImageDimension, "40" },
                { Constants.ListColumnNameViewType, ((int)SearchResultViewType.ListView).ToString(CultureInfo.InvariantCulture) },
                { Constants.ListColumnNameFilterFields, "FirstName;LastName;Department" },
                { Constants.ListColumnNameDisplayFields, "PreferredName;Title;Department;Office" },
                { Constants.ListColumnNameSortField, "PreferredName" },
                { Constants.ListColumnNameSortOrder, ((int)SortOrder.Ascending).ToString(CultureInfo.InvariantCulture) },
                { Constants.ListColumnNamePageSize, "2" },
                { Constants.ListColumnNameShowMySiteLink, "true" },
                { Constants.ListColumnNameFilterType, ((int)SearchFilterType.FreeText).ToString(CultureInfo.InvariantCulture) },
                { Constants.ListColumnNameDataSourceType, ((int)dataSource).ToString(CultureInfo.InvariantCulture) },
                { Constants.ListColumnNameUserInfoListUrl, listUrl },
            };
        }
    }

    /// <summary>
    /// IClassFixture makes xUnit build one SearchFarm before the first test of this class and share
    /// it with all of them, so each test sees the same two views and the two hidden accounts.
    /// </summary>
    public class SearchTests : IClassFixture<SearchFarm>
    {
        private const string Admin = SearchFarm.Admin;
        /// <summary>
        /// Both base URLs end in '&amp;' so a test can append more parameters directly.
        /// </summary>
        private const string Profiles = "http://localhost/default.aspx?viewid=2&";
        private const string People = "http://localhost/default.aspx?viewid=3&";

        // first names starting with E in Sales: Erin Editor, Emma Evans, Edward Young, Ethan Ellis (hidden from profiles)
        private const string SalesE = "k=FirstName%3AE*+Department%3ASales*&";

        [Fact]
        public void ProfileSearchReturnsTheAskedPageSortedWithoutHiddenPeople()
        {
            // With page size 2 and ascending order the first page holds two names, while the total
            // still counts all three matches.
            Assert.Equal("3:Edward Young,Emma Evans", Farm.Run(Profiles + SalesE, Admin, Search));
            // start1 is the 1-based position of the first record, so 3 yields only the last of the
            // three matches.
            Assert.Equal("3:Erin Editor", Farm.Run(Profiles + SalesE + "start1=3", Admin, Search));
            // listsortorder=2 overrides the view's ascending order, and the names come back
            // reversed.
            Assert.Equal("3:Erin Editor,Emma Evans", Farm.Run(Profiles + SalesE + "listsortfield=PreferredName&listsortorder=2", Admin, Search));
            // When nothing matches, the total is 0 and Join gives an empty string, leaving just
            // "0:".
            Assert.Equal("0:", Farm.Run(Profiles + "k=FirstName%3AZ*", Admin, Search));

            // the search of all matches, from the first
            Assert.Equal("3:Edward Young,Emma Evans,Erin Editor", Farm.Run(Profiles + SalesE, Admin, () =>
            {
                SearchView view;
                SearchProcessor processor = new SearchProcessor(Parse(HttpContext.Current.Request.QueryString, out view));
                // Search(true) fills SearchResult with every match from the first one instead of
                // one page, so all three names appear despite the page size of 2.
                processor.Search(true);
                return processor.TotalRecordCount + ":" + Join(processor.SearchResult, "PreferredName");
            }));
        }

        [Fact]
        public void ListSearchPagesThroughTheListWithoutHiddenPeople()
        {
            // The list source hides a different account than the profile source does, so the same
            // filter returns a different set of three.
            Assert.Equal("3:Edward Young,Erin Editor", Farm.Run(People + SalesE, Admin, Search));

            // the next page's position as the results web part writes it from the last and first rows of this page
            string next = "start1=" + HttpUtility.UrlEncode("Paged=TRUE~p_PreferredName=Erin Editor~p_ID=2~PageFirstRow=6") + "&page=2";
            // The second page holds the one remaining match, and IsEndOfList adds ":end".
            Assert.Equal("3:Ethan Ellis:end", Farm.Run(People + SalesE + next, Admin, Search));
            Assert.Equal("3:Ethan Ellis,Erin Editor", Farm.Run(People + SalesE + "listsortfield=PreferredName&listsortorder=2", Admin, Search));
            // An empty list result also counts as the end of the list.
            Assert.Equal("0::end", Farm.Run(People + "k=FirstName%3AZ*", Admin, Search));
            // A bare word without a field prefix still returns list results, 13 here, and the
            // first page shows two of them.
            Assert.Equal("13:Adam Brooks,Alice Anderson", Farm.Run(People + "k=hello", Admin, Search));
        }

        [Fact]
        public void CardViewRendersOneCardPerPersonOfThePage()
        {
            string html = Farm.Run(Profiles + SalesE, Admin, CardView);
            // Splitting on the card class and subtracting one counts its occurrences: two cards,
            // one for each row of the page.
            Assert.Equal(2, html.Split(new[] { "class=\"pd-card\"" }, System.StringSplitOptions.None).Length - 1);
            // The account's backslash appears in the person link as %5C.
            Assert.Contains("<a href=\"http://localhost/Person.aspx?accountname=contoso%5Cedward.young\">Edward Young</a>", html);
            Assert.Contains("<img alt=\"Edward Young\" width=\"40\" height=\"40\"", html);
            // The presence markup is present because the view sets ShowOnlinePresence to True.
            Assert.Contains("sip=\"edward.young@contoso.com\" onload=\"IMNRC(this.getAttribute('sip'));\"", html);
            Assert.Contains("Job Title: </span>Sales Director</div>", html);

            html = Farm.Run(People + SalesE, Admin, CardView);
            Assert.Contains("<div class=\"pd-card-name\">Erin Editor</div>", html);
            Assert.Contains("Office: </span>Tokyo</div>", html);
            // The account hidden only from profiles sorts onto the list's second page, so its
            // absence shows that only the current page is rendered.
            Assert.DoesNotContain("Ethan", html);

            // With no matches, the writer stays empty and CardView returns before any XSLT runs.
            Assert.Equal(string.Empty, Farm.Run(Profiles + "k=FirstName%3AZ*", Admin, CardView));
        }

        [Fact]
        public void SearchQueryStringCarriesTheParsedFiltersAndTheOtherParameters()
        {
            // Decoded, the k value mixes a quoted two-word value, a prefix filter and a free-text
            // word.
            string k = "k=" + HttpUtility.UrlEncode("FirstName:\"Ann Marie\" Department:Sales* hello") + "&start1=3&listsortfield=Office";
            string[] result = Farm.Run(Profiles + k, Admin, RoundTrip).Split('\n');
            // The parsed pairs leave out the free-text word, drop the quotes and keep the trailing
            // '*'.
            Assert.Equal("FirstName=Ann Marie|Department=Sales*", result[0]);
            // Parsing the generated query string a second time yields the same pairs, so the round
            // trip loses no filter.
            Assert.Equal(result[0], result[1]);
            // The rebuilt k keeps only the filters, encoded with lower-case escapes. start1 and
            // listsortfield are carried over, and the viewid from the extra dictionary lands
            // between them.
            Assert.Equal("k=+FirstName%3a%22Ann+Marie%22+Department%3aSales*&start1=3&viewid=2&listsortfield=Office", result[2]);
        }

        [Fact]
        public void FilterValuesAreTheDistinctValuesLessThoseOfHiddenPeople()
        {
            string[] result = Farm.Run(Profiles, Admin, Filters).Split('\n');
            // Distinct departments, in alphabetical order.
            Assert.Equal("Engineering,Finance,IT,Marketing,Sales", result[0]);
            // The profile name drop-down leaves out both hidden accounts, whichever data source
            // each was hidden from.
            Assert.Equal(12, result[1].Split(',').Length);
            Assert.DoesNotContain("Ethan Ellis", result[1]);
            Assert.DoesNotContain("Emma Evans", result[1]);
            // The list's offices come in first-seen order, not sorted.
            Assert.Equal("Seattle,London,Tokyo", result[2]);
            Assert.Equal(13, result[3].Split(',').Length);
            Assert.DoesNotContain("emma.evans", result[3]);
            // The list's account drop-down leaves out only the account hidden from the list
            // source; the one hidden from profiles stays.
            Assert.Contains("contoso\\ethan.ellis", result[3]);
            Assert.Equal(14, result[4].Split(',').Length);

            // a calculated column's values ("string;#value") are offered once each
            Assert.Equal("West,East", Farm.Run(Profiles, Admin, () =>
            {
                // This edits the farm store in memory: it adds a calculated Region column and
                // gives each item West when one of its values is Seattle, otherwise East.
                XElement list = FarmStore.Root.Descendants("List").Single(l => (string)l.Attribute("title") == "Contoso People");
                list.Add(new XElement("Field", new XAttribute("name", "Region"), new XAttribute("displayName", "Region"), new XAttribute("type", "Calculated")));
                foreach (XElement item in list.Elements("Item"))
                {
                    item.Add(new XElement("Value", new XAttribute("name", "Region"), "string;#" + (item.Elements("Value").Any(v => v.Value == "Seattle") ? "West" : "East")));
                }

                // With null for the hidden people, every item counts. The "string;#" prefix is
                // stripped, and each value is offered once, in first-seen order.
                return Join(SearchFilters.GetFilterFromList("Region", null, SearchFarm.PeopleList), "Region");
            }));
        }

        [Fact]
        public void PickerMatchesNamePrefixesAndGroupsByExactName()
        {
            // Accounts whose names start with the letter are listed; the two hidden accounts are
            // absent from the matches.
            Assert.Equal("Match:contoso\\editor,contoso\\edward.young,contoso\\eva.martinez", Farm.Run(Profiles + "match=E", Admin, Picker));
            // The '+' decodes to a space, and the lower-case text still matches the group's exact
            // name.
            Assert.Equal("Match:Sales Team", Farm.Run(Profiles + "match=sales+team", Admin, Picker));
            // A group name prefix alone does not match, so the result is NoMatch with no rows.
            Assert.Equal("NoMatch:", Farm.Run(Profiles + "match=Sales", Admin, Picker));
            // An account already in the manage people list gives AddedInList instead of a match.
            Assert.Equal("AddedInList:", Farm.Run(Profiles + "match=Ethan", Admin, Picker));
        }

        [Fact]
        public void ResultsDataSourceReturnsThePageAndTheTotal()
        {
            Assert.Equal("3:Erin Editor,Emma Evans", Farm.Run(Profiles + SalesE + "listsortfield=PreferredName&listsortorder=2", Admin, DataSource));
            // The ObjectDataSource path returns the same page and total as the direct search for
            // both data sources.
            Assert.Equal("3:Ethan Ellis,Erin Editor", Farm.Run(People + SalesE + "listsortfield=PreferredName&listsortorder=2", Admin, DataSource));
        }

        private static string Join(DataTable table, string column)
        {
            // A null table is treated like an empty one, so callers can print results that were
            // never filled.
            return table == null ? string.Empty : string.Join(",", table.Rows.Cast<DataRow>().Select(r => r[column].ToString()));
        }

        private static SearchInfo Parse(NameValueCollection query, out SearchView view)
        {
            view = SearchView.Parse(query);
            SearchInfo info = SearchInfo.Parse(query, view);
            // The scope is set after parsing, so every SearchProcessor in these tests searches the
            // people scope.
            info.Scope = Constants.PeopleScope;
            return info;
        }

        /// <summary>The results web part's search: total, names of the page, and whether the list ended.</summary>
        private static string Search()
        {
            SearchView view;
            SearchProcessor processor = new SearchProcessor(Parse(HttpContext.Current.Request.QueryString, out view));
            processor.Search();
            string result = processor.TotalRecordCount + ":" + Join(processor.SearchResult, "PreferredName");
            // ":end" is added only for list-sourced views, so the expected profile strings are
            // always just total and names.
            return view.DataSource == UserDataSource.SharePointList && processor.IsEndOfList ? result + ":end" : result;
        }

        /// <summary>The results web part's card view.</summary>
        private static string CardView()
        {
            SearchView view;
            SearchProcessor processor = new SearchProcessor(Parse(HttpContext.Current.Request.QueryString, out view));
            using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                // Search(writer) writes the page as XML, or nothing when there are no matches.
                processor.Search(writer);
                string xml = writer.ToString();
                return xml.Length == 0 ? xml : XsltTransformation.GetTransformedHtml(xml, view.Xslt, XsltTransformation.CreateXsltArgumentList(view));
            }
        }

        /// <summary>The filters web part's redirect query string, and the filters parsed from it again.</summary>
        private static string RoundTrip()
        {
            NameValueCollection query = HttpContext.Current.Request.QueryString;
            SearchView view;
            SearchProcessor processor = new SearchProcessor(Parse(query, out view));
            // ParsedFilterValuePairs is read only after ParsePredicatesAndFreeText has filled it.
            processor.ParsePredicatesAndFreeText();
            Dictionary<string, string> filters = processor.ParsedFilterValuePairs;
            // The extra dictionary adds viewid to the parameters copied from the current query.
            string queryString = processor.GetSearchQueryString(filters, query, new Dictionary<string, string> { { Constants.QsViewId, "2" } });

            // The generated string is parsed as a fresh query, the way the filters web part's
            // redirect target would receive it.
            SearchProcessor again = new SearchProcessor(Parse(HttpUtility.ParseQueryString(queryString), out view));
            again.ParsePredicatesAndFreeText();
            return string.Join("|", filters.Select(p => p.Key + "=" + p.Value)) + "\n"
                + string.Join("|", again.ParsedFilterValuePairs.Select(p => p.Key + "=" + p.Value)) + "\n" + queryString;
        }

        /// <summary>The filters web part's drop-down values: profiles, then the people list.</summary>
        private static string Filters()
        {
            // Profile drop-downs take the hidden accounts from GetManagePeople, and list
            // drop-downs take them from GetManagePeopleSPList; a newline separates each column's
            // values.
            return Join(SearchFilters.GetFilter("Department", SearchProcessor.GetManagePeople()), "Department") + "\n"
                + Join(SearchFilters.GetFilter("PreferredName", SearchProcessor.GetManagePeople()), "PreferredName") + "\n"
                + Join(SearchFilters.GetFilterFromList("Office", SearchProcessor.GetManagePeopleSPList(), SearchFarm.PeopleList), "Office") + "\n"
                + Join(SearchFilters.GetFilterFromList("AccountName", SearchProcessor.GetManagePeopleSPList(), SearchFarm.PeopleList), "AccountName") + "\n"
                + Join(SearchFilters.GetFilterFromList("WorkEmail", SearchProcessor.GetManagePeopleSPList(), SearchFarm.PeopleList), "WorkEmail");
        }

        /// <summary>The manage people page's picker.</summary>
        private static string Picker()
        {
            string result;
            // The out parameter reports how the text was matched: Match, NoMatch or AddedInList.
            DataTable people = PeopleManager.GetMatchingPeople(HttpContext.Current.Request.QueryString["match"], out result);
            return result + ":" + Join(people, Constants.PropertyNameAccountName);
        }

        /// <summary>The list view's ObjectDataSource: GetData with the web part's parameters, then GetCount.</summary>
        private static string DataSource()
        {
            NameValueCollection query = HttpContext.Current.Request.QueryString;
            DataTableWrapper wrapper = new DataTableWrapper();
            // The start position 0 asks for the first page, with the sort field and order taken
            // from the query, as the web part passes them.
            DataTable page = wrapper.GetData(query, query["listsortfield"], Utilities.ConvertStringToSortOrder(query["listsortorder"]), 0);
            // GetCount is given Descending here, yet the total matches what GetData's sort
            // produced.
            return wrapper.GetCount(query, query["listsortfield"], SortOrder.Descending) + ":" + Join(page, "PreferredName");
        }
    }
}
