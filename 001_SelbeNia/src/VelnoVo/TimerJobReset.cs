/*
 * Timer job that removes the VelnoVo global resources folder from each zone of its web application
 * by calling Common.DeleteFolder. Any exception thrown inside the try block is written to the log
 * and not rethrown, so the timer service never sees the failure.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;

namespace VelnoVo
{
    [CLSCompliant(false)]
    public class TimerJobReset : SPJobDefinition
    {
        /// <summary>
        /// SharePoint needs the parameterless constructor to rebuild persisted job definitions.
        /// </summary>
        public TimerJobReset()
        {
        }

        public TimerJobReset(string jobName, SPService service, SPServer server, SPJobLockType targetType)
            : base(jobName, service, server, targetType)
        {
            Title = jobName;
        }

        /// <summary>
        /// SPJobLockType.None lets the job run on every server, which matters because each server
        /// holds its own copy of the zone folders.
        /// </summary>
        public TimerJobReset(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.None)
        {
            Title = jobName;
        }

        [SharePointPermissionAttribute(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void Execute(Guid targetInstanceId)
        {
            LogException.WriteLog("Entered Excute of the Timer service for Deleting Resources for WebApplication : " + this.WebApplication.DisplayName, "Excute");
            try
            {
                if (this.WebApplication != null)
                {
                    Common.DeleteFolder(this.WebApplication);
                }
            }
            catch (Exception ex)
            {
                LogException.WriteLog("Exception occurred in Excute for Deleting Resources : " + ex.ToString(), "Excute");
            }
        }
    }
}
