// Stand-in for SharePoint: CAML queries over a list's items, evaluated for real: <Where> with And/Or (two conditions each)/Eq/Neq/Gt/Geq/
// Lt/Leq/BeginsWith/Contains/IsNull/IsNotNull on <FieldRef Name=""/> and <Value Type="Text|Number|Counter|Integer|
// Boolean|DateTime">; <OrderBy> (Ascending="FALSE" for descending; ties in ID order); RowLimit; paging through
// ListItemCollectionPosition ("Paged=TRUE&p_<OrderBy field>=<value>&p_ID=<id>", with PagedPrev=TRUE for the page before).
namespace Microsoft.SharePoint
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>A query of list items.</summary>
    public sealed class SPQuery
    {
        /// <summary>An empty query: all items.</summary>
        public SPQuery()
        {
        }

        /// <summary>A query with a view's filter, order, fields and row limit.</summary>
        public SPQuery(SPView view)
        {
            this.Query = view.Query;
            this.ViewFields = view.ViewFieldsXml;
            this.RowLimit = view.RowLimit;
        }

        /// <summary>The CAML Where and OrderBy elements.</summary>
        public string Query { get; set; }

        /// <summary>The FieldRef elements of the fields to return.</summary>
        public string ViewFields { get; set; }

        /// <summary>The most items to return (0: all).</summary>
        public uint RowLimit { get; set; }

        /// <summary>Where the page starts (null: at the beginning).</summary>
        public SPListItemCollectionPosition ListItemCollectionPosition { get; set; }
    }

    /// <summary>A position in a list's items, for paging.</summary>
    public class SPListItemCollectionPosition
    {
        /// <summary>A position from its paging information ("Paged=TRUE&amp;p_ID=12").</summary>
        public SPListItemCollectionPosition(string pagingInfo)
        {
            this.PagingInfo = pagingInfo;
        }

        /// <summary>The paging information.</summary>
        public string PagingInfo { get; private set; }
    }

    /// <summary>Querying a list.</summary>
    public partial class SPList
    {
        /// <summary>The items the query selects, in its order, one page of them when it has a row limit.</summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            SPFieldCollection fields = this.Fields;
            XElement caml = Caml.Parse(query.Query, "Query");
            XElement where = caml.Element("Where");
            List<Caml.Order> order = caml.Elements("OrderBy").Elements("FieldRef")
                .Select(f => new Caml.Order(this.FieldName(Caml.FieldName(f)), !string.Equals((string)f.Attribute("Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase)))
                .ToList();

            Caml.ItemComparer comparer = new Caml.ItemComparer(fields, order);
            List<SPListItem> items = this.Items
                .Where(i => where == null || Caml.Matches(where.Elements().FirstOrDefault(), i))
                .OrderBy(i => i, comparer)
                .ToList();

            int start = 0;
            int end = items.Count;
            uint rowLimit = query.RowLimit;
            bool previous = false;
            if (query.ListItemCollectionPosition != null)
            {
                Dictionary<string, string> position = Caml.ParsePagingInfo(query.ListItemCollectionPosition.PagingInfo);
                int id;
                string idText;
                if (position.TryGetValue("p_ID", out idText) && int.TryParse(idText, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                {
                    string prev;
                    previous = position.TryGetValue("PagedPrev", out prev) && string.Equals(prev, "TRUE", StringComparison.OrdinalIgnoreCase);
                    int anchor = items.FindIndex(i => i.ID == id);
                    if (previous)
                    {
                        end = anchor >= 0 ? anchor : items.FindIndex(i => comparer.CompareToPosition(i, position, id) >= 0);
                        end = end < 0 ? items.Count : end;
                        start = rowLimit > 0 ? Math.Max(0, end - (int)rowLimit) : 0;
                    }
                    else
                    {
                        start = anchor >= 0 ? anchor + 1 : items.FindIndex(i => comparer.CompareToPosition(i, position, id) > 0);
                        start = start < 0 ? items.Count : start;
                    }
                }
            }

            if (!previous && rowLimit > 0)
            {
                end = Math.Min(items.Count, start + (int)rowLimit);
            }

            List<SPListItem> page = items.GetRange(start, end - start);
            SPListItemCollection result = new SPListItemCollection(this, page);
            if (page.Count > 0 && end < items.Count)
            {
                result.ListItemCollectionPosition = new SPListItemCollectionPosition(Caml.PagingInfo(page[page.Count - 1], order));
            }

            List<string> columns = Caml.Parse(query.ViewFields, "ViewFields").Elements("FieldRef").Select(f => this.FieldName(Caml.FieldName(f))).ToList();
            if (columns.Count > 0)
            {
                result.Columns = columns.Concat(order.Select(o => o.Field)).ToList();
            }

            return result;
        }
    }

    /// <summary>Paging and tables of a set of list items.</summary>
    public partial class SPListItemCollection
    {
        /// <summary>Where the next page starts; null when these items reach the end of the list.</summary>
        public SPListItemCollectionPosition ListItemCollectionPosition { get; internal set; }

        /// <summary>The fields a query asked for (null: all).</summary>
        internal List<string> Columns { get; set; }

        /// <summary>
        /// The items as a table (null when there are none): ID, then the list's fields (or the fields the query asked
        /// for), then values the items hold for fields the list does not declare; typed by field type.
        /// </summary>
        public DataTable GetDataTable()
        {
            if (this.Count == 0)
            {
                return null;
            }

            SPFieldCollection fields = this.List.Fields;
            List<SPField> columns = this.Columns == null
                ? fields.ToList()
                : new[] { SPField.Id }.Concat(this.Columns.Select(fields.Find).Where(f => f != null)).ToList();
            List<string> names = columns.Select(f => f.InternalName).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (this.Columns == null)
            {
                names.AddRange(this.SelectMany(i => i.StoredNames).Distinct(StringComparer.OrdinalIgnoreCase).Where(n => !names.Contains(n, StringComparer.OrdinalIgnoreCase)).ToList());
            }

            DataTable table = new DataTable();
            table.Locale = CultureInfo.InvariantCulture;
            foreach (string name in names)
            {
                SPField field = fields.Find(name);
                table.Columns.Add(name, ColumnType(field == null ? SPFieldType.Text : field.Type));
            }

            foreach (SPListItem item in this)
            {
                DataRow row = table.NewRow();
                foreach (string name in names)
                {
                    row[name] = item[name] ?? DBNull.Value;
                }

                table.Rows.Add(row);
            }

            return table;
        }

        private static Type ColumnType(SPFieldType type)
        {
            switch (type)
            {
                case SPFieldType.Counter:
                case SPFieldType.Integer:
                    return typeof(int);
                case SPFieldType.Number:
                case SPFieldType.Currency:
                    return typeof(double);
                case SPFieldType.Boolean:
                    return typeof(bool);
                default:
                    return typeof(string);
            }
        }
    }

    /// <summary>The names of the values an item holds.</summary>
    public partial class SPListItem
    {
        internal IEnumerable<string> StoredNames
        {
            get { return this.element == null ? Enumerable.Empty<string>() : this.element.Elements("Value").Select(v => (string)v.Attribute("name")).ToList(); }
        }
    }

    /// <summary>Evaluates CAML.</summary>
    internal static class Caml
    {
        /// <summary>CAML fragments (several top-level elements, possibly wrapped in the named element) under one element.</summary>
        internal static XElement Parse(string text, string wrapper)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return new XElement(wrapper);
            }

            XElement root;
            try
            {
                root = XElement.Parse("<" + wrapper + ">" + text + "</" + wrapper + ">");
            }
            catch (XmlException e)
            {
                throw new SPException("The CAML is not valid: " + e.Message, e);
            }

            XElement[] children = root.Elements().ToArray();
            // This stub unwraps a single <Query> (or <ViewFields>) element around the fragments
            // and still applies the filter. SharePoint expects SPQuery.Query without the Query
            // wrapper, and when given one it ignores the filter and returns every item.
            return children.Length == 1 && children[0].Name == wrapper ? children[0] : root;
        }

        internal static string FieldName(XElement fieldRef)
        {
            return (string)fieldRef.Attribute("Name") ?? (string)fieldRef.Attribute("ID");
        }

        /// <summary>Whether the item satisfies the condition (none: every item does).</summary>
        internal static bool Matches(XElement condition, SPListItem item)
        {
            if (condition == null)
            {
                return true;
            }

            string op = condition.Name.LocalName;
            if ((op == "And" || op == "Or") && condition.Elements().Count() != 2)
            {
                throw new SPException("Cannot complete this action: <" + op + "> takes exactly two conditions.");
            }

            switch (op)
            {
                case "And":
                    return condition.Elements().All(c => Matches(c, item));
                case "Or":
                    return condition.Elements().Any(c => Matches(c, item));
            }

            XElement fieldRef = condition.Element("FieldRef");
            if (fieldRef == null)
            {
                throw new SPException("The CAML element <" + op + "> has no FieldRef.");
            }

            object itemValue = item[FieldName(fieldRef)];
            string itemText = itemValue == null ? null : Text(itemValue);
            switch (op)
            {
                case "IsNull":
                    return string.IsNullOrEmpty(itemText);
                case "IsNotNull":
                    return !string.IsNullOrEmpty(itemText);
            }

            XElement valueElement = condition.Element("Value");
            if (valueElement == null)
            {
                // In this stub, an In element carries Values rather than one Value, so it throws
                // here. SharePoint evaluates In against its list of values.
                throw new SPException("The CAML element <" + op + "> has no Value.");
            }

            string valueType = (string)valueElement.Attribute("Type") ?? "Text";
            string valueText = valueElement.Value;
            switch (op)
            {
                case "BeginsWith":
                    return itemText != null && itemText.StartsWith(valueText, StringComparison.OrdinalIgnoreCase);
                case "Contains":
                    return itemText != null && itemText.IndexOf(valueText, StringComparison.OrdinalIgnoreCase) >= 0;
            }

            if (string.IsNullOrEmpty(itemText))
            {
                return op == "Neq";
            }

            object left = Convert(itemValue, valueType);
            object right = Convert(valueText, valueType);
            if (left == null || right == null)
            {
                return op == "Neq";
            }

            int comparison = Compare(left, right);
            switch (op)
            {
                case "Eq":
                    return comparison == 0;
                case "Neq":
                    return comparison != 0;
                case "Gt":
                    return comparison > 0;
                case "Geq":
                    return comparison >= 0;
                case "Lt":
                    return comparison < 0;
                case "Leq":
                    return comparison <= 0;
                default:
                    throw new SPException("The CAML element <" + op + "> is not supported.");
            }
        }

        /// <summary>Paging information that starts the next page after this item.</summary>
        internal static string PagingInfo(SPListItem last, IEnumerable<Order> order)
        {
            string info = "Paged=TRUE";
            foreach (Order o in order.Where(o => !string.Equals(o.Field, "ID", StringComparison.OrdinalIgnoreCase)))
            {
                object value = last[o.Field];
                info += "&p_" + o.Field + "=" + Uri.EscapeDataString(value == null ? string.Empty : Text(value));
            }

            return info + "&p_ID=" + last.ID.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The key=value pairs of paging information (keys without case).</summary>
        internal static Dictionary<string, string> ParsePagingInfo(string pagingInfo)
        {
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in (pagingInfo ?? string.Empty).TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string key = equals < 0 ? pair : pair.Substring(0, equals);
                values[key] = equals < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(equals + 1));
            }

            return values;
        }

        /// <summary>A value as invariant text (booleans as 1/0, as CAML writes them).</summary>
        private static string Text(object value)
        {
            if (value is bool)
            {
                return (bool)value ? "1" : "0";
            }

            if (value is DateTime)
            {
                return ((DateTime)value).ToString("s", CultureInfo.InvariantCulture);
            }

            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>A value as the CAML value type; null when it is not one.</summary>
        private static object Convert(object value, string type)
        {
            string text = value as string ?? Text(value);
            switch (type.ToLowerInvariant())
            {
                case "number":
                case "currency":
                case "counter":
                case "integer":
                    double number;
                    if (value is IConvertible && !(value is string) && !(value is bool))
                    {
                        return System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }

                    return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object)number : null;
                case "boolean":
                    if (value is bool)
                    {
                        return value;
                    }

                    if (text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }

                    return text == "0" || string.Equals(text, "false", StringComparison.OrdinalIgnoreCase) ? (object)false : null;
                case "datetime":
                    DateTime date;
                    if (value is DateTime)
                    {
                        return value;
                    }

                    // This stub compares dates with their time of day and ignores the
                    // IncludeTimeValue attribute. SharePoint compares DateTime values by date
                    // alone unless the Value element has IncludeTimeValue="TRUE".
                    return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date) ? (object)date : null;
                default:
                    return text;
            }
        }

        /// <summary>Compares two values: strings without case, others by their own order; null first.</summary>
        internal static int Compare(object left, object right)
        {
            if (left == null || right == null)
            {
                return left == null ? (right == null ? 0 : -1) : 1;
            }

            if (left is string || right is string || left.GetType() != right.GetType())
            {
                return string.Compare(Text(left), Text(right), StringComparison.OrdinalIgnoreCase);
            }

            return ((IComparable)left).CompareTo(right);
        }

        /// <summary>One OrderBy field.</summary>
        internal sealed class Order
        {
            internal Order(string field, bool ascending)
            {
                this.Field = field;
                this.Ascending = ascending;
            }

            internal string Field { get; private set; }

            internal bool Ascending { get; private set; }
        }

        /// <summary>Orders items by the OrderBy fields, then by ID.</summary>
        internal sealed class ItemComparer : IComparer<SPListItem>
        {
            private readonly SPFieldCollection fields;
            private readonly List<Order> order;

            internal ItemComparer(SPFieldCollection fields, List<Order> order)
            {
                this.fields = fields;
                this.order = order;
            }

            public int Compare(SPListItem x, SPListItem y)
            {
                foreach (Order o in this.order)
                {
                    int c = Caml.Compare(x[o.Field], y[o.Field]);
                    if (c != 0)
                    {
                        return o.Ascending ? c : -c;
                    }
                }

                return x.ID.CompareTo(y.ID);
            }

            /// <summary>Compares an item with a paging position (p_&lt;field&gt; values, then the ID).</summary>
            internal int CompareToPosition(SPListItem item, Dictionary<string, string> position, int id)
            {
                foreach (Order o in this.order.Where(o => !string.Equals(o.Field, "ID", StringComparison.OrdinalIgnoreCase)))
                {
                    string text;
                    if (!position.TryGetValue("p_" + o.Field, out text))
                    {
                        continue;
                    }

                    SPField field = this.fields.Find(o.Field);
                    string type = field == null ? "Text" : field.TypeAsString;
                    object itemValue = item[o.Field];
                    int c = Caml.Compare(itemValue == null ? null : Convert(itemValue, type), string.IsNullOrEmpty(text) ? null : Convert(text, type));
                    if (c != 0)
                    {
                        return o.Ascending ? c : -c;
                    }
                }

                return item.ID.CompareTo(id);
            }
        }
    }
}
