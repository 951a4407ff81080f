/*
 * Timer job that copies the VelnoVo .resx files into each zone of its web application through
 * Common.CopyFolder. The try block also wraps the entry log line, and any exception raised inside
 * it is logged rather than rethrown, so a failed copy leaves the timer service running.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;

namespace VelnoVo
{
    [CLSCompliant(false)]
    public class TimerJobUpdate : SPJobDefinition
    {
        /// <summary>
        /// Required so SharePoint can rebuild the job from its stored definition.
        /// </summary>
        public TimerJobUpdate()
        {
        }

        public TimerJobUpdate(string jobName, SPService service, SPServer server, SPJobLockType targetType)
            : base(jobName, service, server, targetType)
        {
            Title = jobName;
        }

        /// <summary>
        /// With no lock and no server given, the job runs on every server, so each server's zone
        /// folders get the resource files.
        /// </summary>
        public TimerJobUpdate(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.None)
        {
            Title = jobName;
        }

        [SharePointPermissionAttribute(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void Execute(Guid targetInstanceId)
        {
            try
            {
                LogException.WriteLog("entered excute method for Adding Resources to WebApplication : " + this.WebApplication.DisplayName, "Excute");
                if (this.WebApplication != null)
                {
                    Common.CopyFolder(this.WebApplication);
                }
            }
            catch (Exception ex)
            {
                LogException.WriteLog("Exception occurred in Excute for Adding Resources : " + ex.ToString(), "Excute");
            }
        }
    }
}
