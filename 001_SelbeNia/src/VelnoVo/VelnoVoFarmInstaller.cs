/*
 * Activates four related features on a site collection, then removes them again along with the two
 * People Directory web parts in the Web Part Gallery. Activation and deactivation act only when
 * the feature's solution is deployed to the site's web application; if it is not, activation
 * throws and deactivation does nothing. Uninstalling repeats the removal for every site collection
 * in every web application the solution is deployed to. Errors while removing features are logged
 * without stopping the gallery cleanup. Activation and deactivation rethrow other errors after
 * logging them, while uninstalling only logs them.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Security;
using System.Security.Permissions;
using Microsoft.SharePoint.Security;


namespace VelnoVo
{
    /// <summary>
    /// This class is a receiver for the Farm Install feature
    /// </summary>
    public class VelnoVoFeature : SPFeatureReceiver
    {
        /// <summary>
        /// This method does the actual work of activating the feature.
        /// </summary>
        [SharePointPermissionAttribute(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // Failures, including the not-deployed exception below, are logged and rethrown, so
            // activation fails.
            try
            {
                LogException.WriteLog("Entered", "FeatureActivated");
                SPSite objSPSite = (SPSite)properties.Feature.Parent;
                Guid solutionId = properties.Definition.SolutionId;
                if (objSPSite != null)
                {
                    LogException.WriteLog("Got the site", "FeatureActivated");
                    // Finds this feature's solution in the farm by the solution id taken from the
                    // feature definition.
                    SPSolution objsolution = objSPSite.WebApplication.Farm.Solutions[solutionId];
                    if (objsolution != null && objsolution.DeployedWebApplications != null && objsolution.DeployedWebApplications.Contains(objSPSite.WebApplication))
                    {
                        LogException.WriteLog("Got the Solution", "FeatureActivated");
                        objSPSite.AllowUnsafeUpdates = true;
                        // The true argument forces activation, so a feature that is already active
                        // does not make Add fail. The site-scoped feature is activated first,
                        // before the three list definition features.
                        objSPSite.Features.Add(GeneralConstants.SiteScopedFeatureId, true);
                        objSPSite.Features.Add(GeneralConstants.ManagePeopleListDefnFeatureId, true);
                        objSPSite.Features.Add(GeneralConstants.ManagePropertiesListDefinitionFeatureId, true);
                        objSPSite.Features.Add(GeneralConstants.UserInfoListDefnFeatureId, true);
                        LogException.WriteLog("Feature Added ", "FeatureActivated");
                    }
                    else
                    {
                        // Reached when the solution is absent, its deployment list is null, or it
                        // is deployed elsewhere; the catch logs the message and rethrows it.
                        throw new Exception(GeneralConstants.SolutionNotDeployedExceptionMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                LogException.WriteLog(ex.Message + ex.StackTrace, "FeatureActivated");
                throw;
            }

        }

        /// <summary>
        /// This method does the actual work of deactivating the feature.
        /// </summary>
        [SharePointPermissionAttribute(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            // Declared outside the try so the finally block can reach it and turn unsafe updates
            // off on every exit path.
            SPSite objSPSite = null;
            try
            {
                objSPSite = (SPSite)properties.Feature.Parent;
                Guid solutionId = properties.Definition.SolutionId;
                if (objSPSite != null)
                {
                    LogException.WriteLog("Got the site", "FeatureActivated");
                    SPSolution objsolution = objSPSite.WebApplication.Farm.Solutions[solutionId];
                    // If the solution is not deployed to this web application, deactivation does
                    // nothing and does not throw.
                    if (objsolution != null && objsolution.DeployedWebApplications != null && objsolution.DeployedWebApplications.Contains(objSPSite.WebApplication))
                    {
                        objSPSite.AllowUnsafeUpdates = true;
                        // Errors here are logged but not rethrown, so the gallery cleanup below
                        // still runs. A Remove that throws skips the removals listed after it.
                        try
                        {
                            objSPSite.Features.Remove(GeneralConstants.SiteScopedFeatureId, true);
                            objSPSite.Features.Remove(GeneralConstants.ManagePeopleListDefnFeatureId, true);
                            objSPSite.Features.Remove(GeneralConstants.ManagePropertiesListDefinitionFeatureId, true);
                            objSPSite.Features.Remove(GeneralConstants.UserInfoListDefnFeatureId, true);
                        }
                        catch (Exception ex)
                        {
                            LogException.WriteLog("Exception while Feature deactivation Details : " + ex.ToString(), "FeatureDeActivated");
                        }

                        // GetCatalog gets the site collection's Web Part Gallery by template type
                        // rather than by title.
                        SPList objSPList = objSPSite.GetCatalog(SPListTemplateType.WebPartCatalog);
                        int removedCount = 0;
                        // Walks from the last index down, so a deletion only shifts items that
                        // have already been checked. With five items, deleting index 3 moves only
                        // the item at index 4.
                        for (int i = objSPList.ItemCount - 1; i >= 0; i--)
                        {
                            string strResult = objSPList.Items[i].Name;
                            // Keeps the text before the first dot, so
                            // "PeopleDirectorySearchFilters.webpart" becomes
                            // "PeopleDirectorySearchFilters". For a name with no dot, IndexOf
                            // returns -1 and Substring throws ArgumentOutOfRangeException, which
                            // the outer catch logs and rethrows.
                            strResult = strResult.Substring(0, strResult.IndexOf('.'));

                            if (GeneralConstants.PeopleDirectorySearchFilters == strResult ||
                                    GeneralConstants.PeopleDirectorySearchResults == strResult)
                            {
                                // Delete the Web Part from Web Part Gallery.
                                objSPList.Items[i].Delete();
                                LogException.WriteLog("Web Part : " + strResult + " is removed ", "FeatureDeActivated");
                                removedCount++;
                                // Stops after two deletions, one for each expected web part name;
                                // the count does not check that the two deletions matched
                                // different names.
                                if (removedCount == 2)
                                    break;
                            }
                        }
                        objSPSite.AllowUnsafeUpdates = false;
                        LogException.WriteLog("Feature removed ", "FeatureDeActivated");
                    }
                }
            }
            catch (Exception ex)
            {
                LogException.WriteLog(ex.Message + ex.StackTrace, "FeatureDEActivated");
                throw;
            }
            finally
            {
                // Runs after success and after a rethrown exception alike, so the site's flag is
                // off whenever this method exits.
                if (objSPSite != null && objSPSite.AllowUnsafeUpdates)
                {
                    objSPSite.AllowUnsafeUpdates = false;
                }
            }

        }

        /// <summary>
        /// This method does the actual work of installing the feature. 
        ///   It is called after the feature's files have been copied so you can manipulate them as needed. 
        /// </summary>
        [SharePointPermissionAttribute(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        /// <summary>
        /// This method does the actual work of uninstalling the feature.
        /// </summary>
        [SharePointPermissionAttribute(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            try
            {
                SPSite objSPSite = (SPSite)properties.Feature.Parent;
                Guid solutionId = properties.Definition.SolutionId;
                if (objSPSite != null)
                {
                    // The site collection here serves only to reach the farm's solution list; the
                    // cleanup below covers every deployed web application, not just this site's.
                    LogException.WriteLog("Got the site", "FeatureUninstalling");

                    SPSolution objsolution = objSPSite.WebApplication.Farm.Solutions[solutionId];
                    // Only web applications the solution is actually deployed to are processed. An
                    // empty deployment list leaves the method with nothing to do.
                    if (objsolution != null && objsolution.DeployedWebApplications != null && objsolution.DeployedWebApplications.Count > 0)
                    {
                        foreach (SPWebApplication webApplication in objsolution.DeployedWebApplications)
                        {
                            // Each site collection from the enumeration is disposed in the finally
                            // below, even when its cleanup throws.
                            foreach (SPSite site in webApplication.Sites)
                            {
                                try
                                {
                                    site.AllowUnsafeUpdates = true;
                                    // Removal errors for this site are logged and the gallery
                                    // cleanup still runs, as in deactivation.
                                    try
                                    {
                                        site.Features.Remove(GeneralConstants.SiteScopedFeatureId, true);
                                        site.Features.Remove(GeneralConstants.ManagePeopleListDefnFeatureId, true);
                                        site.Features.Remove(GeneralConstants.ManagePropertiesListDefinitionFeatureId, true);
                                        site.Features.Remove(GeneralConstants.UserInfoListDefnFeatureId, true);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogException.WriteLog("Exception while Feature deactivation Details : " + ex.ToString(), "FeatureUninstalling");
                                    }

                                    // Looks the gallery up by its display title rather than by
                                    // catalog type. On a site with no list of that title, the
                                    // indexer throws, which ends the loop over all remaining sites
                                    // through the outer catch.
                                    SPList objSPList = site.RootWeb.Lists["Web Part Gallery"];
                                    int removedCount = 0;
                                    for (int i = objSPList.ItemCount - 1; i >= 0; i--)
                                    {
                                        string strResult = objSPList.Items[i].Name;
                                        // Same rule as in deactivation: the text before the first
                                        // dot is compared, and a name with no dot makes Substring
                                        // throw.
                                        strResult = strResult.Substring(0, strResult.IndexOf('.'));

                                        if (GeneralConstants.PeopleDirectorySearchFilters == strResult ||
                                                GeneralConstants.PeopleDirectorySearchResults == strResult)
                                        {
                                            objSPList.Items[i].Delete();
                                            LogException.WriteLog("Web Part : " + strResult + " is removed ", "FeatureUninstalling");
                                            removedCount++;
                                            // At most two gallery items are deleted per site
                                            // collection, one for each expected web part name.
                                            if (removedCount == 2)
                                                break;
                                        }
                                    }
                                    LogException.WriteLog("Feature removed ", "FeatureUninstalling");
                                }
                                finally
                                {
                                    // the enumerated site collection (and its root web) are released here
                                    site.Dispose();
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged but not rethrown, so uninstalling goes ahead even when
                // cleanup stopped partway and left later sites unprocessed.
                LogException.WriteLog(ex.Message + ex.StackTrace, "FeatureUninstalling");
            }
        }


    }
}
