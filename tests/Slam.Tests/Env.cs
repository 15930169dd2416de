using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Slam.Tests
{
    /// <summary>
    /// What the tests share: the SQL Server stand-in and its journal, the configuration that the
    /// app setting names, the event log in a folder, and the example's site.
    /// </summary>
    public static class Env
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "slam-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string ConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "slam.test.config");
        public static readonly string JournalPath = Path.Combine(Folder, "journal.sql");
        public static readonly TdsServer Server;
        public static readonly SPWeb Web;

        static Env()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Folder, "eventlog"));
            Server = new TdsServer(0, JournalPath);
            Server.Start();
            File.WriteAllText(ConfigPath, @"<Configuration ConnectionString=""" + ConnectionString + @""">
  <Types>
    <Type Name=""Products"" SiteCollection=""http://localhost"" Site=""/"" SynchronousUpdates=""true"" TypeIdDefinition=""PRD-{0}"">
      <Field Name=""Title"" Required=""true"" /><Field Name=""SlamId"" />
    </Type>
    <Type Name=""Tasks"" SiteCollection=""http://elsewhere"" />
    <Type Name=""Orders""><Field Name=""Customer"" Required=""true"" /></Type>
    <Type Name=""Guarded"" TypeProfile=""Guard"" />
    <Type Name=""Document"" ContentType=""true""><Field Name=""Title"" /></Type>
  </Types>
  <TypeProfiles><TypeProfile Name=""Guard"" AssemblyQualifiedTypeName=""Slam.Tests.GuardProfile, Slam.Tests"" /></TypeProfiles>
</Configuration>");
            // As in a host: the site and its receivers (in Slam) first, then the component factory.
            Web = Example.ExampleSite.Open();
            new StructureMap.ComponentFactory();
        }

        public static string ConnectionString
        {
            get { return "Data Source=127.0.0.1," + Server.Port + ";Initial Catalog=SLAM;User ID=slam;Password=slam;Pooling=false;Connect Timeout=2"; }
        }

        /// <summary>
        /// The statements journaled since the last call.
        /// </summary>
        public static string[] TakeStatements()
        {
            if (!File.Exists(JournalPath))
            {
                return new string[0];
            }
            string journal = File.ReadAllText(JournalPath);
            File.Delete(JournalPath);
            return journal.Split(new[] { Environment.NewLine + "GO" + Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// A T in a new AppDomain set up as this one, so that what it changes there (the order in
        /// which assemblies load, System.Web's hold on the configuration) stays there.
        /// </summary>
        public static T InNewDomain<T>() where T : MarshalByRefObject
        {
            return (T)AppDomain.CreateDomain(typeof(T).Name, null, AppDomain.CurrentDomain.SetupInformation).CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }

        public static string[] SlamEvents()
        {
            return EventLog.SourceExists("SLAM") ? new EventLog("Application").Entries.Cast<EventLogEntry>().Where(e => e.Source == "SLAM").Select(e => e.Message).ToArray() : new string[0];
        }
    }
}
