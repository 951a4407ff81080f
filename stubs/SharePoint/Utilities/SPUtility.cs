// Stand-in for SharePoint: SPUtility, resolving the "14" hive under the farm folder.
namespace Microsoft.SharePoint.Utilities
{
    using System;
    using System.IO;
    using System.Linq;
    using Microsoft.SharePoint.Administration;

    /// <summary>SharePoint utilities.</summary>
    public static partial class SPUtility
    {
        /// <summary>&lt;farmDir&gt;/14/ + the given path, each part spelt as it exists on disk (matched without case).</summary>
        public static string GetGenericSetupPath(string strPath)
        {
            // SharePoint answers its installed hive folder here; this stub roots the path in
            // FarmDir instead.
            string path = Path.Combine(FarmStore.FarmDir, "14");
            foreach (string part in (strPath ?? string.Empty).Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string existing = Directory.Exists(path)
                    ? Directory.GetFileSystemEntries(path).Select(Path.GetFileName).FirstOrDefault(n => string.Equals(n, part, StringComparison.OrdinalIgnoreCase))
                    : null;
                path = Path.Combine(path, existing ?? part);
            }

            return path;
        }
    }
}
