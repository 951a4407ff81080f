namespace BraleTo.SharePoint.PeopleDirectory.Data
{
    #region namespace(s)

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Security;
    using System.Text;
    using System.Web;
    using System.Xml.Linq;
    using BraleTo.SharePoint.PeopleDirectory.Common;

    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;

    #endregion

    /// <summary>
    /// The sample data manager.
    /// </summary>
    internal class ListDataManager
    {
        #region private fields

        /// <summary>
        /// The sharepoint web.
        /// </summary>
        private SPWeb _web;

        /// <summary>
        /// The target list name.
        /// </summary>
        private string _targetListName;

        /// <summary>
        /// The default data id.
        /// </summary>
        private string _defaultDataId;

        /// <summary>
        /// primary key field name
        /// </summary>
        private string _primaryKeyColumnName;

        /// <summary>
        /// Primary key column type
        /// </summary>
        private string _primaryKeyColumnType;

        /// <summary>
        /// flag for checking duplicate record 
        /// </summary>
        private bool _checkDuplicates;

        /// <summary>
        /// source xml file path
        /// </summary>
        private string _sourceXmlFilePath;

        #region public properties

        /// <summary>
        /// Gets or sets the Sharepoint web.
        /// </summary>
        /// <value>
        /// The Sharepoint web.
        /// </value>
        public SPWeb Web
        {
            get { return _web; }
            set { _web = value; }
        }

        /// <summary>
        /// Gets or sets the name of the target list.
        /// </summary>
        /// <value>
        /// The name of the target list.
        /// </value>
        public string TargetListName
        {
            get { return _targetListName; }
            set { _targetListName = value; }
        }

        /// <summary>
        /// Gets or sets the default data id.
        /// </summary>
        /// <value>The default data id.</value>
        public string DefaultDataId
        {
            get { return _defaultDataId; }
            set { _defaultDataId = value; }
        }

        /// <summary>
        /// Gets or sets the primary key column name
        /// </summary>
        /// <value>The primary key column name.</value>
        public string PrimaryKeyColumnName
        {
            get { return _primaryKeyColumnName; }
            set { _primaryKeyColumnName = value; }
        }

        /// <summary>
        /// Gets or sets the type of the primary key column.
        /// </summary>
        /// <value>The type of the primary key column.</value>
        public string PrimaryKeyColumnType
        {
            get { return _primaryKeyColumnType; }
            set { _primaryKeyColumnType = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [check duplicates].
        /// </summary>
        /// <value><c>true</c> if [check duplicates]; otherwise, <c>false</c>.</value>
        public bool CheckDuplicates
        {
            get { return _checkDuplicates; }
            set { _checkDuplicates = value; }
        }

        /// <summary>
        /// Gets or sets the source XML file path.
        /// </summary>
        /// <value>The source XML file path.</value>
        public string SourceXmlFilePath
        {
            get { return _sourceXmlFilePath; }
            set { _sourceXmlFilePath = value; }
        }
        #endregion
        #endregion

        #region public methods

        /// <summary>
        /// Initializes a new instance of the <see cref="ListDataManager"/> class.
        /// </summary>
        /// <param name="web">
        /// The sharepoint web.
        /// </param>
        /// <param name="sourceFilePath">
        /// The source file path.
        /// </param>
        /// <param name="targetListName">
        /// The Person list name.
        /// </param>
        /// <param name="defaultDataId">Type of the default data id.</param>
        public ListDataManager(SPWeb web, string sourceFilePath, string targetListName, string defaultDataId)
        {
            // Only the web, source file, list and data id are set here. Duplicate checking stays
            // off until CheckDuplicates and PrimaryKeyColumnName are set through their properties.
            _web = web;
            _sourceXmlFilePath = sourceFilePath;
            _targetListName = targetListName;
            _defaultDataId = defaultDataId;
        }

        /// <summary>
        /// Populate default values in the specified list
        /// </summary>
        public void AddDefaultValues()
        {
            // XDocument.Load throws if the file is missing or is not well-formed XML.
            XDocument xdoc = this.LoadDefaultDataFile();

            if (xdoc != null)
            {
                // Selects the root's List elements whose ID attribute equals DefaultDataId
                // exactly, with an ordinal, case-sensitive comparison.
                var xlistData = from xlist in xdoc.Root.Elements("List")
                                where xlist.Attributes("ID").Any()
                                && xlist.Attribute("ID").Value.Equals(_defaultDataId)
                                select xlist;

                // First throws InvalidOperationException when no List element carries that ID, and
                // only the first one is used when several do.
                XElement xiListData = xlistData.First();

                // Rows are taken from any depth under Data and Rows, in document order.
                var xlistRow = from xlistDataRows in xiListData.Descendants("Data").Descendants("Rows").Descendants("Row")
                               select xlistDataRows;

                SPList list = this.GetList();
                if (xlistRow != null && list != null)
                {
                    // Unsafe updates are allowed only while the writes run; the finally block
                    // turns them back off even when an item update throws.
                    this._web.AllowUnsafeUpdates = true;
                    try
                    {
                        foreach (XElement xRow in xlistRow)
                        {
                            SPListItem newItem = null;
                            bool isDuplicateRecord = false;

                            foreach (XElement xField in xRow.Descendants("Field"))
                            {
                                // The item is created on the first Field, so a Row with no Field
                                // elements adds nothing. Items.Add only stages the item; nothing
                                // is stored until Update.
                                if (newItem == null)
                                {
                                    newItem = list.Items.Add();
                                }

                                // A Field without a Name attribute is neither assigned nor
                                // compared against the key column.
                                string fieldName = xField.Attributes("Name").Any() ? xField.Attribute("Name").Value : null;
                                string fieldValue = xField.Value;

                                //// Localize Resource
                                string isResourceKey = xField.Attributes("IsResourceKey").Any() ? xField.Attribute("IsResourceKey").Value : null;
                                // With IsResourceKey set to "true" in any casing, the element text
                                // is a key into the VelnoVo global resources. It is replaced by
                                // the current-culture value before the duplicate check, so
                                // duplicates are compared on the localized text.
                                if (!string.IsNullOrEmpty(isResourceKey) && isResourceKey.Equals("true", StringComparison.OrdinalIgnoreCase))
                                {
                                    fieldValue = (string)HttpContext.GetGlobalResourceObject("VelnoVo", fieldValue, CultureInfo.CurrentCulture);
                                }
                                
                                // Check for Duplication. If Duplicate found, Set the Flag.
                                if (this._checkDuplicates && !string.IsNullOrEmpty(_primaryKeyColumnName) &&
                                    this._primaryKeyColumnName.Equals(fieldName) &&
                                    this.IsDuplicate(this._primaryKeyColumnName, this._primaryKeyColumnType, fieldValue))
                                {
                                    // Only the primary key field triggers the lookup. On a
                                    // duplicate the rest of the row is skipped and the staged item
                                    // is never updated, so fields assigned before the key are
                                    // discarded with it.
                                    isDuplicateRecord = true;
                                    break;
                                }
                                else if (!string.IsNullOrEmpty(fieldName))
                                {
                                    newItem[fieldName] = fieldValue;
                                }
                            }

                            // A row is saved only if it had at least one Field and no duplicate
                            // key.
                            if (newItem != null && !isDuplicateRecord)
                            {
                                newItem.Update();
                            }
                        }
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        this._web.AllowUnsafeUpdates = false;
                    }
                }
            }
        }

        /// <summary>
        /// Query UserInformation List to get distinct values used to filter the user's listing
        /// </summary>
        /// <param name="filterField">Selected Filter Field</param>
        /// <param name="userInfoList">Specified List</param>
        /// <returns>DataTable filer values</returns>
        internal static DataTable GetFilterValues(string filterField, string userInfoList)
        {
            DataTable dt = null;
            bool bIsMultiLookup = false;

            // Opens a fresh SPSite and SPWeb for the current context's URLs, and the using blocks
            // dispose both.
            using (SPSite rootWebSite = new SPSite(SPContext.Current.Site.Url))
            {
                using (SPWeb spWeb = rootWebSite.OpenWeb(SPContext.Current.Web.ServerRelativeUrl))
                {
                    spWeb.AllowUnsafeUpdates = true;
                    SPList listObject = spWeb.GetList(userInfoList);

                    SPQuery qryDistinctValues = new SPQuery();
                    SPField spFieldObject = null;

                    SPFieldCollection spfFields = listObject.Fields;
                    foreach (SPField spField in spfFields)
                    {
                        // Matches on display title, and only on fields that can be deleted and are
                        // not hidden; the first such field is used. filterField must name one,
                        // since spFieldObject is dereferenced right after.
                        if (spField.Title.Equals(filterField) && spField.CanBeDeleted && !spField.Hidden)
                        {
                            spFieldObject = spField;
                            break;
                        }
                    }

                    // Calculated and Lookup fields are parsed as multi-value here, while the other
                    // overload treats only Calculated that way.
                    if (spFieldObject.Type == SPFieldType.Calculated || spFieldObject.Type == SPFieldType.Lookup)
                    {
                        bIsMultiLookup = true;
                    }

                    {
                        IEnumerable<string> fieldValues = null;

                        // ID greater than 0 matches every item, since list item IDs start at 1.
                        qryDistinctValues.Query = "<Where><Gt><FieldRef Name=\"ID\" /><Value Type=\"Counter\">0</Value></Gt></Where>";
                        SPListItemCollection collListItems = listObject.GetItems(qryDistinctValues);

                        // When the list has no items, dt stays null rather than becoming an empty
                        // table.
                        if (collListItems != null && collListItems.Count > 0)
                        {
                            fieldValues = Utilities.ParseFields(collListItems, spFieldObject.InternalName, bIsMultiLookup);
                            dt = ToDataTable(fieldValues, spFieldObject.InternalName);
                        }

                        spWeb.AllowUnsafeUpdates = false;
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// Query UserInformation List to get filtered values to filter the user's listing based on hidden people list
        /// </summary>
        /// <param name="filterField">Selecte Filter Field</param>
        /// <param name="dtManagedPeople">DataTable of Hidden Users</param>
        /// <param name="userInfoList">Specified List</param>
        /// <returns> DataTable filer values</returns>
        internal static DataTable GetFilterValues(string filterField, DataTable dtManagedPeople, string userInfoList)
        {
            DataTable dtFilteredValues = null;
            bool bIsMultiLookup = false;

            using (SPSite rootWebSite = new SPSite(SPContext.Current.Site.Url))
            {
                using (SPWeb spWeb = rootWebSite.OpenWeb(SPContext.Current.Web.ServerRelativeUrl))
                {
                    spWeb.AllowUnsafeUpdates = true;
                    SPList userInfoListObj = spWeb.GetList(userInfoList);
                    // The field is looked up through the collection indexer rather than the
                    // title-and-visibility scan used by the other overload.
                    SPField spFieldObject = userInfoListObj.Fields[filterField];

                    if (spFieldObject.Type == SPFieldType.Calculated)
                    {
                        bIsMultiLookup = true;
                    }

                    SPQuery spQuery = new SPQuery();
                    IEnumerable<string> fieldValues = null;

                    // The query excludes every value present in dtManagedPeople for this field.
                    spQuery.Query = GetQueryToFilterUsers(spFieldObject.InternalName, dtManagedPeople);
                    SPListItemCollection collListItems = userInfoListObj.GetItems(spQuery);

                    if (collListItems != null && collListItems.Count > 0)
                    {
                        fieldValues = Utilities.ParseFields(collListItems, spFieldObject.InternalName, bIsMultiLookup);
                        dtFilteredValues = ToDataTable(fieldValues, spFieldObject.InternalName);
                    }

                    spWeb.AllowUnsafeUpdates = false;
                }
            }

            return dtFilteredValues;
        }

        /// <summary>
        /// Build Query to Filter People
        /// </summary>
        /// <param name="filterField">Selecte Filter Field Name</param>
        /// <param name="dtManagedPeople">DataTable of Hidden People</param>
        /// <returns>Query String</returns>
        private static string GetQueryToFilterUsers(string filterField, DataTable dtManagedPeople)
        {
            StringBuilder queryString = new StringBuilder();
            StringBuilder query = new StringBuilder();
            StringBuilder clause = new StringBuilder();

            queryString.Append("<Where>");
            clause.Append("<Gt>");
            clause.Append("<FieldRef Name=\"ID\" /><Value Type=\"Counter\">0</Value>");
            clause.Append("</Gt>");

            // The people table must hold a column named after the field's internal name in upper
            // case; for example, internal name Department needs column DEPARTMENT. Otherwise no
            // exclusions are applied.
            if (dtManagedPeople != null && dtManagedPeople.Rows.Count > 0 && dtManagedPeople.Columns.Contains(filterField.ToUpperInvariant()))
            {
                queryString.Append("<And>");
                queryString.Append(clause);
                // The {0} placeholder is filled by string.Format at the end with the chain of Neq
                // clauses.
                queryString.Append("{0}</And>");
                queryString.Append("</Where>");

                for (int i = 0; i < dtManagedPeople.Rows.Count; i++)
                {
                    StringBuilder subQueryString = new StringBuilder();
                    // Values are XML-escaped before they enter the CAML text.
                    string exprVal = SecurityElement.Escape(dtManagedPeople.Rows[i][filterField.ToUpperInvariant()].ToString());

                    subQueryString.Append("<Neq><FieldRef Name='")
                                  .Append(filterField)
                                  .Append("' />")
                                  .Append("<Value Type='Text'>")
                                  .Append(exprVal)
                                  .Append("</Value></Neq>");

                    // An empty value adds no Neq clause.
                    if (dtManagedPeople.Rows[i][filterField.ToUpperInvariant()].ToString() != string.Empty)
                    {
                        if (query.Length == 0)
                        {
                            query.Append(subQueryString);
                        }
                        else
                        {
                            // A CAML And takes exactly two children, so each new Neq wraps the
                            // chain built so far. Values a, b, c give a, then <And>a b</And>, then
                            // <And><And>a b</And> c</And>.
                            query.Insert(0, "<And>");
                            query.Append(subQueryString);
                            query.Append("</And>");
                        }
                    }
                }
            }
            else
            {
                queryString.Append(clause);
                queryString.Append("</Where>");
            }

            // When no non-empty value was found, the plain ID greater than 0 clause is returned
            // and queryString is ignored.
            return query.Length == 0 ? "<Where>" + clause + "</Where>" : string.Format(queryString.ToString(), query.ToString());
        }

        /// <summary>
        /// Converts strings collection to data table
        /// </summary>
        /// <typeparam name="T">Type of the object in collection</typeparam>
        /// <param name="items">strings collection </param>
        /// <param name="columnName">Name of the columns</param>
        /// <returns>Datatable of the strings</returns>
        public static DataTable ToDataTable<T>(IEnumerable<T> items, string columnName)
        {
            DataTable tbl = new DataTable();
            foreach (T item in items)
            {
                // The column is created on the first item, so an empty sequence returns a table
                // with no columns and no rows.
                if (tbl.Columns.Count == 0)
                {
                    tbl.Columns.Add(columnName, typeof(string));
                }

                var row = tbl.NewRow();
                row[columnName] = item.ToString();
                tbl.Rows.Add(row);
            }

            return tbl;
        }

        #endregion

        /// <summary>
        /// Loads the sample default data file.
        /// </summary>
        /// <returns>
        /// XDocument Object.
        /// </returns>
        private XDocument LoadDefaultDataFile()
        {
            return XDocument.Load(this._sourceXmlFilePath);
        }

        /// <summary>
        /// Get the SPList object for the specified list name
        /// </summary>
        /// <returns>
        /// SPList Object.
        /// </returns>
        private SPList GetList()
        {   
            SPList list = null;
            try
            {
                // Looks up the list by title, and any exception from the lookup is rethrown
                // unchanged.
                list = this._web.Lists[this._targetListName];
            }
            catch
            {
                throw;
            }

            return list;
        }

        /// <summary>
        /// Determines whether the specified primary key column name is duplicate or not.
        /// </summary>
        /// <param name="primaryKeyColumnName">
        /// Name of the primary key column.
        /// </param>
        /// <param name="primaryKeyColumnType">
        /// Type of the primary key column.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        ///   <c>true</c> if the specified primary key column name is duplicate; otherwise, <c>false</c>.
        /// </returns>
        private bool IsDuplicate(string primaryKeyColumnName, string primaryKeyColumnType, string value)
        {
            string camlQueryString = GetDuplicateItemQuery(primaryKeyColumnName, primaryKeyColumnType, value);
            // Any item already holding the value counts as a duplicate.
            SPListItemCollection spListItemCollection = Common.Utilities.GetCamlQueryResult(this._web, this._targetListName, camlQueryString, true);

            return spListItemCollection != null && spListItemCollection.Count > 0;
        }

        /// <summary>
        /// Gets the duplicate item query.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="columnType">Type of the column.</param>
        /// <param name="value">The value.</param>
        /// <returns>CAML Query</returns>
        private string GetDuplicateItemQuery(string columnName, string columnType, string value)
        {
            StringBuilder camlQuery = new StringBuilder();

            // Without a configured type, the comparison value is typed as Text.
            if (string.IsNullOrEmpty(columnType))
            {
                columnType = "Text";
            }

            // The value is XML-escaped. For example, column Title with value A&B gives
            // <Where><Eq><FieldRef Name="Title" /><Value Type="Text">A&amp;B</Value></Eq></Where>.
            camlQuery.Append("<Where><Eq><FieldRef Name=\"")
                     .Append(columnName)
                     .Append("\" /><Value Type=\"")
                     .Append(columnType)
                     .Append("\">")
                     .Append(SecurityElement.Escape(value))
                     .Append("</Value></Eq></Where>");

            return camlQuery.ToString();
        }
    }
}
