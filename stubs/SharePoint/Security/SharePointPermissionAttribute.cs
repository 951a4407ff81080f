// Stand-in for SharePoint: the SharePoint permission attribute. Mono enforces no code access security,
// so this is a plain attribute that only keeps what it is given.
namespace Microsoft.SharePoint.Security
{
    using System;
    using System.Security.Permissions;

    /// <summary>Declares the SharePoint object model permissions a member needs.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class SharePointPermissionAttribute : Attribute
    {
        /// <summary>Keeps the action.</summary>
        public SharePointPermissionAttribute(SecurityAction action)
        {
            this.Action = action;
        }

        /// <summary>The security action.</summary>
        public SecurityAction Action { get; private set; }

        /// <summary>Whether the object model is used.</summary>
        public bool ObjectModel { get; set; }

        /// <summary>Whether impersonation is used.</summary>
        public bool Impersonate { get; set; }
    }
}
