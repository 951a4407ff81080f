// The example host: does SharePoint's and IIS's part for the People Directory on one machine.
//   mono PeopleDirectory.Host.exe deploy <farmDir> [--site URL]
//   mono PeopleDirectory.Host.exe retract <farmDir> [--site URL]
//   mono PeopleDirectory.Host.exe serve <farmDir> [--port N] [--user LOGIN]
//   mono PeopleDirectory.Host.exe get <farmDir> <url> [--user LOGIN]
// Run with MONO_IOMAP=all (the product builds Windows paths).
namespace PeopleDirectory.Host
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;

    /// <summary>The host's commands.</summary>
    public static class Program
    {
        /// <summary>Runs a command; 0 on success.</summary>
        public static int Main(string[] args)
        {
            // Every command needs both a command and a farm folder. "get" also reads its URL from
            // args[2]; if that is missing, the catch below reports it and returns 1.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: PeopleDirectory.Host.exe deploy|retract|serve|get <farmDir> [--site URL] [--port N] [--user LOGIN] [url]");
                return 2;
            }

            // The variable must be set before Reload so FarmStore picks up this farm. Using the
            // full path keeps it valid if the working directory changes.
            Environment.SetEnvironmentVariable(FarmStore.FarmDirVariable, Path.GetFullPath(args[1]));
            FarmStore.Reload();
            // Without --user, whatever user variable is already in the environment stays in
            // effect.
            if (Option(args, "--user") != null)
            {
                Environment.SetEnvironmentVariable(SPContext.UserVariable, Option(args, "--user"));
            }

            try
            {
                switch (args[0])
                {
                    case "deploy":
                        Deploy(Option(args, "--site"));
                        return 0;
                    case "retract":
                        Retract(Option(args, "--site"));
                        return 0;
                    case "serve":
                        // The port defaults to 8080. A non-numeric port throws and exits with 1.
                        Serve(int.Parse(Option(args, "--port") ?? "8080", System.Globalization.CultureInfo.InvariantCulture));
                        return 0;
                    case "get":
                        SiteResponse response = SiteBridge.Start(Path.Combine(FarmStore.FarmDir, "site")).Process("GET", args[2], new string[0], null);
                        Console.WriteLine(response.Status);
                        response.Headers.ForEach(h => Console.WriteLine(h.Key + ": " + h.Value));
                        Console.WriteLine();
                        Console.WriteLine(response.Text);
                        // A response status of 400 or higher makes "get" exit with 1.
                        return response.Status < 400 ? 0 : 1;
                    default:
                        Console.Error.WriteLine("unknown command " + args[0]);
                        return 2;
                }
            }
            catch (Exception ex)
            {
                // Failures print only the message and return 1; exit code 2 is kept for usage
                // errors.
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        /// <summary>The folder holding 001_SelbeNia, 002_source and example (found above the host's own folder).</summary>
        public static string SourceRoot
        {
            get
            {
                DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // The search walks up from the host's folder until example/farm.xml appears. If
                // none is found, the result is null and later Path.Combine calls throw.
                while (dir != null && !File.Exists(Path.Combine(dir.FullName, "example", "farm.xml")))
                {
                    dir = dir.Parent;
                }

                return dir == null ? null : dir.FullName;
            }
        }

        /// <summary>The manifests of the product's two solutions, installer first.</summary>
        private static string[] Manifests
        {
            // The order matters: Deploy and Retract take index 0 as the installer.
            get { return new[] { Path.Combine(SourceRoot, "001_SelbeNia", "manifest.xml"), Path.Combine(SourceRoot, "002_source", "manifest.xml") }; }
        }

        /// <summary>Lays out the farm folder, installs and deploys both solutions, activates the installer's features on the site, runs due jobs.</summary>
        public static void Deploy(string siteUrl)
        {
            string farmDir = FarmStore.FarmDir;
            Directory.CreateDirectory(farmDir);
            // An existing farm.xml is kept, so deploying again does not reset the farm.
            if (!File.Exists(FarmStore.FarmFile))
            {
                File.Copy(Path.Combine(SourceRoot, "example", "farm.xml"), FarmStore.FarmFile);
                FarmStore.Reload();
            }

            string hive = Path.Combine(farmDir, "14");
            CopyTree(Path.Combine(SourceRoot, "001_SelbeNia", "src", "_14"), hive);
            CopyTree(Path.Combine(SourceRoot, "002_source", "src", "_14"), hive);
            string site = Path.Combine(farmDir, "site");
            CopyTree(Path.Combine(SourceRoot, "example", "site"), site);
            // This runs after both hives are copied, so _layouts mirrors the merged hive. Files
            // with the same name from 002_source overwrite those from 001_SelbeNia.
            CopyTree(Path.Combine(hive, "TEMPLATE", "LAYOUTS"), Path.Combine(site, "_layouts"));
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            foreach (string assembly in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => f.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)))
            {
                File.Copy(assembly, Path.Combine(site, "bin", Path.GetFileName(assembly)), true);
            }

            SPFarm farm = SPFarm.Local;
            // First throws if the farm has no web application.
            SPWebApplication webApplication = farm.WebApplications.First();
            // ToList adds every solution before any is deployed.
            List<SPSolution> solutions = Manifests.Select(m => farm.Solutions.Add(m)).ToList();
            solutions.ForEach(s => s.Deploy(webApplication));
            using (SPSite target = Site(siteUrl))
            {
                // Only the installer's features are activated; the second solution's features are
                // not.
                foreach (SPFeatureDefinition definition in InstallerFeatures(solutions[0]))
                {
                    target.Features.Add(definition.Id, true);
                    Console.WriteLine("activated " + definition.DisplayName + " on " + target.Url);
                }
            }

            farm.RunDueJobs();
        }

        /// <summary>Deactivates the installer's features, uninstalls them, runs due jobs and removes both solutions.</summary>
        public static void Retract(string siteUrl)
        {
            SPFarm farm = SPFarm.Local;
            SPSolution installer = farm.Solutions[SolutionId(Manifests[0])];
            using (SPSite target = Site(siteUrl))
            {
                List<SPFeatureDefinition> features = InstallerFeatures(installer);
                // Features are deactivated in the reverse of their activation order.
                foreach (SPFeatureDefinition definition in Enumerable.Reverse(features))
                {
                    target.Features.Remove(definition.Id, true);
                    Console.WriteLine("deactivated " + definition.DisplayName + " on " + target.Url);
                }

                // Uninstalling starts only after every feature is deactivated.
                features.ForEach(d => d.Uninstall(target));
            }

            farm.RunDueJobs();
            foreach (string manifest in Manifests)
            {
                SPSolution solution = farm.Solutions[SolutionId(manifest)];
                // A solution that is already gone is skipped, so retract can run again.
                if (solution != null)
                {
                    solution.Delete();
                }
            }
        }

        /// <summary>Serves the site on 127.0.0.1 until the process is stopped.</summary>
        public static void Serve(int port)
        {
            SiteBridge bridge = SiteBridge.Start(Path.Combine(FarmStore.FarmDir, "site"));
            System.Net.HttpListener listener = new System.Net.HttpListener();
            // The listener binds to loopback only.
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("serving " + Path.Combine(FarmStore.FarmDir, "site") + " on http://127.0.0.1:" + port + "/");
            while (true)
            {
                System.Net.HttpListenerContext context = listener.GetContext();
                try
                {
                    byte[] body;
                    using (MemoryStream buffer = new MemoryStream())
                    {
                        context.Request.InputStream.CopyTo(buffer);
                        body = buffer.ToArray();
                    }

                    // Host and Content-Length are not forwarded; the bridge gets the body as a
                    // byte array.
                    string[] headers = context.Request.Headers.AllKeys.Where(k => !string.Equals(k, "Host", StringComparison.OrdinalIgnoreCase) && !string.Equals(k, "Content-Length", StringComparison.OrdinalIgnoreCase))
                        .Select(k => k + ": " + context.Request.Headers[k]).ToArray();
                    SiteResponse response = bridge.Process(context.Request.HttpMethod, context.Request.Url.ToString(), headers, body);
                    context.Response.StatusCode = response.Status;
                    // Content-Length is left to the listener, which frames the written body
                    // itself.
                    foreach (KeyValuePair<string, string> header in response.Headers.Where(h => !string.Equals(h.Key, "Content-Length", StringComparison.OrdinalIgnoreCase)))
                    {
                        context.Response.Headers.Add(header.Key, header.Value);
                    }

                    context.Response.OutputStream.Write(response.Body, 0, response.Body.Length);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    // The error is logged and the loop goes on, so one bad request does not stop
                    // the server.
                    context.Response.StatusCode = 500;
                }

                // Closing on every path ensures each client gets a response.
                context.Response.Close();
            }
        }

        private static List<SPFeatureDefinition> InstallerFeatures(SPSolution installer)
        {
            // A feature is matched by the first segment of its manifest path, with backslashes
            // normalised. For example, "Foo\Feature.xml" gives "Foo". First throws if no
            // definition has that name.
            return installer.FeatureManifests
                .Select(m => SPFeatureDefinition.All.First(d => string.Equals(d.Name, m.Replace('\\', '/').Split('/')[0], StringComparison.OrdinalIgnoreCase)))
                .ToList();
        }

        private static Guid SolutionId(string manifest)
        {
            // A missing SolutionId attribute casts to null, and new Guid then throws.
            return new Guid((string)System.Xml.Linq.XDocument.Load(manifest).Root.Attribute("SolutionId"));
        }

        private static SPSite Site(string siteUrl)
        {
            // Without --site, the first site collection of the first web application is used. The
            // caller disposes it.
            return siteUrl == null ? SPFarm.Local.WebApplications.First().Sites.First() : new SPSite(siteUrl);
        }

        private static string Option(string[] args, string name)
        {
            int index = Array.IndexOf(args, name);
            // A flag given as the last argument counts as absent.
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
        }

        private static void CopyTree(string from, string to)
        {
            // A missing source tree is skipped silently.
            if (!Directory.Exists(from))
            {
                return;
            }

            Directory.CreateDirectory(to);
            // .cs files are never copied. Other files overwrite any existing copies.
            foreach (string file in Directory.GetFiles(from).Where(f => !f.EndsWith(".cs", StringComparison.OrdinalIgnoreCase)))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            }

            foreach (string dir in Directory.GetDirectories(from))
            {
                CopyTree(dir, Path.Combine(to, Path.GetFileName(dir)));
            }
        }
    }
}
