// Stand-in for SharePoint: the diagnostics (ULS) service. WriteTrace appends one tab-separated line (time, area,
// category, level, message) to <farmDir>/14/LOGS/<machine>-<yyyyMMdd>.log.
namespace Microsoft.SharePoint.Administration
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using Microsoft.SharePoint.Utilities;

    /// <summary>Trace log levels.</summary>
    public enum TraceSeverity
    {
        None = 0,
        Unexpected = 10,
        Monitorable = 15,
        High = 20,
        Medium = 50,
        Verbose = 100,
        VerboseEx = 200
    }

    /// <summary>Event log levels.</summary>
    public enum EventSeverity
    {
        None = 0,
        ErrorCritical = 1,
        Error = 2,
        Warning = 3,
        Information = 4,
        Verbose = 5
    }

    /// <summary>A diagnostics category.</summary>
    public class SPDiagnosticsCategory
    {
        /// <summary>A category with its default levels.</summary>
        public SPDiagnosticsCategory(string name, TraceSeverity traceDefault, EventSeverity eventDefault)
        {
            this.Name = name;
            this.TraceSeverity = traceDefault;
            this.EventSeverity = eventDefault;
        }

        /// <summary>The name.</summary>
        public string Name { get; private set; }

        /// <summary>The default trace level.</summary>
        public TraceSeverity TraceSeverity { get; set; }

        /// <summary>The default event level.</summary>
        public EventSeverity EventSeverity { get; set; }

        /// <summary>The area the category belongs to (null until added to one).</summary>
        public SPDiagnosticsArea Area { get; internal set; }
    }

    /// <summary>A diagnostics area: a named set of categories.</summary>
    public class SPDiagnosticsArea
    {
        /// <summary>An area with its categories.</summary>
        public SPDiagnosticsArea(string name, IEnumerable<SPDiagnosticsCategory> categories)
        {
            this.Name = name;
            this.Categories = (categories ?? Enumerable.Empty<SPDiagnosticsCategory>()).ToList();
            foreach (SPDiagnosticsCategory category in this.Categories)
            {
                category.Area = this;
            }
        }

        /// <summary>The name.</summary>
        public string Name { get; private set; }

        /// <summary>The categories.</summary>
        public IList<SPDiagnosticsCategory> Categories { get; private set; }
    }

    /// <summary>Base of a diagnostics service: its areas, and writing to the trace log.</summary>
    public abstract class SPDiagnosticsServiceBase
    {
        private static readonly object WriteLock = new object();

        /// <summary>A named service of the farm.</summary>
        protected SPDiagnosticsServiceBase(string name, SPFarm farm)
        {
            this.Name = name;
        }

        /// <summary>The service name.</summary>
        public string Name { get; private set; }

        /// <summary>
        /// Appends a line to the trace log. The area is the category's, else that of the area (from ProvideAreas)
        /// holding a category of the same name; data fills {0}-style placeholders of the output.
        /// </summary>
        public void WriteTrace(uint id, SPDiagnosticsCategory category, TraceSeverity severity, string output, params object[] data)
        {
            string message = data != null && data.Length > 0 ? string.Format(CultureInfo.InvariantCulture, output ?? string.Empty, data) : output ?? string.Empty;
            string categoryName = category == null ? string.Empty : category.Name;
            SPDiagnosticsArea area = category == null ? null : category.Area
                ?? (this.ProvideAreas() ?? Enumerable.Empty<SPDiagnosticsArea>()).FirstOrDefault(a => a.Categories.Any(c => c.Name == categoryName));
            string line = string.Join(
                "\t",
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                area == null ? this.Name : area.Name,
                categoryName,
                severity.ToString(),
                message.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ').Replace('\t', ' '));

            string folder = SPUtility.GetGenericSetupPath("LOGS");
            string file = Path.Combine(folder, Environment.MachineName + "-" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log");
            lock (WriteLock)
            {
                Directory.CreateDirectory(folder);
                using (FileStream stream = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.WriteLine(line);
                }
            }
        }

        /// <summary>The areas and categories of the service.</summary>
        protected virtual IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            return Enumerable.Empty<SPDiagnosticsArea>();
        }
    }
}
