// Stand-in for SharePoint: the farm's configuration database, kept as <farmDir>/farm.xml.
// <farmDir> is read from the PEOPLEDIRECTORY_FARM environment variable (the example host sets it).
//
// farm.xml:
// <Farm defaultUser="login">                            (the current login when none is set: see below)
//   <WebApplication id="guid" name="display name" url="http://localhost/">
//     <Zone name="Default" path="site" />                 (path relative to farmDir)
//     <Job type="Namespace.Type, Assembly" name="" title="" time="o" />
//     <Site id="guid" url="http://localhost/">
//       <Feature id="guid" />
//       <Web id="guid" url="/" title="">                   (url: server relative)
//         <Property key="" value="" />
//         <User id="1" login="" name="" email="" permission="FullControl|Contribute|Read" />
//         <Group id="" name="" owner="" permission="FullControl|Contribute|Read"><Member login="" /></Group>
//              (permission optional; a user has its own level plus its groups'. A web without <User> elements
//               uses the root web's users and groups. FullControl: all; Contribute: view/add/edit/delete items,
//               not ManageLists; Read: view items; a login the web does not list: nothing)
//         <ListTemplate name="" type="10001" featureId="guid" title=""><Field ... /></ListTemplate>
//              (SPListTemplate.Name is title, InternalName is name; Lists.Add copies the template's fields)
//         <List id="guid" title="" description="" url="Lists/x" template="100" featureId="guid" hidden="false" nextId="1">
//           <Field name="" displayName="" type="Text" hidden="false" canBeDeleted="true" />
//              (type: Text, Note, Number, Currency, Integer, Counter, Boolean, DateTime, Choice, Lookup, Calculated, ...;
//               canBeDeleted defaults to false for ID and Title, true otherwise; every list also has the ID counter)
//           <View name="" default="true" rowLimit="0">   (optional children: <Query><Where/><OrderBy/></Query>
//           </View>                                        and <ViewFields><FieldRef Name=""/></ViewFields>)
//           <Item id="1"><Value name="Field">text</Value></Item>
//         </List>
//       </Web>
//     </Site>
//   </WebApplication>
//   <Solution id="guid" name=""><Deployed webApplication="guid" /></Solution>
//   <UserProfiles>
//     <Property name="" displayName="" managedName="" searchable="true" multivalued="false">
//       <DisplayName lcid="1033">localized display name</DisplayName>  (optional, any number)
//     </Property>      (displayName defaults to name; managedName (search column) to none; the flags to false)
//     <Profile><Value name="AccountName">login</Value>...</Profile>   (Value name = Property name;
//                                                                      multi-valued: values joined by ';')
//   </UserProfiles>   (read by stubs/SharePoint/Office: search columns are managed names; see SqlStatement.cs)
// </Farm>
//
// The current login (SPWeb.CurrentUser, DoesUserHavePermissions): SPContext.CurrentLogin when the host sets it (per
// AppDomain), else the PEOPLEDIRECTORY_USER environment variable (seen by the ASP.NET AppDomain too), else
// <Farm defaultUser>; an empty login is anonymous. Site collections opened inside SPSecurity.RunWithElevatedPrivileges
// or with the system account's token act as SHAREPOINT\system (every permission).
// SPContext.Current: the web application whose <Zone path> is the ASP.NET application's folder (else the one whose
// url matches the request's), its site collection and web by longest URL path prefix.
// Trace log (SPDiagnosticsServiceBase.WriteTrace): <farmDir>/14/LOGS/<machine>-<yyyyMMdd>.log, one tab-separated line
// per trace: time, area, category, level, message.
namespace Microsoft.SharePoint.Administration
{
    using System;
    using System.IO;
    using System.Xml.Linq;

    /// <summary>
    /// Loads the farm file on first use and saves it on each change.
    /// </summary>
    public static class FarmStore
    {
        /// <summary>The environment variable naming the farm folder.</summary>
        public const string FarmDirVariable = "PEOPLEDIRECTORY_FARM";

        private static XDocument document;
        private static string loadedFrom;

        /// <summary>The farm folder.</summary>
        public static string FarmDir
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable(FarmDirVariable);
                return Path.GetFullPath(string.IsNullOrEmpty(dir) ? Directory.GetCurrentDirectory() : dir);
            }
        }

        /// <summary>The farm file.</summary>
        public static string FarmFile
        {
            get { return Path.Combine(FarmDir, "farm.xml"); }
        }

        /// <summary>The root element of the farm file, loaded on first use (or when the farm folder changed).</summary>
        public static XElement Root
        {
            get
            {
                lock (typeof(FarmStore))
                {
                    if (document == null || loadedFrom != FarmFile)
                    {
                        loadedFrom = FarmFile;
                        document = File.Exists(loadedFrom) ? XDocument.Load(loadedFrom) : new XDocument(new XElement("Farm"));
                    }

                    return document.Root;
                }
            }
        }

        /// <summary>Writes the farm file.</summary>
        public static void Save()
        {
            lock (typeof(FarmStore))
            {
                XElement root = Root;
                Directory.CreateDirectory(FarmDir);
                root.Document.Save(loadedFrom);
            }
        }

        /// <summary>Forgets the loaded farm so that the next use reads the file again.</summary>
        public static void Reload()
        {
            lock (typeof(FarmStore))
            {
                document = null;
            }
        }
    }
}
