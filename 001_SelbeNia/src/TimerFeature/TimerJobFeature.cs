/*
 * Sets up a one-time timer job on the web application that hosts a site collection whenever this
 * site-scoped feature is activated or deactivated. Activation first checks that the feature's
 * solution is deployed to that web application and throws if it is not. Deactivation makes no such
 * check. Both paths go through a helper that deletes every job whose name or title matches either
 * the update name or the reset name, then saves one new job scheduled to run once at the current
 * time. Each step is logged through LogException.WriteLog, and any exception is logged and
 * rethrown. Installing and uninstalling do nothing.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;
using System.Security;
using System.Security.Permissions;
using Microsoft.SharePoint.Security;
using VelnoVo;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI;
using System.Web.UI.WebControls;


namespace TimerFeature
{
    /// <summary>
    /// This class is a receiver for the site install feature
    /// </summary>
    public class TimerServiceFeatureReciever: SPFeatureReceiver
    {
        /// <summary>
        /// This method does the actual work of activating the feature.
        /// </summary>
        [SharePointPermissionAttribute(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // Any exception, including the not-deployed one thrown below, is logged with its stack
            // trace and rethrown, so the activation fails instead of completing silently.
            try
            {
                VelnoVo.LogException.WriteLog("Entered", "FeatureActivated");
                // The cast expects the feature to be scoped to a site collection; a parent of
                // another type makes it throw InvalidCastException, which the catch logs and
                // rethrows.
                SPSite objSPSite = (SPSite)properties.Feature.Parent;
                Guid solutionId = properties.Definition.SolutionId;
                if (objSPSite != null)
                {
                    VelnoVo.LogException.WriteLog("Got the site", "FeatureActivated");
                    // Finds this feature's own solution in the farm, using the solution id from
                    // the feature definition.
                    SPSolution objsolution = objSPSite.WebApplication.Farm.Solutions[solutionId];
                    // The job is set up only when the solution is deployed to the web application
                    // that hosts this site. A missing solution, a null deployment list or a
                    // different web application all lead to the else branch.
                    if (objsolution != null && objsolution.DeployedWebApplications != null && objsolution.DeployedWebApplications.Contains(objSPSite.WebApplication))
                    {
                        VelnoVo.LogException.WriteLog("Got the Solution", "FeatureActivated");
                        objSPSite.AllowUnsafeUpdates = true;
                        VelnoVo.LogException.WriteLog("Creating Timer job Update", "FeatureActivated");
                        // Receives the hosting web application rather than the site, because the
                        // job definitions belong to the web application.
                        TimerServiceFeatureReciever.InitialiseJobUpdate(objSPSite.WebApplication);
                        VelnoVo.LogException.WriteLog("Created Timer job Update", "FeatureActivated");
                    }
                    else
                    {
                        // The catch below logs this message and rethrows it, so activation stops
                        // until the solution is deployed to this web application.
                        throw new Exception(GeneralConstants.SolutionNotDeployedExceptionMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                VelnoVo.LogException.WriteLog(ex.Message + ex.StackTrace, "FeatureActivated");
                throw;
            }
        }

        /// <summary>
        /// This method does the actual work of deactivating the feature.
        /// </summary>
        [SharePointPermissionAttribute(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            // Unlike activation, this checks for no deployed solution; any site collection parent
            // leads straight to queuing the reset job.
            try
            {
                SPSite objSPSite = (SPSite)properties.Feature.Parent;
                VelnoVo.LogException.WriteLog("In FeatureDeactivating", "FeatureDeactivating");
                if (objSPSite != null)
                {
                    VelnoVo.LogException.WriteLog("Got Site", "FeatureDeactivating");
                    objSPSite.AllowUnsafeUpdates = true;
                    VelnoVo.LogException.WriteLog("Creating Timer job Update", "FeatureDeactivating");
                    // Replaces any pending update or reset job with a single one-time reset job on
                    // the hosting web application.
                    TimerServiceFeatureReciever.InitialiseJobReset(objSPSite.WebApplication);
                    VelnoVo.LogException.WriteLog("Created Timer job Update", "FeatureDeactivating");
                }
            }
            catch (Exception ex)
            {
                VelnoVo.LogException.WriteLog(ex.Message + ex.StackTrace, "FeatureDeactivating");
                throw;
            }
        }

        /// <summary>
        /// This method does the actual work of installing the feature. 
        ///   It is called after the feature's files have been copied so you can manipulate them as needed. 
        /// </summary>
        [SharePointPermissionAttribute(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            //Empty
        }

        /// <summary>
        /// This method does the actual work of uninstalling the feature.
        /// </summary>
        [SharePointPermissionAttribute(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            //Empty
        }
        /// <summary>
        /// Replaces existing directory timer jobs with a one-time update job.
        /// </summary>
        /// <param name="WebApplication"></param>
        private static void InitialiseJobUpdate(SPWebApplication WebApplication)
        {
            try
            {
                // A null web application makes the method return without deleting or creating
                // anything.
                if (WebApplication != null)
                {
                    VelnoVo.LogException.WriteLog("Got the Webapplication", "FeatureActivated");
                    // Both job names are matched against both Name and Title. A leftover update
                    // job and a leftover reset job are therefore removed before the new job is
                    // added.
                    foreach (SPJobDefinition job in WebApplication.JobDefinitions)
                    {
                        if (job.Name == GeneralConstants.TimerJobUpdateName || job.Title == GeneralConstants.TimerJobUpdateName || job.Name == GeneralConstants.TimerJobDeleteName || job.Title == GeneralConstants.TimerJobDeleteName)
                        {
                            VelnoVo.LogException.WriteLog("Found TimerJob : " + job.Name + " Deleted", "FeatureActivated");
                            job.Delete();
                        }
                    }
                    VelnoVo.LogException.WriteLog("Before Creating timer job", "FeatureActivated");
                    // The job is created under TimerJobUpdateName, the same value the deletion
                    // loop matches, so the next activation or deactivation finds and deletes it.
                    TimerJobUpdate myJob = new TimerJobUpdate(GeneralConstants.TimerJobUpdateName, WebApplication);
                    SPOneTimeSchedule schedule = new SPOneTimeSchedule();
                    // A one-time schedule set to the current local time makes the job due at once;
                    // it runs a single time and does not repeat.
                    schedule.Time = DateTime.Now;
                    myJob.Schedule = schedule;
                    // Update saves the job definition with its schedule; until this call the job
                    // exists only in memory.
                    myJob.Update();
                    VelnoVo.LogException.WriteLog("timer job updated", "FeatureActivated");
                }
            }
            catch (Exception ex)
            {
                VelnoVo.LogException.WriteLog("Exception : " + ex.ToString(), "FeatureActivated");
                // The rethrow reaches the caller's catch, which logs the exception a second time
                // and fails the feature operation.
                throw;
            }
        }
        /// <summary>
        /// Replaces existing directory timer jobs with a one-time reset job.
        /// </summary>
        /// <param name="WebApplication"></param>
        private static void InitialiseJobReset(SPWebApplication WebApplication)
        {
            try
            {
                if (WebApplication != null)
                {
                    // Uses the same deletion rule as the update path, so an update job that has
                    // not yet run is removed before the reset job is queued.
                    foreach (SPJobDefinition job in WebApplication.JobDefinitions)
                    {
                        if (job.Name == GeneralConstants.TimerJobUpdateName || job.Title == GeneralConstants.TimerJobUpdateName || job.Name == GeneralConstants.TimerJobDeleteName || job.Title == GeneralConstants.TimerJobDeleteName)
                        {
                            VelnoVo.LogException.WriteLog("Found TimerJob : " + job.Name, "FeatureDeactivating");
                            job.Delete();
                        }
                    }
                    VelnoVo.LogException.WriteLog("Creaing Reset Timer job", "FeatureDeactivating");
                    // Created under TimerJobDeleteName, which the next activation's deletion loop
                    // matches and removes.
                    TimerJobReset myJob = new TimerJobReset(GeneralConstants.TimerJobDeleteName, WebApplication);
                    SPOneTimeSchedule schedule = new SPOneTimeSchedule();
                    schedule.Time = DateTime.Now;
                    myJob.Schedule = schedule;
                    myJob.Update();
                    VelnoVo.LogException.WriteLog("Updated Reset Timer job", "FeatureDeactivating");
                }

            }
            catch (Exception ex)
            {
                VelnoVo.LogException.WriteLog("Exception : " + ex.ToString(), "FeatureDeactivating");
                throw;
            }
        }
    }
}
