// Stand-in for SharePoint Server (Microsoft.Office.Server.Search.Query): full-text SQL queries over the farm's
// user profiles. The SQL is parsed and run by SqlStatement (SqlStatement.cs); results come back as an IDataReader.
namespace Microsoft.Office.Server.Search.Query
{
    using System;
    using System.Data;
    using System.Diagnostics;
    using Microsoft.Office.Server.UserProfiles;
    using Microsoft.SharePoint;

    /// <summary>Kinds of result table.</summary>
    public enum ResultType
    {
        None = 0,
        RelevantResults = 1,
    }

    /// <summary>How keywords combine (the SQL query language combines them itself).</summary>
    public enum KeywordInclusion
    {
        AllKeywords = 0,
    }

    /// <summary>A search query against a site's search service.</summary>
    public abstract class Query : IDisposable
    {
        protected Query(SPSite site)
        {
            Site = site ?? throw new ArgumentNullException(nameof(site));
            RowLimit = 50;
            ResultTypes = ResultType.RelevantResults;
        }

        public string QueryText { get; set; }

        public KeywordInclusion KeywordInclusion { get; set; }

        /// <summary>Stored only: words are matched as written.</summary>
        public bool EnableStemming { get; set; }

        /// <summary>Stored only: each profile is one result, there are no duplicates to trim.</summary>
        public bool TrimDuplicates { get; set; }

        /// <summary>Zero-based index of the first result returned.</summary>
        public int StartRow { get; set; }

        /// <summary>Most results returned (default 50).</summary>
        public int RowLimit { get; set; }

        public ResultType ResultTypes { get; set; }

        internal SPSite Site { get; }

        public abstract ResultTableCollection Execute();

        public void Dispose()
        {
        }
    }

    /// <summary>A query written in the search SQL syntax.</summary>
    public class FullTextSqlQuery : Query
    {
        public FullTextSqlQuery(SPSite site)
            : base(site)
        {
        }

        /// <summary>Parses QueryText and runs it over the profiles; throws InvalidOperationException when it is malformed.</summary>
        public override ResultTableCollection Execute()
        {
            Stopwatch elapsed = Stopwatch.StartNew();
            SqlStatement statement = SqlStatement.Parse(QueryText, ProfileStore.Properties(), ProfileStore.Profiles(), Site.Url);
            Stopwatch database = Stopwatch.StartNew();
            DataTable page = statement.Run(StartRow, RowLimit, out int totalRows);
            database.Stop();
            ResultTable relevant = (ResultTypes & ResultType.RelevantResults) != 0 ? new ResultTable(page, totalRows) : null;
            return new ResultTableCollection(relevant, (int)database.ElapsedMilliseconds, (int)elapsed.ElapsedMilliseconds);
        }
    }

    /// <summary>The result tables of one query.</summary>
    public class ResultTableCollection
    {
        private readonly ResultTable relevant;

        internal ResultTableCollection(ResultTable relevant, int databaseTime, int elapsedTime)
        {
            this.relevant = relevant;
            DatabaseTime = databaseTime;
            ElapsedTime = elapsedTime;
        }

        /// <summary>Milliseconds spent matching profiles.</summary>
        public int DatabaseTime { get; }

        /// <summary>Milliseconds spent in Execute.</summary>
        public int ElapsedTime { get; }

        /// <summary>The table of that type, or null when it was not asked for.</summary>
        public ResultTable this[ResultType type]
        {
            get { return type == ResultType.RelevantResults ? relevant : null; }
        }
    }

    /// <summary>One page of results, read forward only; TotalRows counts every match.</summary>
    public class ResultTable : IDataReader
    {
        private readonly DataTableReader reader;

        internal ResultTable(DataTable page, int totalRows)
        {
            reader = page.CreateDataReader();
            RowCount = page.Rows.Count;
            TotalRows = totalRows;
        }

        public int TotalRows { get; }

        public int RowCount { get; }

        public int Depth => reader.Depth;
        public bool IsClosed => reader.IsClosed;
        public int RecordsAffected => reader.RecordsAffected;
        public int FieldCount => reader.FieldCount;
        public object this[int i] => reader[i];
        public object this[string name] => reader[name];
        public void Close() => reader.Close();
        public void Dispose() => reader.Dispose();
        public DataTable GetSchemaTable() => reader.GetSchemaTable();
        public bool NextResult() => reader.NextResult();
        public bool Read() => reader.Read();
        public bool GetBoolean(int i) => reader.GetBoolean(i);
        public byte GetByte(int i) => reader.GetByte(i);
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferOffset, int length) => reader.GetBytes(i, fieldOffset, buffer, bufferOffset, length);
        public char GetChar(int i) => reader.GetChar(i);
        public long GetChars(int i, long fieldOffset, char[] buffer, int bufferOffset, int length) => reader.GetChars(i, fieldOffset, buffer, bufferOffset, length);
        public IDataReader GetData(int i) => ((IDataRecord)reader).GetData(i);
        public string GetDataTypeName(int i) => reader.GetDataTypeName(i);
        public DateTime GetDateTime(int i) => reader.GetDateTime(i);
        public decimal GetDecimal(int i) => reader.GetDecimal(i);
        public double GetDouble(int i) => reader.GetDouble(i);
        public Type GetFieldType(int i) => reader.GetFieldType(i);
        public float GetFloat(int i) => reader.GetFloat(i);
        public Guid GetGuid(int i) => reader.GetGuid(i);
        public short GetInt16(int i) => reader.GetInt16(i);
        public int GetInt32(int i) => reader.GetInt32(i);
        public long GetInt64(int i) => reader.GetInt64(i);
        public string GetName(int i) => reader.GetName(i);
        public int GetOrdinal(string name) => reader.GetOrdinal(name);
        public string GetString(int i) => reader.GetString(i);
        public object GetValue(int i) => reader.GetValue(i);
        public int GetValues(object[] values) => reader.GetValues(values);
        public bool IsDBNull(int i) => reader.IsDBNull(i);
    }
}
