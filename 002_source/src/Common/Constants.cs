using System.Collections.Generic;

namespace BraleTo.SharePoint.PeopleDirectory.Common
{
    #region ENUMS

    /// <summary>
    /// UserProfile is set explicitly to 0 and SharePointList to 1, so reordering the members does
    /// not change their numbers.
    /// </summary>
    public enum UserDataSource
    {
        /// <summary>
        /// As 0, this is the value of an unset field of this type, so unset means user profiles.
        /// </summary>
        UserProfile = 0,
        /// <summary>
        /// This goes with the "ListData" field collections and list columns in Constants.
        /// </summary>
        SharePointList = 1
    }

    /// <summary>
    /// Members take implicit values 0 to 4 in the order written, and inserting one shifts every
    /// later value.
    /// </summary>
    public enum SearchPredicate
    {
        /// <summary>
        /// As 0, this is the value of an unset SearchPredicate.
        /// </summary>
        None,
        Like,
        Contains,
        FreeText,
        /// <summary>
        /// As the last member, this has the value 4.
        /// </summary>
        MatchExactWords
    }


    /// <summary>
    /// Members take implicit values 0 to 2 in the order written, and inserting one shifts the later
    /// values.
    /// </summary>
    public enum SearchFilterType
    {
        /// <summary>
        /// As 0, this is the value of an unset filter type.
        /// </summary>
        None,
        FreeText,
        /// <summary>
        /// As the last member, this has the value 2.
        /// </summary>
        List
    }
    #endregion

    #region CONSTANTS

    /// <summary>
    /// Holds the names, keys, limits and default field collections of the People Directory.
    /// </summary>
    internal static class Constants
    {
        #region Product

        /// <summary>
        /// The product name shown in the tool pane.
        /// </summary>
        internal const string ProductName = "People Directory";

        /// <summary>
        /// The product version shown in the tool pane.
        /// </summary>
        internal const string ProductVersion = "1.0";

        /// <summary>
        /// The display name (feature folder name) of the site feature that holds the web parts.
        /// </summary>
        internal const string PeopleDirectoryFeatureName = "CCPeopleDirectory";

        /// <summary>
        /// The key of the web property bag entry that holds the encrypted product status.
        /// </summary>
        internal const string PropertyBagLicenseInfoKey = "BraleTo.PeopleDirectory.ProductStatus";

        /// <summary>
        /// The standard error message of the web parts.
        /// </summary>
        internal const string ErrorMsgStd = "The Query Returned an Error.";

        #endregion

        #region Query string keys

        /// <summary>
        /// Query string key of the search keyword (filter-value pairs and free text).
        /// </summary>
        internal const string QsSearchKey = "k";

        /// <summary>
        /// Query string key of the first record of the page (lower case: it is compared with lower-cased keys).
        /// </summary>
        internal const string QsStartRecord = "start1";

        /// <summary>
        /// Query string key of the search scope.
        /// </summary>
        internal const string QsScope = "s";

        /// <summary>
        /// Query string key of the view id.
        /// </summary>
        internal const string QsViewId = "viewid";

        /// <summary>
        /// Query string key of the page to return to.
        /// </summary>
        internal const string QsSourcePage = "Source";

        /// <summary>
        /// Query string key of the page number (list data source paging).
        /// </summary>
        internal const string QsPage = "page";

        /// <summary>
        /// Query string key of the list view sort field (lower case: it is compared with lower-cased keys).
        /// </summary>
        internal const string QsListSortField = "listsortfield";

        /// <summary>
        /// Query string key of the list view sort order (lower case: it is compared with lower-cased keys).
        /// </summary>
        internal const string QsListSortOrder = "listsortorder";

        /// <summary>
        /// Query string key of the print option: 1 all items, 2 items in current search, 3 items in current page.
        /// </summary>
        internal const string PrintOption = "printoption";

        #endregion

        #region Layouts

        /// <summary>
        /// The product folder under _layouts.
        /// </summary>
        internal const string LayoutsRootFolder = "BraleTo/VelnoVo";

        /// <summary>
        /// The folder of the product pages under <see cref="LayoutsRootFolder"/>.
        /// </summary>
        internal const string PagesFolder = "Pages";

        /// <summary>
        /// Gets the full path of the default XSLT of the card view.
        /// </summary>
        internal static string DefaultXsltFilePath
        {
            // This is a file system path with backslashes, not a URL. Its folders repeat
            // LayoutsRootFolder ("BraleTo/VelnoVo") plus XSLT, so renaming one needs the other,
            // and it is rebuilt on every read.
            get { return Utilities.GetLayoutsPath() + @"\BraleTo\VelnoVo\XSLT\CardView.xslt"; }
        }

        #endregion

        #region Search

        /// <summary>
        /// The search scope of people.
        /// </summary>
        internal const string PeopleScope = "People";

        /// <summary>
        /// The maximum number of rows a search returns.
        /// </summary>
        internal const int SearchRowLimit = 500;

        /// <summary>
        /// The maximum number of people printed in the card view.
        /// </summary>
        internal const int CardViewPrintLimit = 100;

        /// <summary>
        /// The default number of people on a page.
        /// </summary>
        internal const int DefaultPageSize = 10;

        /// <summary>
        /// The default width and height of the profile picture, in pixels.
        /// </summary>
        internal const int DefaultImageWidth = 50;

        /// <summary>
        /// The name of the search result table.
        /// </summary>
        internal const string ResultTableName = "SearchResults";

        /// <summary>
        /// The name of the people picker result table.
        /// </summary>
        internal const string ManagePeopleResultTableName = "PickerPeople";

        /// <summary>
        /// Separates the filter-value pairs and the free text in the search keyword.
        /// </summary>
        internal const string DelimiterSearchKeyword = " ";

        /// <summary>
        /// Separates a filter from its value in the search keyword.
        /// </summary>
        internal const string DelimiterSearchFieldValueSeparator = ":";

        /// <summary>
        /// The wild card appended to filter values.
        /// </summary>
        internal const string WildCardFreeText = "*";

        #endregion

        #region Views

        /// <summary>
        /// The name of the default view created with the view list.
        /// </summary>
        internal const string DefaultViewName = "Default View";

        /// <summary>
        /// Separates the display fields stored in a view.
        /// </summary>
        internal const string DelimiterDisplayFields = ";";

        /// <summary>
        /// Stands for <see cref="DelimiterDisplayFields"/> inside a display field name.
        /// </summary>
        internal const string EscapeDelimiterDisplayFields = "!@#EscapeQM#@!";

        /// <summary>
        /// Separates the filter fields stored in a view.
        /// </summary>
        internal const string DelimiterFilterFields = ";";

        /// <summary>
        /// Stands for <see cref="DelimiterFilterFields"/> inside a filter field name.
        /// </summary>
        internal const string EscapeDelimiterFilterFields = "!@#EscapeQM#@!";

        /// <summary>
        /// The character a view name may not hold.
        /// </summary>
        internal const string InvalidChar = "'";

        /// <summary>
        /// The character stored in place of <see cref="InvalidChar"/>.
        /// </summary>
        internal const string ReplacingChar = "\u2019";

        #endregion

        #region View list

        /// <summary>
        /// The title of the view list.
        /// </summary>
        internal const string ViewListName = "CCPeopleDirectoryViews";

        /// <summary>
        /// The title of the view list.
        /// </summary>
        internal const string ViewList = ViewListName;

        /// <summary>
        /// The name of the list template of the view list.
        /// </summary>
        internal const string ViewListTemplateName = "CCPeopleDirectoryViewsTemplate";

        /// <summary>
        /// The description of the view list.
        /// </summary>
        internal const string ViewListTemplateDescription = "Views of the People Directory web parts.";

        /// <summary>
        /// View list column: item id.
        /// </summary>
        internal const string ListColumnNameId = "ID";

        /// <summary>
        /// View list column: view name.
        /// </summary>
        internal const string ListColumnNameViewName = "ViewName";

        /// <summary>
        /// View list column: whether the view is the default view.
        /// </summary>
        internal const string ListColumnNameIsDefaultView = "IsDefaultView";

        /// <summary>
        /// View list column: display fields.
        /// </summary>
        internal const string ListColumnNameDisplayFields = "DisplayFields";

        /// <summary>
        /// View list column: filter fields.
        /// </summary>
        internal const string ListColumnNameFilterFields = "FilterFields";

        /// <summary>
        /// View list column: XSLT of the card view.
        /// </summary>
        internal const string ListColumnNameXslt = "Xslt";

        /// <summary>
        /// View list column: view type.
        /// </summary>
        internal const string ListColumnNameViewType = "ViewType";

        /// <summary>
        /// View list column: show online presence.
        /// </summary>
        internal const string ListColumnNameShowOnlinePresence = "ShowOnlinePresence";

        /// <summary>
        /// View list column: show the profile picture.
        /// </summary>
        internal const string ListColumnNameShowMySiteImage = "ShowMySiteImage";

        /// <summary>
        /// View list column: width and height of the profile picture.
        /// </summary>
        internal const string ListColumnNameImageDimension = "ImageDimension";

        /// <summary>
        /// View list column: sort field.
        /// </summary>
        internal const string ListColumnNameSortField = "SortField";

        /// <summary>
        /// View list column: sort order.
        /// </summary>
        internal const string ListColumnNameSortOrder = "SortOrder";

        /// <summary>
        /// View list column: page size.
        /// </summary>
        internal const string ListColumnNamePageSize = "PageSize";

        /// <summary>
        /// View list column: filter type.
        /// </summary>
        internal const string ListColumnNameFilterType = "FilterType";

        /// <summary>
        /// View list column: show the link to the user's My Site.
        /// </summary>
        internal const string ListColumnNameShowMySiteLink = "ShowMySiteLink";

        /// <summary>
        /// View list column: data source type.
        /// </summary>
        internal const string ListColumnNameDataSourceType = "DataSourceType";

        /// <summary>
        /// View list column: URL of the user information list.
        /// </summary>
        internal const string ListColumnNameUserInfoListUrl = "UserInfoListUrl";

        #endregion

        #region Manage people list

        /// <summary>
        /// The title of the list of hidden people.
        /// </summary>
        internal const string ManagePeopleListName = "CCManagePeople";

        /// <summary>
        /// The name of the list template of the list of hidden people.
        /// </summary>
        internal const string ManagePeopleListTemplateName = "CCManagePeopleTemplate";

        /// <summary>
        /// Manage people list column: account name of the hidden person.
        /// </summary>
        internal const string ManagePeopleAccountColName = "AccountDisplayName";

        /// <summary>
        /// People picker result: matching people found.
        /// </summary>
        internal const string PickerEntityMatch = "Match";

        /// <summary>
        /// People picker result: the matching people are already in the list.
        /// </summary>
        internal const string PickerEntityAddedinList = "AddedInList";

        /// <summary>
        /// People picker result: no matching people.
        /// </summary>
        internal const string PickerEntityNoMatch = "NoMatch";

        #endregion

        #region Manage properties list

        /// <summary>
        /// The title of the properties list (in the root web).
        /// </summary>
        internal const string ManagePropertiesListName = "CCManageProperties";

        /// <summary>
        /// The URL of the properties list, relative to the root web.
        /// </summary>
        internal const string ManagePropertiesListUrl = "Lists/CCManageProperties";

        /// <summary>
        /// The id of the feature that holds the list template of the properties list.
        /// </summary>
        internal const string ManagePropertiesListFeatureId = "9BA5DE96-0AF4-47A3-BE3C-14F87A44E487";

        /// <summary>
        /// The ID of the List element of DefaultListData.xml that holds the default properties.
        /// </summary>
        internal const string ManagePropertiesListDefaultDataSourceID = "ManageProperties";

        /// <summary>
        /// Properties list column: property name.
        /// </summary>
        internal const string ManagePropertiesListColumn_PropertyName = "PropertyName";

        /// <summary>
        /// Properties list column: display name.
        /// </summary>
        internal const string ManagePropertiesListColumn_DisplayName = "DisplayName";

        /// <summary>
        /// Properties list column: whether the property is multivalued.
        /// </summary>
        internal const string ManagePropertiesListColumn_IsMultiValued = "IsMultiValued";

        /// <summary>
        /// Properties list column: whether the property can be deleted.
        /// </summary>
        internal const string ManagePropertiesListColumn_CanBeDeleted = "CanBeDeleted";

        #endregion

        #region User information list

        /// <summary>
        /// The title of the user information list.
        /// </summary>
        internal const string UserInfoListName = "CCUserInfoList";

        /// <summary>
        /// The name of the list template of the user information list.
        /// </summary>
        internal const string UserInfoListTemplateName = "CCUserInfoListTemplate";

        #endregion

        #region User profile properties

        /// <summary>
        /// Property name: account name.
        /// </summary>
        internal const string PropertyNameAccountName = "AccountName";

        /// <summary>
        /// Property name: user name.
        /// </summary>
        internal const string PropertyNameUserName = "UserName";

        /// <summary>
        /// Property name: first name.
        /// </summary>
        internal const string PropertyNameFirstName = "FirstName";

        /// <summary>
        /// Property name: last name.
        /// </summary>
        internal const string PropertyNameLastName = "LastName";

        /// <summary>
        /// Property name: preferred name.
        /// </summary>
        internal const string PropertyNamePreferredName = "PreferredName";

        /// <summary>
        /// Property name: job title.
        /// </summary>
        internal const string PropertyNameJobTitle = "Title";

        /// <summary>
        /// Property name: department.
        /// </summary>
        internal const string PropertyNameDepartment = "Department";

        /// <summary>
        /// Property name: office.
        /// </summary>
        internal const string PropertyNameOffice = "Office";

        /// <summary>
        /// Property name: work phone.
        /// </summary>
        internal const string PropertyNameWorkPhone = "WorkPhone";

        /// <summary>
        /// Property name: work e-mail.
        /// </summary>
        internal const string PropertyNameWorkEmail = "WorkEmail";

        /// <summary>
        /// Property name: picture URL.
        /// </summary>
        internal const string PropertyNamePictureUrl = "PictureURL";

        /// <summary>
        /// Property name: URL of the user's My Site.
        /// </summary>
        internal const string PropertyNameUrl = "Url";

        /// <summary>
        /// Display name: first name.
        /// </summary>
        internal const string PropertyDisplayNameFirstName = "First Name";

        /// <summary>
        /// Display name: last name.
        /// </summary>
        internal const string PropertyDisplayNameLastName = "Last Name";

        /// <summary>
        /// Display name: preferred name.
        /// </summary>
        internal const string PropertyDisplayNamePreferredName = "Name";

        /// <summary>
        /// Display name: preferred name, when the data source is a SharePoint list.
        /// </summary>
        internal const string PropertyDisplayNamePreferredNameInList = "Preferred Name";

        /// <summary>
        /// Display name: job title.
        /// </summary>
        internal const string PropertyDisplayNameJobTitle = "Job Title";

        /// <summary>
        /// Display name: department.
        /// </summary>
        internal const string PropertyDisplayNameDepartment = "Department";

        /// <summary>
        /// Display name: office.
        /// </summary>
        internal const string PropertyDisplayNameOffice = "Office";

        /// <summary>
        /// Display name: work e-mail.
        /// </summary>
        internal const string PropertyDisplayNameWorkEmail = "Work E-mail";

        /// <summary>
        /// Display name: picture.
        /// </summary>
        internal const string PropertyDisplayNamePicture = "Picture";

        #endregion

        #region User information list columns

        /// <summary>
        /// User information list column: account name.
        /// </summary>
        internal const string PropertyNameAccountNameListData = "AccountName";

        /// <summary>
        /// User information list column: first name.
        /// </summary>
        internal const string PropertyNameFirstNameListData = "FirstName";

        /// <summary>
        /// User information list column: last name.
        /// </summary>
        internal const string PropertyNameLastNameListData = "LastName";

        /// <summary>
        /// User information list column: preferred name.
        /// </summary>
        internal const string PropertyNamePreferredNameListData = "PreferredName";

        /// <summary>
        /// User information list column: public URL of the user.
        /// </summary>
        internal const string PropertyNameUrlListData = "PublicUrl";

        #endregion

        #region Default fields

        /// <summary>
        /// The fields every view displays (user profiles).
        /// </summary>
        internal static readonly FieldCollection DefaultDisplayFields = new FieldCollection
        {
            new Field(PropertyNamePreferredName, PropertyDisplayNamePreferredName)
        };

        /// <summary>
        /// The fields every view displays (SharePoint list).
        /// </summary>
        internal static readonly FieldCollection DefaultDisplayFieldsListData = new FieldCollection
        {
            new Field(PropertyNamePreferredNameListData, PropertyDisplayNamePreferredNameInList)
        };

        /// <summary>
        /// The filters every view has (user profiles).
        /// </summary>
        internal static readonly FieldCollection DefaultFilterFields = new FieldCollection
        {
            new Field(PropertyNameFirstName, PropertyDisplayNameFirstName),
            new Field(PropertyNameLastName, PropertyDisplayNameLastName)
        };

        /// <summary>
        /// The filters every view has (SharePoint list).
        /// </summary>
        internal static readonly FieldCollection DefaultFilterFieldsListData = new FieldCollection
        {
            new Field(PropertyNameFirstNameListData, PropertyDisplayNameFirstName),
            new Field(PropertyNameLastNameListData, PropertyDisplayNameLastName)
        };

        /// <summary>
        /// The fields every search selects besides the displayed ones (user profiles).
        /// </summary>
        internal static readonly FieldCollection DefaultSelectFields = new FieldCollection
        {
            new Field(PropertyNameAccountName, "Account Name"),
            new Field(PropertyNamePreferredName, PropertyDisplayNamePreferredName),
            new Field(PropertyNameWorkEmail, PropertyDisplayNameWorkEmail),
            new Field(PropertyNamePictureUrl, PropertyDisplayNamePicture),
            new Field(PropertyNameUrl, "URL")
        };

        /// <summary>
        /// The fields every search selects besides the displayed ones (SharePoint list).
        /// </summary>
        internal static readonly FieldCollection DefaultSelectFieldsListData = new FieldCollection
        {
            new Field(PropertyNameAccountNameListData, "Account Name"),
            new Field(PropertyNamePreferredNameListData, PropertyDisplayNamePreferredNameInList),
            new Field(PropertyNameWorkEmail, PropertyDisplayNameWorkEmail),
            new Field(PropertyNamePictureUrl, PropertyDisplayNamePicture),
            new Field(PropertyNameUrlListData, "URL")
        };

        /// <summary>
        /// The fields that are neither sorted nor filtered by.
        /// </summary>
        internal static readonly FieldCollection DefaultSortExcludeFields = new FieldCollection
        {
            new Field(PropertyNamePictureUrl, PropertyDisplayNamePicture),
            new Field(PropertyNameUrl, "URL"),
            new Field(PropertyNameUrlListData, "URL"),
            new Field("AboutMe", "About Me"),
            new Field("Manager", "Manager"),
            new Field("SipAddress", "SIP Address")
        };

        /// <summary>
        /// The fields whose filter values leave out the values of hidden people.
        /// </summary>
        internal static readonly FieldCollection DefaultUserRelatedFields = new FieldCollection
        {
            new Field(PropertyNameAccountName, "Account Name"),
            new Field(PropertyNameUserName, "User Name"),
            new Field(PropertyNamePreferredName, PropertyDisplayNamePreferredName),
            new Field(PropertyNameWorkEmail, PropertyDisplayNameWorkEmail)
        };

        /// <summary>
        /// The columns of the people picker results.
        /// </summary>
        internal static readonly FieldCollection DefaultManagePeoplePickerDisplayColumns = new FieldCollection
        {
            new Field(PropertyNameAccountName, "Account Name"),
            new Field(PropertyNameUserName, "User Name"),
            new Field(PropertyNameWorkEmail, PropertyDisplayNameWorkEmail)
        };

        /// <summary>
        /// The columns the people picker matches the entered text against.
        /// </summary>
        internal static readonly FieldCollection DefaultManagePeoplePickerFilterColumns = new FieldCollection
        {
            new Field(PropertyNameAccountName, "Account Name"),
            new Field(PropertyNameUserName, "User Name"),
            new Field(PropertyNamePreferredName, PropertyDisplayNamePreferredName)
        };

        #endregion
    }

    #endregion
}
