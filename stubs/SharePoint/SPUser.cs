// Stand-in for SharePoint: users, groups and permissions of a web, read from the <User> and <Group> elements
// of its <Web> in farm.xml (a web without <User> elements inherits the root web's users and groups).
namespace Microsoft.SharePoint
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>Permissions a user can have on a web or list (the ones the product asks about).</summary>
    [Flags]
    public enum SPBasePermissions : ulong
    {
        EmptyMask = 0x0,
        ViewListItems = 0x1,
        AddListItems = 0x2,
        EditListItems = 0x4,
        DeleteListItems = 0x8,
        ManageLists = 0x800,
        FullMask = 0x7FFFFFFFFFFFFFFF
    }

    /// <summary>Who a site collection is opened as.</summary>
    public sealed class SPUserToken
    {
        /// <summary>The login of the system account.</summary>
        internal const string SystemLogin = @"SHAREPOINT\system";

        internal SPUserToken(string login)
        {
            this.Login = login;
        }

        internal static SPUserToken SystemToken
        {
            get { return new SPUserToken(SystemLogin); }
        }

        internal string Login { get; private set; }

        internal bool IsSystem
        {
            get { return string.Equals(this.Login, SystemLogin, StringComparison.OrdinalIgnoreCase); }
        }
    }

    /// <summary>A user's identity as handed around (e.g. by a people picker).</summary>
    public struct SPUserInfo
    {
        /// <summary>The login.</summary>
        public string LoginName { get; set; }

        /// <summary>The display name.</summary>
        public string Name { get; set; }

        /// <summary>The e-mail address.</summary>
        public string Email { get; set; }
    }

    /// <summary>A user of a web.</summary>
    public class SPUser
    {
        private readonly SPWeb web;
        private readonly XElement element;

        internal SPUser(SPWeb web, string login, XElement element)
        {
            this.web = web;
            this.LoginName = element == null ? login : (string)element.Attribute("login");
            this.element = element;
        }

        /// <summary>The user id in the web (0 for a user the web does not list, 1073741823 for the system account).</summary>
        public int ID
        {
            get
            {
                if (this.element != null)
                {
                    return (int?)this.element.Attribute("id") ?? 0;
                }

                return this.UserToken.IsSystem ? 1073741823 : 0;
            }
        }

        /// <summary>The login.</summary>
        public string LoginName { get; private set; }

        /// <summary>The display name (the login when the web does not list one).</summary>
        public string Name
        {
            get { return (this.element == null ? null : (string)this.element.Attribute("name")) ?? (this.UserToken.IsSystem ? "System Account" : this.LoginName); }
        }

        /// <summary>The e-mail address (empty when unknown).</summary>
        public string Email
        {
            get { return (this.element == null ? null : (string)this.element.Attribute("email")) ?? string.Empty; }
        }

        /// <summary>The groups of the web this user is a member of.</summary>
        public SPGroupCollection Groups
        {
            get
            {
                return new SPGroupCollection(this.web.AllGroups().Where(g => g.Element.Elements("Member").Any(m => string.Equals((string)m.Attribute("login"), this.LoginName, StringComparison.OrdinalIgnoreCase))));
            }
        }

        /// <summary>The token that opens a site collection as this user.</summary>
        public SPUserToken UserToken
        {
            get { return new SPUserToken(this.LoginName); }
        }
    }

    /// <summary>A set of users.</summary>
    public class SPUserCollection : IEnumerable<SPUser>
    {
        private readonly List<SPUser> users;

        internal SPUserCollection(IEnumerable<SPUser> users)
        {
            this.users = users.ToList();
        }

        /// <summary>The number of users.</summary>
        public int Count
        {
            get { return this.users.Count; }
        }

        /// <summary>The user at this index.</summary>
        public SPUser this[int index]
        {
            get { return this.users[index]; }
        }

        /// <summary>Enumerates the users.</summary>
        public IEnumerator<SPUser> GetEnumerator()
        {
            return this.users.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>A group (a <Group> element: id, name, owner, optional permission level; <Member login=""/> children).</summary>
    public class SPGroup
    {
        private readonly SPWeb web;

        internal SPGroup(SPWeb web, XElement element)
        {
            this.web = web;
            this.Element = element;
        }

        internal XElement Element { get; private set; }

        /// <summary>The group id.</summary>
        public int ID
        {
            get { return (int?)this.Element.Attribute("id") ?? 0; }
        }

        /// <summary>The group name.</summary>
        public string Name
        {
            get { return (string)this.Element.Attribute("name"); }
        }

        /// <summary>The members.</summary>
        public SPUserCollection Users
        {
            get { return new SPUserCollection(this.Element.Elements("Member").Select(m => this.web.FindUser((string)m.Attribute("login")))); }
        }
    }

    /// <summary>A set of groups, by name or index.</summary>
    public class SPGroupCollection : IEnumerable<SPGroup>
    {
        private readonly List<SPGroup> groups;

        internal SPGroupCollection(IEnumerable<SPGroup> groups)
        {
            this.groups = groups.ToList();
        }

        /// <summary>The number of groups.</summary>
        public int Count
        {
            get { return this.groups.Count; }
        }

        /// <summary>The group at this index.</summary>
        public SPGroup this[int index]
        {
            get { return this.groups[index]; }
        }

        /// <summary>The group with this name; throws when there is none.</summary>
        public SPGroup this[string name]
        {
            get
            {
                SPGroup group = this.groups.FirstOrDefault(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase));
                if (group == null)
                {
                    throw new SPException("Group cannot be found.");
                }

                return group;
            }
        }

        /// <summary>Enumerates the groups.</summary>
        public IEnumerator<SPGroup> GetEnumerator()
        {
            return this.groups.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>The users, groups and permissions of a web.</summary>
    public partial class SPWeb
    {
        /// <summary>The user the web is opened as (the site collection's token, or the current login); null when anonymous.</summary>
        public SPUser CurrentUser
        {
            get
            {
                string login = this.Site.UserLogin;
                return string.IsNullOrEmpty(login) ? null : this.FindUser(login);
            }
        }

        /// <summary>The groups of the web.</summary>
        public SPGroupCollection Groups
        {
            get { return new SPGroupCollection(this.AllGroups()); }
        }

        /// <summary>Whether the current user has all these permissions on the web.</summary>
        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            return (this.EffectivePermissions() & permissionMask) == permissionMask;
        }

        /// <summary>The web whose users and groups apply: this one, or the root web when this one lists no users.</summary>
        private XElement SecurityElement
        {
            get { return this.Element.Elements("User").Any() ? this.Element : this.Site.Element.Elements("Web").First(); }
        }

        /// <summary>The user with this login (one the web does not list is still a user, with no permissions).</summary>
        internal SPUser FindUser(string login)
        {
            XElement user = this.SecurityElement.Elements("User").FirstOrDefault(u => string.Equals((string)u.Attribute("login"), login, StringComparison.OrdinalIgnoreCase));
            return new SPUser(this, login, user);
        }

        internal IEnumerable<SPGroup> AllGroups()
        {
            return this.SecurityElement.Elements("Group").Select(g => new SPGroup(this, g)).ToList();
        }

        /// <summary>The current user's permissions: everything for the system account or while elevated, else the user's and its groups' levels.</summary>
        internal SPBasePermissions EffectivePermissions()
        {
            if (SPSecurity.IsElevated || (this.Site.Token != null && this.Site.Token.IsSystem))
            {
                return SPBasePermissions.FullMask;
            }

            string login = this.Site.UserLogin;
            if (string.IsNullOrEmpty(login))
            {
                return SPBasePermissions.EmptyMask;
            }

            SPBasePermissions mask = SPBasePermissions.EmptyMask;
            XElement security = this.SecurityElement;
            foreach (XElement user in security.Elements("User").Where(u => string.Equals((string)u.Attribute("login"), login, StringComparison.OrdinalIgnoreCase)))
            {
                mask |= Level((string)user.Attribute("permission"));
            }

            foreach (XElement group in security.Elements("Group").Where(g => g.Elements("Member").Any(m => string.Equals((string)m.Attribute("login"), login, StringComparison.OrdinalIgnoreCase))))
            {
                mask |= Level((string)group.Attribute("permission"));
            }

            return mask;
        }

        /// <summary>The permissions of a permission level.</summary>
        private static SPBasePermissions Level(string level)
        {
            switch ((level ?? string.Empty).ToLowerInvariant())
            {
                case "fullcontrol":
                    return SPBasePermissions.FullMask;
                case "contribute":
                    return SPBasePermissions.ViewListItems | SPBasePermissions.AddListItems | SPBasePermissions.EditListItems | SPBasePermissions.DeleteListItems;
                case "read":
                    return SPBasePermissions.ViewListItems;
                default:
                    return SPBasePermissions.EmptyMask;
            }
        }
    }

    /// <summary>The permissions of a list (inherited from its web).</summary>
    public partial class SPList
    {
        /// <summary>Whether the current user has all these permissions on the list.</summary>
        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            return this.ParentWeb.DoesUserHavePermissions(permissionMask);
        }
    }

    /// <summary>Who a site collection is opened as.</summary>
    public partial class SPSite
    {
        /// <summary>The token the site collection was opened with; the system account's when opened while elevated.</summary>
        private SPUserToken token = SPSecurity.IsElevated ? SPUserToken.SystemToken : null;

        /// <summary>Opens the site collection with this id as the user of the token.</summary>
        public SPSite(Guid id, SPUserToken userToken)
            : this(id)
        {
            this.token = userToken;
        }

        /// <summary>Whether access denied errors redirect to the sign-in page (kept, not used).</summary>
        public bool CatchAccessDeniedException { get; set; }

        /// <summary>The system account.</summary>
        public SPUser SystemAccount
        {
            get { return this.RootWeb.FindUser(SPUserToken.SystemLogin); }
        }

        internal SPUserToken Token
        {
            get { return this.token; }
        }

        /// <summary>Makes the site collection act as the current login (a request's context is never elevated).</summary>
        internal SPSite AsCurrentUser()
        {
            this.token = null;
            return this;
        }

        /// <summary>The login the site collection acts as: its token's, or the current login.</summary>
        internal string UserLogin
        {
            get { return this.token != null ? this.token.Login : SPContext.CurrentLoginOrDefault; }
        }

        /// <summary>Opens the web with this id.</summary>
        public SPWeb OpenWeb(Guid gWebId)
        {
            XElement web = this.Element.Elements("Web").FirstOrDefault(w => new Guid((string)w.Attribute("id")) == gWebId);
            if (web == null)
            {
                throw new System.IO.FileNotFoundException("There is no Web with the id " + gWebId + ".");
            }

            return new SPWeb(this, web);
        }
    }
}
