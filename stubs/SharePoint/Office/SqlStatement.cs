// Stand-in for SharePoint Server (Microsoft.Office.Server.Search.Query): the search SQL dialect, as far as the
// product writes it, parsed by recursive descent and run over the user profiles of farm.xml.
//   statement := SELECT column {, column} FROM SCOPE() [WHERE or] [ORDER BY column [ASC|DESC] {, ...}]
//   or        := and {OR and}            and := factor {AND factor}          (keywords in any case)
//   factor    := ( or ) | CONTAINS(column, 'condition') | column LIKE 'pattern' | column (= | != | <>) 'text'
//   column    := name | "name"           'text': '' stands for '
// A column is the profile property whose managed name (else name) it is, case-insensitively, else a <Value> name;
// SCOPE is 'People' for every profile; Path and Url (unless stored) are the site's Person.aspx?accountname= page.
// Multi-valued properties come back as string[] and match when any of their values does; != is the negation of =.
// CONTAINS condition: terms "a phrase", "prefix*" or word, joined by AND (or nothing) / OR; matched word by word,
// case-insensitively. LIKE: % any run, _ one character. Comparisons ignore case. ORDER BY sorts case-insensitively
// (stable; without it file order is kept). Anything else throws InvalidOperationException ("Malformed query").
namespace Microsoft.Office.Server.Search.Query
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Microsoft.Office.Server.UserProfiles;
    using Profile = System.Collections.Generic.Dictionary<string, string>;

    /// <summary>
    /// Turns search SQL text into filters over in-memory profile dictionaries and runs them there,
    /// rather than sending the query to a search index as the real FullTextSqlQuery does. The
    /// constructor splits the whole text into tokens up front and fails at once on any character
    /// the lexer cannot place. Parse then reads those tokens through a shared cursor using Accept
    /// and Expect, resolving each column and building the WHERE clause as nested predicate
    /// closures. It also throws if any tokens remain at the end. Run filters the profiles and sorts
    /// them if ORDER BY was given, then counts every match before cutting out the requested page.
    /// </summary>
    internal sealed class SqlStatement
    {
        private static readonly Regex Lexer = new Regex(@"\s*(?:('(?:[^']|'')*')|(""[^""]*"")|(!=|<>|[(),=])|([\w.\-]+)|(\S))");
        private static readonly Regex Words = new Regex(@"[\p{L}\p{N}_]+");
        private static readonly Regex Terms = new Regex(@"""([^""]*)""|(\S+)");
        private static readonly StringComparer IgnoreCase = StringComparer.OrdinalIgnoreCase;

        private readonly List<string> tokens;
        private readonly List<Property> properties;
        private readonly List<Profile> profiles;
        private readonly HashSet<string> valueNames;
        private readonly string siteUrl;
        private readonly List<Column> select = new List<Column>();
        private readonly List<Tuple<Column, bool>> orderBy = new List<Tuple<Column, bool>>();
        private Func<Profile, bool> where = p => true;
        private int pos;

        private SqlStatement(string sql, List<Property> properties, List<Profile> profiles, string siteUrl)
        {
            List<Match> matches = Lexer.Matches(sql ?? string.Empty).Cast<Match>().ToList();
            tokens = matches.Select(m => m.Value.Trim()).ToList();
            this.properties = properties;
            this.profiles = profiles;
            this.siteUrl = (siteUrl ?? string.Empty).TrimEnd('/');
            valueNames = new HashSet<string>(profiles.SelectMany(x => x.Keys), IgnoreCase);
            if (matches.Any(m => m.Groups[5].Success))
            {
                Fail("unexpected " + matches.First(m => m.Groups[5].Success).Value.Trim());
            }
        }

        /// <summary>Parses the statement; columns are resolved against the properties and the profiles it will run over.</summary>
        internal static SqlStatement Parse(string sql, List<Property> properties, List<Profile> profiles, string siteUrl)
        {
            SqlStatement s = new SqlStatement(sql, properties, profiles, siteUrl);
            s.Expect("SELECT");
            do
            {
                s.select.Add(s.ColumnNamed(s.Name()));
            }
            while (s.Accept(","));
            s.Expect("FROM");
            s.Expect("SCOPE");
            s.Expect("(");
            s.Expect(")");
            if (s.Accept("WHERE"))
            {
                s.where = s.Or();
            }

            if (s.Accept("ORDER"))
            {
                s.Expect("BY");
                do
                {
                    Column column = s.ColumnNamed(s.Name());
                    bool descending = s.Accept("DESC");
                    if (!descending)
                    {
                        s.Accept("ASC");
                    }

                    s.orderBy.Add(Tuple.Create(column, descending));
                }
                while (s.Accept(","));
            }

            if (s.pos < s.tokens.Count)
            {
                s.Fail("unexpected " + s.tokens[s.pos]);
            }

            return s;
        }

        /// <summary>Filters, sorts and pages the profiles; the page has the SELECT columns in their order.</summary>
        internal DataTable Run(int startRow, int rowLimit, out int totalRows)
        {
            List<Profile> all = profiles.Where(where).ToList();
            if (orderBy.Count > 0)
            {
                StringComparer text = StringComparer.InvariantCultureIgnoreCase;
                all = all.OrderBy(p => p, Comparer<Profile>.Create((a, b) => orderBy
                    .Select(o => (o.Item2 ? -1 : 1) * text.Compare(SortKey(a, o.Item1), SortKey(b, o.Item1))).FirstOrDefault(r => r != 0))).ToList();
            }

            totalRows = all.Count;
            DataTable table = new DataTable("RelevantResults");
            List<Column> columns = select.Where((c, i) => !select.Take(i).Any(x => IgnoreCase.Equals(x.Name, c.Name))).ToList();
            columns.ForEach(c => table.Columns.Add(c.Name, c.Multivalued ? typeof(string[]) : typeof(string)));
            foreach (Profile p in all.Skip(Math.Max(startRow, 0)).Take(Math.Max(rowLimit, 0)))
            {
                table.Rows.Add(columns.Select(c => Values(p, c)).Select((v, i) =>
                    v.Length == 0 ? DBNull.Value : columns[i].Multivalued ? v : (object)v[0]).ToArray());
            }

            return table;
        }

        private string SortKey(Profile p, Column c) => Values(p, c).Length == 0 ? null : string.Join(";", Values(p, c));

        private string[] Values(Profile profile, Column c)
        {
            string value;
            if (c.ValueName != null)
            {
                return !profile.TryGetValue(c.ValueName, out value) || value.Length == 0 ? new string[0]
                    : c.Multivalued ? value.Split(';').Select(x => x.Trim()).Where(x => x.Length > 0).ToArray() : new[] { value };
            }

            profile.TryGetValue("AccountName", out value);
            return new[] { IgnoreCase.Equals(c.Name, "SCOPE") ? "People" : siteUrl + "/Person.aspx?accountname=" + Uri.EscapeDataString(value ?? string.Empty) };
        }

        private Column ColumnNamed(string name)
        {
            Property p = properties.FirstOrDefault(x => IgnoreCase.Equals(x.ManagedPropertyName, name)) ?? properties.FirstOrDefault(x => IgnoreCase.Equals(x.Name, name));
            if (p == null && !valueNames.Contains(name) && !new[] { "SCOPE", "Path", "Url" }.Contains(name, IgnoreCase))
            {
                Fail("property " + name + " does not exist");
            }

            return new Column { Name = name, ValueName = p != null ? p.Name : valueNames.Contains(name) ? name : null, Multivalued = p != null && p.IsMultivalued };
        }

        private Func<Profile, bool> Or() => Chain("OR", And);

        private Func<Profile, bool> And() => Chain("AND", Factor);

        /// <summary>operand {keyword operand}: OR is true when any operand is, AND when all are.</summary>
        private Func<Profile, bool> Chain(string keyword, Func<Func<Profile, bool>> operand)
        {
            List<Func<Profile, bool>> operands = new List<Func<Profile, bool>> { operand() };
            while (Accept(keyword))
            {
                operands.Add(operand());
            }

            return keyword == "OR" ? (Func<Profile, bool>)(p => operands.Any(o => o(p))) : p => operands.All(o => o(p));
        }

        private Func<Profile, bool> Factor()
        {
            if (Accept("("))
            {
                Func<Profile, bool> inner = Or();
                Expect(")");
                return inner;
            }

            bool contains = Accept("CONTAINS");
            if (contains)
            {
                Expect("(");
            }

            Column c = ColumnNamed(Name());
            if (contains)
            {
                Expect(",");
                Func<string, bool> condition = Condition(Text());
                Expect(")");
                return p => Values(p, c).Any(condition);
            }

            if (Accept("LIKE"))
            {
                string pattern = "^" + string.Concat(Text().Select(ch => ch == '%' ? ".*" : ch == '_' ? "." : Regex.Escape(ch.ToString()))) + "$";
                Regex like = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                return p => Values(p, c).Any(like.IsMatch);
            }

            bool equal = Accept("=");
            if (!equal && !Accept("!=") && !Accept("<>"))
            {
                Fail("expected =, !=, <> or LIKE after " + c.Name);
            }

            string text = Text();
            return p => Values(p, c).Any(v => IgnoreCase.Equals(v, text)) == equal;
        }

        /// <summary>A CONTAINS condition: OR-groups of AND-ed terms, each a phrase whose last word may be a prefix.</summary>
        private Func<string, bool> Condition(string condition)
        {
            var groups = new List<List<Func<string[], bool>>> { new List<Func<string[], bool>>() };
            foreach (Match m in Terms.Matches(condition))
            {
                string term = m.Groups[1].Success ? m.Groups[1].Value : m.Value;
                if (!m.Groups[1].Success && IgnoreCase.Equals(term, "OR"))
                {
                    groups.Add(new List<Func<string[], bool>>());
                    continue;
                }

                if (!m.Groups[1].Success && IgnoreCase.Equals(term, "AND"))
                {
                    continue;
                }

                string[] phrase = WordsOf(term);
                bool prefix = term.TrimEnd().EndsWith("*", StringComparison.Ordinal);
                groups[groups.Count - 1].Add(words => Enumerable.Range(0, Math.Max(words.Length - phrase.Length + 1, 0)).Any(i => phrase.Select((w, j) =>
                    prefix && j == phrase.Length - 1 ? words[i + j].StartsWith(w, StringComparison.OrdinalIgnoreCase) : IgnoreCase.Equals(words[i + j], w)).All(b => b)));
            }

            if (groups.Any(g => g.Count == 0))
            {
                Fail("empty CONTAINS condition '" + condition + "'");
            }

            return value =>
            {
                string[] words = WordsOf(value);
                return groups.Any(g => g.All(t => t(words)));
            };
        }

        private static string[] WordsOf(string text) => Words.Matches(text).Cast<Match>().Select(w => w.Value).ToArray();

        private string Name()
        {
            string t = Next("a property name");
            if (t[0] != '"' && !char.IsLetterOrDigit(t[0]) && t[0] != '_')
            {
                Fail("expected a property name, found " + t);
            }

            return t.Trim('"');
        }

        private string Text()
        {
            string t = Next("a quoted string");
            if (t[0] != '\'')
            {
                Fail("expected a quoted string, found " + t);
            }

            return t.Substring(1, t.Length - 2).Replace("''", "'");
        }

        private string Next(string expected)
        {
            if (pos >= tokens.Count)
            {
                Fail("expected " + expected + " at the end");
            }

            return tokens[pos++];
        }

        private bool Accept(string keyword)
        {
            bool found = pos < tokens.Count && IgnoreCase.Equals(tokens[pos], keyword);
            pos += found ? 1 : 0;
            return found;
        }

        private void Expect(string keyword)
        {
            if (!Accept(keyword))
            {
                Fail("expected " + keyword + (pos < tokens.Count ? ", found " + tokens[pos] : " at the end"));
            }
        }

        private void Fail(string message)
        {
            throw new InvalidOperationException("Malformed query: " + message + " in: " + string.Join(" ", tokens));
        }

        private sealed class Column
        {
            public string Name;
            public string ValueName;
            public bool Multivalued;
        }
    }
}
