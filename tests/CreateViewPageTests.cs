// The create / modify / delete view page (CcCreateView.aspx), opened and submitted through the example host as a
// browser would (its script's part done by hand: the hidden fields the page keeps beside its list boxes).
namespace PeopleDirectory.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using BraleTo.SharePoint.PeopleDirectory.Common;
    using Xunit;

    /// <summary>One deployed farm for the create view page tests.</summary>
    public class CreateViewPageFarm
    {
        /// <summary>Deploys the farm.</summary>
        public CreateViewPageFarm()
        {
            // Farm.Deploy creates a new temporary folder, points the process's farm at it and
            // deploys into it. xUnit builds this fixture once for the test class, so every test in
            // the class shares this farm and the views that earlier tests saved.
            this.Dir = Farm.Deploy();
        }

        /// <summary>The farm folder.</summary>
        public string Dir { get; private set; }

        /// <summary>Makes this farm the current one again (another test class may have deployed another).</summary>
        public void Use()
        {
            // Another class's fixture may have pointed the environment variable at its own folder,
            // so setting it back and reloading makes FarmStore read this class's farm. The
            // assembly turns off test parallelization, so no other class switches the farm during
            // a test.
            Environment.SetEnvironmentVariable(Microsoft.SharePoint.Administration.FarmStore.FarmDirVariable, this.Dir);
            Microsoft.SharePoint.Administration.FarmStore.Reload();
        }
    }

    /// <summary>
    /// Each test works only through requests: it GETs the form, posts it back with a few fields
    /// changed, then reads the saved view list straight from the farm file. Since the farm is
    /// shared, each test uses its own view names and compares counts taken before and after, not
    /// absolute counts.
    /// </summary>
    public class CreateViewPageTests : IClassFixture<CreateViewPageFarm>
    {
        private const string Page = "http://localhost/_layouts/BraleTo/VelnoVo/Pages/CcCreateView.aspx";
        private const string Source = "http://localhost/default.aspx";
        private const string Administrator = @"contoso\administrator";
        private const string Reader = @"contoso\reader";
        /// <summary>
        /// ASP.NET gives this prefix to the names of controls inside the main content placeholder.
        /// PostBack adds it to every changed field and to the button, except names starting with
        /// "__" such as __EVENTTARGET.
        /// </summary>
        private const string Main = "ctl00$PlaceHolderMain$";

        public CreateViewPageTests(CreateViewPageFarm farm)
        {
            // xUnit creates a new instance for every test, so each test starts by making this
            // class's farm current.
            farm.Use();
        }

        private static string Url(string viewId = null)
        {
            // Url() gives Page + "?Source=http%3A%2F%2Flocalhost%2Fdefault.aspx". Url("7") puts
            // "viewid=7&" before Source, which names the view the page opens for modifying.
            return Page + "?" + (viewId == null ? string.Empty : "viewid=" + viewId + "&") + "Source=" + WebUtility.UrlEncode(Source);
        }

        /// <summary>Posts the form of this page back, with fields of the page's main content changed (null: left out) and this button (or __EVENTTARGET) raising the postback.</summary>
        private static PeopleDirectory.Host.SiteResponse PostBack(string url, string login, string html, string button, params string[] changes)
        {
            List<string> fields = new List<string>();
            // Changes are name/value pairs, and an odd count makes changes[i + 1] throw. For
            // example, "txtViewName", "X" becomes "ctl00$PlaceHolderMain$txtViewName", "X". A null
            // value is passed on, and Farm.PostBack then drops that field.
            for (int i = 0; i < changes.Length; i += 2)
            {
                fields.Add(changes[i].StartsWith("__", StringComparison.Ordinal) ? changes[i] : Main + changes[i]);
                fields.Add(changes[i + 1]);
            }

            // Farm.Fields leaves out submit inputs, as a browser posts only the clicked button, so
            // the button's full name is added here with a placeholder value. With no button, the
            // postback must come from an __EVENTTARGET among the changes.
            if (button != null)
            {
                fields.Add(Main + button);
                fields.Add("x");
            }

            // Farm.PostBack starts from the fields the given HTML would post, removes every field
            // named in the list and adds the new value.
            return Farm.PostBack(url, login, html, fields.ToArray());
        }

        /// <summary>The (value, text) of the options of a list box or drop-down of the page.</summary>
        private static string[] Options(string html, string id)
        {
            // The select is found by its client id, ctl00_PlaceHolderMain_ plus id, and the lazy
            // match stops at its own closing tag. A missing select gives an empty string and so an
            // empty array.
            string select = Regex.Match(html, "<select [^>]*id=\"ctl00_PlaceHolderMain_" + id + "\".*?</select>", RegexOptions.Singleline).Value;
            // Each option needs a value attribute, which may come before or after others such as
            // selected. <option value="preferredname">Name*</option> becomes
            // "preferredname=Name*", and only the text is HTML-decoded.
            return Regex.Matches(select, "<option [^>]*value=\"([^\"]*)\"[^>]*>([^<]*)<").Cast<Match>().Select(m => m.Groups[1].Value + "=" + WebUtility.HtmlDecode(m.Groups[2].Value)).ToArray();
        }

        /// <summary>The message the page shows, or null.</summary>
        private static string Message(string html)
        {
            Match label = Regex.Match(html, "id=\"ctl00_PlaceHolderMain_lblExceptionHandlingText\"[^>]*>([^<]*)<");
            // Null means the label is not rendered at all; a rendered but empty label yields "".
            return label.Success ? WebUtility.HtmlDecode(label.Groups[1].Value) : null;
        }

        /// <summary>The saved views, by name: each view's values by column.</summary>
        private static Dictionary<string, Dictionary<string, string>> Views()
        {
            // Single throws unless the farm file holds exactly one list with the view list's
            // title. The file is read anew on each call, so it reflects the last request's saves.
            XElement list = Farm.File().Descendants("List").Single(l => (string)l.Attribute("title") == Constants.ViewListName);
            // The keys are view names, so ToDictionary throws if two saved views share a name.
            // Single throws if an item lacks exactly one name value.
            return list.Elements("Item").ToDictionary(
                i => (string)i.Elements("Value").Single(v => (string)v.Attribute("name") == Constants.ListColumnNameViewName),
                i => i.Elements("Value").ToDictionary(v => (string)v.Attribute("name"), v => v.Value));
        }

        private static string IdOf(string viewName)
        {
            // The name must match exactly, including case. The returned id is the item's id
            // attribute, which Url passes as viewid.
            return Farm.File().Descendants("List").Single(l => (string)l.Attribute("title") == Constants.ViewListName).Elements("Item")
                .Single(i => i.Elements("Value").Any(v => (string)v.Attribute("name") == Constants.ListColumnNameViewName && v.Value == viewName)).Attribute("id").Value;
        }

        /// <summary>Creates a view through the page as the administrator; returns its id.</summary>
        private static string Create(string name, params string[] changes)
        {
            // The view name goes first, so a txtViewName in changes would replace it, because
            // Farm.PostBack removes earlier fields with the same name.
            PeopleDirectory.Host.SiteResponse response = PostBack(Url(), Administrator, Farm.Get(Url(), Administrator), "btnTopSubmit", new[] { "txtViewName", name }.Concat(changes).ToArray());
            // A redirect marks a successful save; a rejected form comes back as the page with its
            // message.
            Assert.Equal(302, response.Status);
            return IdOf(name);
        }

        [Fact]
        public void CreatingAViewSavesEveryChoiceAndReturnsToTheSourceWithItsId()
        {
            string html = Farm.Get(Url(), Administrator);
            // A new view's form starts with Name already chosen for display and First and Last
            // Name chosen for filtering.
            Assert.Equal(new[] { "preferredname=Name*" }, Options(html, "listBoxDisplayDestination"));
            Assert.Equal(new[] { "FirstName=First Name*", "LastName=Last Name*" }, Options(html, "listBoxFilterDestination"));

            // The hidden fields stand in for what the page's script writes when list box items are
            // moved. They hold semicolon-separated internal names, in display order.
            PeopleDirectory.Host.SiteResponse response = PostBack(Url(), Administrator, html, "btnTopSubmit",
                "txtViewName", "Sales people", "chbDefaultView", "on", "rBListViewType", "ListView",
                "hdnSelectedColumns", "preferredname;department;title", "hdnSelectedFilters", "FirstName;LastName;Office",
                "hdnSortField", "department", "rbSortOrder", "2", "txtbxPageSize", "25", "chbImage", "on", "txtImageWidth", "60",
                "cbOnlinePresence", "on", "cbMySiteLink", "on", "rbSearchFilterType", "FreeText");

            Assert.Equal(302, response.Status);
            Assert.Equal(Source + "?viewid=" + IdOf("Sales people"), response.Header("Location"));
            Dictionary<string, string> view = Views()["Sales people"];
            // The values are stored as text: the ListView radio is saved as view type "2",
            // FreeText as filter type "1", and the default data source as "0". The My Site link
            // flag is stored as "true" while the other flags read "True", and the asserts compare
            // exactly.
            Assert.Equal("True", view[Constants.ListColumnNameIsDefaultView]);
            Assert.Equal("2", view[Constants.ListColumnNameViewType]);
            Assert.Equal("preferredname;department;title", view[Constants.ListColumnNameDisplayFields]);
            Assert.Equal("FirstName;LastName;Office", view[Constants.ListColumnNameFilterFields]);
            Assert.Equal("department", view[Constants.ListColumnNameSortField]);
            Assert.Equal("2", view[Constants.ListColumnNameSortOrder]);
            Assert.Equal("25", view[Constants.ListColumnNamePageSize]);
            Assert.Equal("True", view[Constants.ListColumnNameShowMySiteImage]);
            Assert.Equal("60", view[Constants.ListColumnNameImageDimension]);
            Assert.Equal("True", view[Constants.ListColumnNameShowOnlinePresence]);
            Assert.Equal("true", view[Constants.ListColumnNameShowMySiteLink]);
            Assert.Equal("1", view[Constants.ListColumnNameFilterType]);
            Assert.Equal("0", view[Constants.ListColumnNameDataSourceType]);
        }

        [Fact]
        public void ADuplicateNameOrAnImageWidthOutside40To100IsShownAndNothingIsSaved()
        {
            // All three bad posts reuse the same freshly fetched form, so none sees another's
            // result.
            Create("Taken");
            string html = Farm.Get(Url(), Administrator);
            int before = Views().Count;

            string duplicate = PostBack(Url(), Administrator, html, "btnTopSubmit", "txtViewName", "TAKEN").Text;
            string tooWide = PostBack(Url(), Administrator, html, "btnTopSubmit", "txtViewName", "Wide", "txtImageWidth", "101").Text;
            string tooNarrow = PostBack(Url(), Administrator, html, "btnTopSubmit", "txtViewName", "Narrow", "txtImageWidth", "39").Text;

            // "TAKEN" clashes with "Taken", so the name check ignores case. StartsWith allows more
            // text after the sentence.
            Assert.StartsWith("A view by that name already exists.", Message(duplicate));
            // Widths 101 and 39 both get the same message, and the count check shows that none of
            // the three posts saved a view.
            Assert.Equal("All values from 1 to 9999", Message(tooWide));
            Assert.Equal("All values from 1 to 9999", Message(tooNarrow));
            Assert.Equal(before, Views().Count);

            // The corrected form is accepted, with the choices made before the mistake.
            Assert.Equal(302, PostBack(Url(), Administrator, tooWide, "btnTopSubmit", "txtImageWidth", "100").Status);
            Assert.Equal("100", Views()["Wide"][Constants.ListColumnNameImageDimension]);
        }

        [Fact]
        public void ModifyingAViewFillsTheFormWithItAndSavesTheChanges()
        {
            // The view is created as a ListView sorted by preferredname with order 2, with two
            // display fields and three filter fields.
            string id = Create("To modify", "hdnSelectedColumns", "preferredname;department", "hdnSelectedFilters", "FirstName;LastName;Office", "hdnSortField", "preferredname", "rbSortOrder", "2", "rBListViewType", "ListView");

            string html = Farm.Get(Url(id), Administrator);
            Assert.Contains("value=\"To modify\"", html);
            // An unknown id still serves the page, since Get asserts 200, and the page shows a
            // message.
            Assert.NotNull(Message(Farm.Get(Url("999"), Administrator)));
            // Options are lowered before comparing, because stored names and page values may
            // differ in case.
            Assert.Equal(new[] { "preferredname=name*", "department=department" }, Options(html, "listBoxDisplayDestination").Select(o => o.ToLowerInvariant()));
            Assert.Equal(new[] { "firstname=first name*", "lastname=last name*", "office=office" }, Options(html, "listBoxFilterDestination").Select(o => o.ToLowerInvariant()));
            Assert.Contains("selected=\"selected\" value=\"preferredname\"", Regex.Match(html, "<select [^>]*sortDropDownList.*?</select>", RegexOptions.Singleline).Value.ToLowerInvariant());
            Assert.Contains("value=\"ListView\" checked=\"checked\"", html);

            // Only the page size and the My Site link change; every other choice must come from
            // the form as the page filled it.
            PeopleDirectory.Host.SiteResponse response = PostBack(Url(id), Administrator, html, "btnBottomSubmit", "txtbxPageSize", "15", "cbMySiteLink", "on");

            Assert.Equal(Source + "?viewid=" + id, response.Header("Location"));
            Dictionary<string, string> view = Views()["To modify"];
            // The id is unchanged, so saving a loaded view updates that item rather than adding
            // one.
            Assert.Equal(id, IdOf("To modify"));
            Assert.Equal("15", view[Constants.ListColumnNamePageSize]);
            Assert.Equal("true", view[Constants.ListColumnNameShowMySiteLink]);
            Assert.Equal("preferredname", view[Constants.ListColumnNameSortField]);
            Assert.Equal("2", view[Constants.ListColumnNameSortOrder]);
            Assert.Equal("2", view[Constants.ListColumnNameViewType]);
            // This compares exactly: after this save the filter fields are stored in lower case,
            // though they were created as "FirstName;LastName;Office".
            Assert.Equal("firstname;lastname;office", view[Constants.ListColumnNameFilterFields]);
            Assert.Equal("preferredname;department", view[Constants.ListColumnNameDisplayFields].ToLowerInvariant());

            // The deployed view, whose stored names differ in case from the page's, keeps its sort and columns too.
            string deployed = IdOf("Default View");
            // Only the page size changes; the sort field and display columns must survive the
            // save, and they are compared ignoring case.
            Assert.Equal(302, PostBack(Url(deployed), Administrator, Farm.Get(Url(deployed), Administrator), "btnTopSubmit", "txtbxPageSize", "12").Status);
            view = Views()["Default View"];
            Assert.Equal("12", view[Constants.ListColumnNamePageSize]);
            Assert.Equal("preferredname", view[Constants.ListColumnNameSortField].ToLowerInvariant());
            Assert.Equal("preferredname;title;workphone;workemail", view[Constants.ListColumnNameDisplayFields].ToLowerInvariant());
        }

        [Fact]
        public void ANonDefaultViewCanBeDeletedTheDefaultViewCannot()
        {
            string id = Create("To delete");
            // Single fails unless exactly one saved view is marked default.
            string defaultId = IdOf(Views().Single(v => v.Value[Constants.ListColumnNameIsDefaultView] == "True").Key);

            // The delete button is not rendered for the default view, so its form cannot post it.
            Assert.DoesNotContain("btnTopDelete", Farm.Get(Url(defaultId), Administrator));
            PeopleDirectory.Host.SiteResponse response = PostBack(Url(id), Administrator, Farm.Get(Url(id), Administrator), "btnTopDelete");

            Assert.Equal(302, response.Status);
            // After a delete, the redirect carries no viewid.
            Assert.Equal(Source, response.Header("Location"));
            Assert.False(Views().ContainsKey("To delete"));
        }

        [Fact]
        public void CancelReturnsToTheSourceAndSavesNothing()
        {
            string id = Create("To cancel");
            int before = Views().Count;

            // Cancel on the create form redirects to the bare source; on a modify form it
            // redirects to the source with the viewid.
            PeopleDirectory.Host.SiteResponse created = PostBack(Url(), Administrator, Farm.Get(Url(), Administrator), "btnBottomCancel", "txtViewName", "Cancelled");
            PeopleDirectory.Host.SiteResponse modified = PostBack(Url(id), Administrator, Farm.Get(Url(id), Administrator), "btnTopCancel", "txtbxPageSize", "50");

            Assert.Equal(Source, created.Header("Location"));
            Assert.Equal(Source + "?viewid=" + id, modified.Header("Location"));
            Assert.Equal(before, Views().Count);
            // "10" is the page size Create saved from the form's initial value, and the cancelled
            // change to 50 did not replace it.
            Assert.Equal("10", Views()["To cancel"][Constants.ListColumnNamePageSize]);
        }

        [Fact]
        public void SwitchingToASharePointListFillsTheFieldListsFromItsColumns()
        {
            string html = Farm.Get(Url(), Administrator);

            // No button is posted: __EVENTTARGET names the second item ($1) of the radio list,
            // standing in for the page's auto-postback script, and the radio value is set to
            // match.
            string switched = PostBack(Url(), Administrator, html, null, "rbDataSource", "SharePointList", "__EVENTTARGET", Main + "rbDataSource$1").Text;
            Assert.Contains("value=\"http://localhost/Lists/CCUserInfoList\"", switched);
            Assert.Equal(new[] { "AccountName=Account Name", "FirstName=First Name", "LastName=Last Name", "WorkEmail=Work E-mail" }, Options(switched, "listBoxDisplaySource"));
            Assert.Equal(new[] { "PreferredName=Preferred Name*" }, Options(switched, "listBoxDisplayDestination"));

            // Posting with the URL box as event target reloads the columns from the other list,
            // which adds Department and Office.
            string other = PostBack(Url(), Administrator, switched, null, "txtUserInfoListUrl", "http://localhost/Lists/ContosoPeople", "__EVENTTARGET", Main + "txtUserInfoListUrl").Text;
            Assert.Contains("Department=Department", Options(other, "listBoxDisplaySource"));
            Assert.Contains("Office=Office", Options(other, "listBoxFilterSource"));

            // The chosen names keep the case of the list's columns, and the saved view records
            // data source "1" and the list URL.
            Assert.Equal(302, PostBack(Url(), Administrator, other, "btnTopSubmit", "txtViewName", "From a list", "hdnSelectedColumns", "PreferredName;Department", "hdnSortField", "Department").Status);
            Dictionary<string, string> view = Views()["From a list"];
            Assert.Equal("1", view[Constants.ListColumnNameDataSourceType]);
            Assert.Equal("http://localhost/Lists/ContosoPeople", view[Constants.ListColumnNameUserInfoListUrl]);
            Assert.Equal("PreferredName;Department", view[Constants.ListColumnNameDisplayFields]);
            Assert.Equal("Department", view[Constants.ListColumnNameSortField]);
        }

        [Fact]
        public void AReaderSeesTheViewsButCannotSaveOrDeleteThem()
        {
            string id = Create("Read only");
            int before = Views().Count;

            // A reader is served both forms, since Get asserts 200; the modify form shows the
            // saved name, and neither form shows submit or delete buttons.
            string create = Farm.Get(Url(), Reader);
            string modify = Farm.Get(Url(id), Reader);
            Assert.DoesNotContain("btnTopSubmit", create);
            Assert.Contains("value=\"Read only\"", modify);
            Assert.DoesNotContain("btnTopSubmit", modify);
            Assert.DoesNotContain("btnTopDelete", modify);

            // The buttons are posted anyway; afterwards only the saved views are checked, not the
            // responses.
            PostBack(Url(), Reader, create, "btnTopSubmit", "txtViewName", "By a reader");
            PostBack(Url(id), Reader, modify, "btnTopDelete");
            PostBack(Url(id), Reader, modify, "btnTopSubmit", "txtbxPageSize", "50");

            Assert.Equal(before, Views().Count);
            Assert.Equal("10", Views()["Read only"][Constants.ListColumnNamePageSize]);
        }
    }
}
