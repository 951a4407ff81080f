/*
 * Copies .resx resource files from the farm's feature folder into an App_GlobalResources\VelnoVo
 * folder under every IIS zone of a SharePoint web application, and deletes that folder again. Both
 * methods walk each zone key in IisSettings, build the same destination path from the zone's
 * physical path, and log progress through LogException.WriteLog.
 */
using System.IO;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace VelnoVo
{
    public static class Common
    {
        /// <summary>
        /// For a zone rooted at C:\inetpub\wwwroot\wss\VirtualDirectories\80, the target is that
        /// path plus \App_GlobalResources\VelnoVo; the folder is created first if absent.
        /// </summary>
        public static void CopyFolder(SPWebApplication webApplication)
        {
            LogException.WriteLog(" Entred CopyFolder Method for WebApplication : " + webApplication.DisplayName, "CopyFolder");
            foreach (var urlZone in webApplication.IisSettings.Keys)
            {
                // Zones without a settings entry or with an empty physical path are skipped.
                if (webApplication.IisSettings[urlZone] != null && !string.IsNullOrEmpty(webApplication.IisSettings[urlZone].Path.ToString()))
                {
                    LogException.WriteLog(" Entred CopyFolder Method for UrlZone : " + webApplication.IisSettings[urlZone].Path.ToString(), "CopyFolder");
                    var destFolder = webApplication.IisSettings[urlZone].Path.ToString() + "\\App_GlobalResources\\VelnoVo";

                    if (!Directory.Exists(destFolder))
                    {
                        Directory.CreateDirectory(destFolder);
                    }

                    // Only .resx files directly inside the feature's AppResources\VelnoVo folder
                    // are matched; subfolders are not searched.
                    var files = Directory.GetFiles(SPUtility.GetGenericSetupPath("template\\features") + @"\VelnoVoFarmInstaller\AppResources\VelnoVo", "*.resx");

                    foreach (var file in files)
                    {
                        var name = Path.GetFileName(file);
                        // Passing true overwrites existing files of the same name, so repeated
                        // runs refresh the copies instead of failing.
                        File.Copy(file, Path.Combine(destFolder, name), true);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same per-zone destination path as CopyFolder, so it removes exactly what
        /// CopyFolder placed there.
        /// </summary>
        public static void DeleteFolder(SPWebApplication webApplication)
        {
            LogException.WriteLog(" Entred CopyFolder Method for WebApplication : " + webApplication.DisplayName, "DeleteFolder");
            foreach (var urlZone in webApplication.IisSettings.Keys)
            {
                if (webApplication.IisSettings != null && !string.IsNullOrEmpty(webApplication.IisSettings[urlZone].Path.ToString()))
                {
                    LogException.WriteLog(" Entred DeleteFolder Method for UrlZone : " + webApplication.IisSettings[urlZone].Path.ToString(), "DeleteFolder");
                    var destFolder = webApplication.IisSettings[urlZone].Path.ToString() + "\\App_GlobalResources\\VelnoVo";

                    if (Directory.Exists(destFolder))
                    {
                        // The recursive flag deletes the folder together with all files in it.
                        Directory.Delete(destFolder, true);
                    }
                }
            }
        }
    }
}
