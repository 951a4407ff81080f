/*
 * Provides the fixed names, messages, paths and feature ids that the feature receivers use, plus
 * an append-only text log. Paths are built from the SharePoint setup folder returned by SPUtility,
 * so the log file and the resource folder sit under the features folder of the install directory.
 * The log writer ignores its own failures, so callers can log at any point without guarding the
 * call.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.SharePoint.Utilities;

namespace VelnoVo
{
    /// <summary>
    /// General Constants
    /// </summary>
    public static class GeneralConstants
    {
        /// <summary>
        /// Get FeatureFolderPath
        /// </summary>
        public static string FeatureFolderPath
        {
            get
            {
                // GetGenericSetupPath joins the SharePoint installation root with the given
                // relative path, here its template\features folder.
                return SPUtility.GetGenericSetupPath(@"template\features");
            }
        }
        internal static string TimerJobUpdateName
        {
            get
            {
                // Receivers match timer jobs on this value against both Name and Title, so it must
                // match the name the update job is created with.
                return "velnoVoAddResourceJob";
            }
        }
        internal static string TimerJobDeleteName
        {
            get
            {
                return "velnoVoDeleteResourceJob";
            }
        }
        internal static string PeopleDirectorySearchResults
        {
            get
            {
                // Compared with the part of a Web Part Gallery item name before its first dot, so
                // an item named "PeopleDirectorySearchResults.webpart" matches.
                return "PeopleDirectorySearchResults";
            }
        }
        internal static string PeopleDirectorySearchFilters
        {
            get
            {
                return "PeopleDirectorySearchFilters";
            }
        }
        public static string SolutionNotDeployedExceptionMsg
        {
            get
            {
                return "People Directory feature is not deployed to this WebApplication. To use this feature, first deploy the solution to this WebApplication through installer and activate feature.";
            }
        }
        public static string CustomLogExceptionMsg
        {
            get
            {
                return "User does not has the proper permissions to Write Log.";
            }
        }

        public static string FeatureLogFilePath
        {
            get
            {
                // StreamWriter does not create missing directories, so if this folder path is
                // absent every write throws and WriteLog drops the entry.
                return FeatureFolderPath + @"\CCPeopleDirectory\LogFiles\FeatureLog.txt";
            }
        }

        public static string CustomAppResourceFolderPath
        {
            get
            {
                return FeatureFolderPath + @"\VelnoVoFarmInstaller" + @"\" + @"AppResources\VelnoVo";
            }
        }
        //VelnoVo Site level Feature id.  
        internal static Guid SiteScopedFeatureId
        {
            get
            {
                return new Guid(@"fcb26aae-5ae7-49f5-91cb-105755e10076");
            }
        }
        internal static Guid ManagePeopleListDefnFeatureId
        {
            get
            {
                return new Guid("C71FF401-C5EF-41fe-812B-5EDAE4DFA289");
            }
        }

        internal static Guid UserInfoListDefnFeatureId
        {
            get
            {

                return new Guid("E69541F5-9E2D-40a2-BA96-9AE1B2263EC3");
            }
        }
        internal static Guid ManagePropertiesListDefinitionFeatureId
        {
            get
            {
                return new Guid("9BA5DE96-0AF4-47A3-BE3C-14F87A44E487");
            }
        }
    }
    /// <summary>
    /// Writes feature log entries to a text file.
    /// </summary>
    public static class LogException
    {
        /// <summary>
        /// Appends a log entry; failures are ignored.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="methodName"></param>
        public static void WriteLog(string message, string methodName)
        {
            // Any failure, such as a missing folder or no write access, is caught and ignored, so
            // logging never interrupts the caller.
            try
            {

                // The true argument opens the file for appending and creates it if it is absent,
                // so each call adds to the log instead of replacing it.
                StreamWriter sw = new StreamWriter(GeneralConstants.FeatureLogFilePath, true);
                // Each entry starts with an empty line, followed by the message, the method name
                // and the local time joined by underscores. For example, WriteLog("Entered",
                // "FeatureActivated") appends "Entered_FeatureActivated_" followed by the current
                // time.
                sw.WriteLine(sw.NewLine + message + "_" + methodName + "_" + DateTime.Now);
                sw.Close();
            }
            catch { }

        }
    }
}
