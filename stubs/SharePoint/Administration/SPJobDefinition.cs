// Stand-in for SharePoint: timer job definitions, stored by type name in their web application in farm.xml.
namespace Microsoft.SharePoint.Administration
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>A farm service (only named by job constructors).</summary>
    public class SPService
    {
    }

    /// <summary>A farm server (only named by job constructors).</summary>
    public class SPServer
    {
    }

    /// <summary>Which servers run a job.</summary>
    public enum SPJobLockType
    {
        None = 0,
        ContentDatabase = 1,
        Job = 2
    }

    /// <summary>When a job runs.</summary>
    public abstract class SPSchedule
    {
    }

    /// <summary>Runs a job once, at a time.</summary>
    public class SPOneTimeSchedule : SPSchedule
    {
        /// <summary>The time the job runs.</summary>
        public DateTime Time { get; set; }
    }

    /// <summary>A timer job.</summary>
    public abstract class SPJobDefinition
    {
        /// <summary>For recreating a stored job.</summary>
        protected SPJobDefinition()
        {
        }

        /// <summary>A job for a service.</summary>
        protected SPJobDefinition(string name, SPService service, SPServer server, SPJobLockType lockType)
        {
            this.Name = name;
        }

        /// <summary>A job for a web application.</summary>
        protected SPJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType)
        {
            this.Name = name;
            this.WebApplication = webApplication;
        }

        /// <summary>The job name.</summary>
        public string Name { get; set; }

        /// <summary>The job title.</summary>
        public string Title { get; set; }

        /// <summary>The schedule.</summary>
        public SPSchedule Schedule { get; set; }

        /// <summary>The web application the job belongs to.</summary>
        public SPWebApplication WebApplication { get; private set; }

        /// <summary>Does the job's work.</summary>
        public virtual void Execute(Guid targetInstanceId)
        {
        }

        /// <summary>Stores the job (replacing one of the same name).</summary>
        public virtual void Update()
        {
            this.Remove();
            SPOneTimeSchedule once = this.Schedule as SPOneTimeSchedule;
            this.WebApplication.Element.Add(new XElement(
                "Job",
                new XAttribute("type", this.GetType().FullName + ", " + this.GetType().Assembly.GetName().Name),
                new XAttribute("name", this.Name ?? string.Empty),
                new XAttribute("title", this.Title ?? string.Empty),
                once == null ? null : new XAttribute("time", once.Time.ToString("o", CultureInfo.InvariantCulture))));
            FarmStore.Save();
        }

        /// <summary>Removes the job.</summary>
        public virtual void Delete()
        {
            this.Remove();
            FarmStore.Save();
        }

        /// <summary>Recreates a stored job through its parameterless constructor.</summary>
        internal static SPJobDefinition Load(XElement element, SPWebApplication webApplication)
        {
            Type type = Type.GetType((string)element.Attribute("type"));
            if (type == null)
            {
                return null;
            }

            SPJobDefinition job = (SPJobDefinition)Activator.CreateInstance(type, true);
            job.Name = (string)element.Attribute("name");
            job.Title = (string)element.Attribute("title");
            job.WebApplication = webApplication;
            if (element.Attribute("time") != null)
            {
                job.Schedule = new SPOneTimeSchedule { Time = DateTime.Parse((string)element.Attribute("time"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) };
            }

            return job;
        }

        private void Remove()
        {
            this.WebApplication.Element.Elements("Job").Where(e => (string)e.Attribute("name") == this.Name).Remove();
        }
    }
}
