// Part 2: the lists of the People Directory (views, properties, hidden people, user info), the product status kept in
// the web's property bag and the trace log, through the product's classes on a farm deployed by the example host.
namespace PeopleDirectory.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using BraleTo.SharePoint.Diagnostics;
    using BraleTo.SharePoint.PeopleDirectory;
    using BraleTo.SharePoint.PeopleDirectory.Common;
    using BraleTo.SharePoint.PeopleDirectory.Data;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Utilities;
    using Xunit;

    /// <summary>One deployed farm whose lists the administrator has ensured.</summary>
    public class ListsFarm
    {
        /// <summary>Deploys the farm and ensures the lists.</summary>
        public ListsFarm()
        {
            // Keeps the folder so Use can switch back to it; Farm.Run returns EnsureAll's "ok"
            // only when all four EnsureList calls succeed, and otherwise returns the text of the
            // thrown exception, which fails the fixture here.
            this.Dir = Farm.Deploy();
            Assert.Equal("ok", Farm.Run(ListsTests.Page, ListsTests.Administrator, ListsTests.EnsureAll));
        }

        /// <summary>The farm folder.</summary>
        public string Dir { get; private set; }

        /// <summary>Makes this farm the current one again (a test may have deployed another).</summary>
        public void Use()
        {
            // The store is reloaded only after the variable is set, so it picks up this folder
            // rather than the one another test's deploy left current.
            Environment.SetEnvironmentVariable(FarmStore.FarmDirVariable, this.Dir);
            FarmStore.Reload();
        }
    }

    /// <summary>
    /// One ListsFarm is shared by every test of the class; the constructor runs before each test
    /// and re-selects that farm, because the refusal test deploys another.
    /// </summary>
    public class ListsTests : IClassFixture<ListsFarm>
    {
        /// <summary>
        /// The create view page is the request context for every Farm.Run call; of the three
        /// logins, the editor and the reader are both refused list creation in the refusal test.
        /// </summary>
        internal const string Page = "http://localhost/_layouts/BraleTo/VelnoVo/Pages/CcCreateView.aspx";
        internal const string Administrator = @"contoso\administrator";
        internal const string Editor = @"contoso\editor";
        internal const string Reader = @"contoso\reader";

        /// <summary>The property names of DefaultListData.xml, in its order.</summary>
        private static readonly string[] DefaultProperties = new[] { "AccountName", "PreferredName", "FirstName", "LastName", "Title", "WorkPhone", "WorkEmail", "Department", "Office", "UserName" };

        public ListsTests(ListsFarm farm)
        {
            farm.Use();
        }

        /// <summary>Ensures the four lists as the product's web parts do.</summary>
        internal static string EnsureAll()
        {
            // Each call ensures one list; returning "ok" lets callers of Farm.Run tell success
            // from the exception text Farm.Run returns on a throw.
            FieldCollection.EnsureList();
            SearchView.EnsureList();
            PeopleManager.EnsureList();
            UserInfoListManager.EnsureList();
            return "ok";
        }

        private static XElement List(string title)
        {
            // Finds a list in the farm file by its title; SingleOrDefault gives null when no such
            // list exists, which the refusal test relies on.
            return Farm.File().Descendants("List").SingleOrDefault(l => (string)l.Attribute("title") == title);
        }

        private static string[] Values(string title, string field)
        {
            // For each item, in file order, the text of the value with this field name, or null
            // where the item has no such value.
            return List(title).Elements("Item").Select(i => (string)i.Elements("Value").SingleOrDefault(v => (string)v.Attribute("name") == field)).ToArray();
        }

        [Fact]
        public void EnsuringTheListsCreatesThemWithTheirDefaultsOnlyForUsersAllowedTo()
        {
            // Deploys a separate farm because this test removes lists; the next test's constructor
            // switches back to the shared farm through Use.
            Farm.Deploy();
            // The example farm comes with the two lists the licensed web parts would have made; start without them.
            FarmStore.Root.Descendants("List").Where(l => (string)l.Attribute("title") == Constants.ManagePeopleListName || (string)l.Attribute("title") == Constants.UserInfoListName).Remove();
            // Saves the store so the two removed lists are also gone from the farm file that page
            // runs read.
            FarmStore.Save();
            // The exact text Farm.Run returns when the delegate throws: the exception type
            // followed by its message.
            string refused = "threw SPException: Current user does not have required permissions to create list. Please contact administrator.";
            Assert.Equal(refused, Farm.Run(Page, Reader, () => { SearchView.EnsureList(); return "ok"; }));
            Assert.Equal(refused, Farm.Run(Page, Editor, () => { FieldCollection.EnsureList(); return "ok"; }));
            Assert.Equal(refused, Farm.Run(Page, Reader, () => { PeopleManager.EnsureList(); return "ok"; }));
            Assert.Equal(refused, Farm.Run(Page, Reader, () => { UserInfoListManager.EnsureList(); return "ok"; }));
            // The refused calls must not have created the views list either.
            Assert.Null(List(Constants.ViewListName));

            Assert.Equal("ok", Farm.Run(Page, Administrator, EnsureAll));
            // A new views list holds exactly one item, the default view, and its default flag is
            // "True".
            Assert.Equal(new[] { Constants.DefaultViewName }, Values(Constants.ViewListName, Constants.ListColumnNameViewName));
            Assert.Equal(new[] { "True" }, Values(Constants.ViewListName, Constants.ListColumnNameIsDefaultView));
            // The properties list is filled from the default data in file order: exactly the ten
            // names of DefaultProperties.
            Assert.Equal(DefaultProperties, Values(Constants.ManagePropertiesListName, Constants.ManagePropertiesListColumn_PropertyName));
            Assert.Equal("Lists/CCManageProperties", (string)List(Constants.ManagePropertiesListName).Attribute("url"));
            Assert.Contains(List(Constants.ManagePeopleListName).Elements("Field"), f => (string)f.Attribute("name") == Constants.ManagePeopleAccountColName);
            Assert.Contains(List(Constants.UserInfoListName).Elements("Field"), f => (string)f.Attribute("name") == Constants.PropertyNamePreferredNameListData);
            // The views, hidden people and user info lists are created hidden; the properties list
            // is not checked for this.
            Assert.All(new[] { Constants.ViewListName, Constants.ManagePeopleListName, Constants.UserInfoListName }, t => Assert.Equal("true", (string)List(t).Attribute("hidden")));

            // Once the lists exist, a reader may use them; an emptied properties list is filled again.
            Assert.Equal("ok", Farm.Run(Page, Reader, () => { SearchView.EnsureList(); PeopleManager.EnsureList(); UserInfoListManager.EnsureList(); return "ok"; }));
            // Empties the properties list through the object model, outside Farm.Run, to show that
            // ensuring it again restores the defaults.
            using (SPSite site = new SPSite("http://localhost/"))
            {
                SPListItemCollection items = site.RootWeb.Lists[Constants.ManagePropertiesListName].Items;
                // Always deletes index 0 until nothing is left, since each delete shifts the
                // remaining items down.
                while (items.Count > 0)
                {
                    items.Delete(0);
                }
            }

            // Ensuring the now empty properties list as administrator refills it, giving back ten
            // names.
            Assert.Equal("ok", Farm.Run(Page, Administrator, () => { FieldCollection.EnsureList(); return "ok"; }));
            Assert.Equal(10, Values(Constants.ManagePropertiesListName, Constants.ManagePropertiesListColumn_PropertyName).Length);
        }

        [Fact]
        public void DefaultDataAlreadyInTheListIsNotAddedAgain()
        {
            // Removes one default name so that AddDefaultValues has a missing row to add back.
            Assert.Equal("ok", Farm.Run(Page, Administrator, () => { FieldCollection.DeleteProperties(new List<string> { "Department" }); return "ok"; }));
            Assert.DoesNotContain("Department", Values(Constants.ManagePropertiesListName, Constants.ManagePropertiesListColumn_PropertyName));
            using (SPSite site = new SPSite("http://localhost/"))
            {
                // Runs the default data loader directly against the properties list, using the
                // default data file from the layouts folder and the properties list's data source
                // id.
                ListDataManager manager = new ListDataManager(
                    site.RootWeb,
                    SPUtility.GetGenericSetupPath("Template") + "\\LAYOUTS\\BraleTo\\VelnoVo\\XML\\DefaultListData.xml",
                    Constants.ManagePropertiesListName,
                    Constants.ManagePropertiesListDefaultDataSourceID);
                // With CheckDuplicates on and PropertyName as the key, a default row whose name is
                // already in the list is not added again; the checks below show that no name
                // occurs twice and that every default name, Department included, is present.
                manager.CheckDuplicates = true;
                manager.PrimaryKeyColumnName = Constants.ManagePropertiesListColumn_PropertyName;
                manager.AddDefaultValues();
            }

            string[] names = Values(Constants.ManagePropertiesListName, Constants.ManagePropertiesListColumn_PropertyName);
            Assert.Equal(names.Distinct().Count(), names.Length);
            Assert.Empty(DefaultProperties.Except(names));
        }

        /// <summary>The views as "name:default" in GetAllViews order.</summary>
        internal static string Views()
        {
            // Joins the views as name:IsDefaultView, separated by commas, so one string comparison
            // checks both their order and their default flags.
            return string.Join(",", SearchView.GetAllViews().Select(v => v.Name + ":" + v.IsDefaultView));
        }

        /// <summary>The columns of a list view as the create view page hands them to SearchView.CreateView.</summary>
        internal static Dictionary<string, string> ViewFields(string id, string name, bool isDefault)
        {
            // An empty id makes CreateView add a view, while an existing id makes it update that
            // view; the view type goes in as the enum's int value written as text.
            return new Dictionary<string, string>
            {
                { Constants.ListColumnNameId, id },
                { Constants.ListColumnNameViewName, name },
                { Constants.ListColumnNameIsDefaultView, isDefault.ToString() },
                { Constants.ListColumnNameViewType, ((int)SearchResultViewType.ListView).ToString() },
                { Constants.ListColumnNameDisplayFields, "PreferredName;Department" },
                { Constants.ListColumnNameFilterFields, "Office" },
                { Constants.ListColumnNameSortField, "Department" },
                { Constants.ListColumnNamePageSize, "25" },
                { Constants.ListColumnNameShowMySiteLink, "false" },
            };
        }

        [Fact]
        public void ViewsAreCreatedModifiedMadeDefaultAndDeleted()
        {
            // Runs every step in one request as administrator and returns one line per step, so
            // the single Equal below shows each result and the order they come in.
            string result = Farm.Run(Page, Administrator, () =>
            {
                int id = SearchView.CreateView(ViewFields(string.Empty, "Sales", false));
                string created = Views();
                // Parse reads the view id from the query string; display fields are reported by
                // display name, so PreferredName appears as Name in the expected line.
                SearchView view = SearchView.Parse(new NameValueCollection { { Constants.QsViewId, id.ToString() } });
                string parsed = view.Name + "|" + view.ViewType + "|" + string.Join(";", view.DisplayFields.Select(f => f.DisplayName)) + "|"
                    + string.Join(";", view.FilterFields.Select(f => f.Name)) + "|" + view.SortField + "|" + view.PageSize + "|" + view.ShowMySiteLink;
                // Saving with the same id and IsDefaultView true updates the view in place and
                // returns the same id; the next line shows Default View has lost its default flag.
                int modified = SearchView.CreateView(ViewFields(id.ToString(), "Marketing", true));
                string afterModify = Views();
                // After the rename, Marketing is taken and Sales is free: "True,False".
                string duplicate = SearchView.CheckForDuplicateViewName("Marketing") + "," + SearchView.CheckForDuplicateViewName("Sales");
                // With no view id, or with one that isn't a number, Parse falls back to the
                // current default view, which is now Marketing.
                string fallback = SearchView.Parse(new NameValueCollection()).Name + "," + SearchView.Parse(new NameValueCollection { { Constants.QsViewId, "x" } }).Name;
                // The first delete returns True and a second delete of the same id returns False;
                // only Default View remains, still not default.
                bool deleted = SearchView.DeleteView(id);
                return string.Join("\n", created, parsed, (modified == id).ToString(), afterModify, duplicate, fallback, deleted + "," + SearchView.DeleteView(id), Views());
            });

            Assert.Equal(
                string.Join(
                    "\n",
                    "Default View:True,Sales:False",
                    "Sales|ListView|Name;Department|Office|Department|25|False",
                    "True",
                    "Default View:False,Marketing:True",
                    "True,False",
                    "Marketing,Marketing",
                    "True,False",
                    "Default View:False"),
                result);
        }

        [Fact]
        public void PropertiesAreAddedOnceAndOnlyDeletableOnesAreRemoved()
        {
            string result = Farm.Run(Page, Administrator, () =>
            {
                // The first add returns a positive id; adding the same name again returns -1 and
                // keeps the first display name and the multivalued flag.
                int added = FieldCollection.AddProperty("Skills", "Skills", true);
                int again = FieldCollection.AddProperty("Skills", "Other", false);
                Field skills = FieldCollection.GetProfileIndexedFields().GetFieldByName("Skills");
                // Both this line and the last line of the result come out in display-name order,
                // so Title, shown as Job Title, sorts between FirstName and LastName.
                string indexed = string.Join(";", FieldCollection.GetProfileIndexedFields().Select(f => f.DisplayName));
                // Of these three names, Skills and UserName are removed, but FirstName stays, as
                // the last expected line shows.
                FieldCollection.DeleteProperties(new List<string> { "Skills", "FirstName", "UserName" });
                return (added > 0) + "," + again + "," + skills.DisplayName + "," + skills.IsMultivalued + "\n" + indexed + "\n"
                    + string.Join(";", FieldCollection.GetProfileIndexedFields().Select(f => f.Name));
            });

            Assert.Equal(
                "True,-1,Skills,True\n"
                + "Account Name;Department;First Name;Job Title;Last Name;Name;Office;Skills;User Name;Work E-mail;Work Phone\n"
                + "AccountName;Department;FirstName;Title;LastName;PreferredName;Office;WorkEmail;WorkPhone",
                result);
        }

        [Fact]
        public void HiddenPeopleAreAddedLowerCasedOnceListedByDataSourceAndRemoved()
        {
            string result = Farm.Run(Page, Administrator, () =>
            {
                // Names are stored lower-cased, so the upper-case editor login and its lower-case
                // form are one person; the second call adds nothing, and editor appears only once.
                PeopleManager.AddListItems(new List<string> { @"CONTOSO\Editor", @"contoso\reader" }, (int)UserDataSource.UserProfile);
                PeopleManager.AddListItems(new List<string> { @"contoso\editor" }, (int)UserDataSource.UserProfile);
                PeopleManager.AddListItems(new List<string> { "jane.doe" }, (int)UserDataSource.SharePointList);
                // The hidden people of each data source, joined with ';', with the two sources
                // separated by '|'.
                string before = string.Join(";", PeopleManager.GetHiddenPeople(UserDataSource.UserProfile)) + "|" + string.Join(";", PeopleManager.GetHiddenPeople(UserDataSource.SharePointList));

                // names of one data source: the Or of the names inside the And with the data source
                SPQuery query = new SPQuery { Query = Utilities.GetQueryWithAndOrConditions(new List<string> { @"contoso\editor", "jane.doe" }, "0", Constants.ManagePeopleAccountColName, "DataSource") };
                // Queries the hidden people list with the CAML from GetQueryWithAndOrConditions
                // for data source "0"; only the editor login comes back, so jane.doe, stored under
                // the other data source, is excluded by the And with the data source.
                before += "|" + string.Join(";", SPContext.Current.Web.Lists[Constants.ManagePeopleListName].GetItems(query).Select(i => i[Constants.ManagePeopleAccountColName]));
                // Deletes by name whatever the data source; GetHiddenPeople with no argument then
                // lists only the reader login that is left.
                PeopleManager.DeleteListItems(new List<string> { @"contoso\editor", "jane.doe" });
                return before + "\n" + string.Join(";", PeopleManager.GetHiddenPeople());
            });

            Assert.Equal("contoso\\editor;contoso\\reader|jane.doe|contoso\\editor\ncontoso\\reader", result);
        }

        [Fact]
        public void ProductStatusRoundTripsAndIsStoredEncryptedInThePropertyBag()
        {
            // ToString and the string constructor must round-trip all four values; ToString joins
            // them with '$', as the expected text below shows.
            ProductStatusInformation status = new ProductStatusInformation
            {
                Error = true,
                VerifiedTime = new DateTime(2012, 3, 4, 5, 6, 7),
                LicenseLastVerifiedTime = new DateTime(2011, 12, 31, 23, 59, 58),
                ErrorMessage = "Trial expired.",
            };
            ProductStatusInformation parsed = new ProductStatusInformation(status.ToString());
            Assert.Equal(new object[] { true, status.VerifiedTime, status.LicenseLastVerifiedTime, "Trial expired." }, new object[] { parsed.Error, parsed.VerifiedTime, parsed.LicenseLastVerifiedTime, parsed.ErrorMessage });
            // A first field that isn't a boolean makes the constructor throw ArgumentException.
            Assert.Throws<ArgumentException>(() => new ProductStatusInformation("maybe$2012-01-01$2012-01-01$x"));

            // Runs as the reader: reading and storing the status in the web's property bag works
            // without the administrator login.
            string result = Farm.Run(Page, Reader, () =>
            {
                // With nothing stored, ReadProductStatus gives a default status: False, two
                // minimum times and an empty message.
                string empty = ProductStatusInformation.ReadProductStatus().ToString();
                ProductStatusInformation.StoreProductStatus(new ProductStatusInformation { Error = true, VerifiedTime = new DateTime(2012, 3, 4), ErrorMessage = "Trial expired." });
                // The second store replaces the first: reading back gives Error False, the later
                // VerifiedTime and message, and a LicenseLastVerifiedTime still at its minimum,
                // since neither store set it.
                ProductStatusInformation.StoreProductStatus(new ProductStatusInformation { VerifiedTime = new DateTime(2013, 5, 6), ErrorMessage = "Verified." });
                return empty + "\n" + ProductStatusInformation.ReadProductStatus();
            });

            Assert.Equal("False$01/01/0001 00:00:00$01/01/0001 00:00:00$\nFalse$05/06/2013 00:00:00$01/01/0001 00:00:00$Verified.", result);
            // Finds the license info key case-insensitively among the first web's properties; the
            // stored value must not contain the message text as it was written.
            string stored = (string)Farm.File().Descendants("Web").First().Elements("Property").Single(p => string.Equals((string)p.Attribute("key"), Constants.PropertyBagLicenseInfoKey, StringComparison.OrdinalIgnoreCase)).Attribute("value");
            Assert.DoesNotContain("Verified", stored);
        }

        [Fact]
        public void TraceProviderWritesALineToTheFarmLog()
        {
            // The trace line ends with a tab followed by the message, so the check matches that
            // suffix ordinally across every file in the LOGS folder.
            TraceProvider.WriteTrace("VelnoVo_Log", "traced by the lists test");
            string[] lines = Directory.GetFiles(SPUtility.GetGenericSetupPath("LOGS")).SelectMany(File.ReadAllLines).ToArray();
            Assert.Contains(lines, l => l.EndsWith("\ttraced by the lists test", StringComparison.Ordinal));
        }
    }
}
