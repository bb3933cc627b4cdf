using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Xunit;

namespace BelvaLix.Membership.Tests
{
    /// <summary>
    /// The example site (example/) copied to a temporary folder and run in an ASP.NET application
    /// host, so that Server.MapPath and the site's web.config work as they do for an application.
    /// </summary>
    public class SiteHost : MarshalByRefObject
    {
        public static SiteHost Create(Func<string, string> editConfig)
        {
            string example = Path.Combine(RepositoryRoot(), "example");
            string site = Path.Combine(Path.GetTempPath(), "membership-site-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            Directory.CreateDirectory(Path.Combine(site, "App_Data"));
            foreach (string file in Directory.GetFiles(example, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(site, file.Substring(example.Length + 1));
                if (!target.StartsWith(Path.Combine(site, "bin"))) { File.Copy(file, target); }
            }
            File.WriteAllText(Path.Combine(site, "web.config"), editConfig(File.ReadAllText(Path.Combine(site, "web.config"))));
            foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                File.Copy(dll, Path.Combine(site, "bin", Path.GetFileName(dll)));
            }
            return (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", site);
        }

        public static string RepositoryRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "example", "web.config"))) { dir = Path.GetDirectoryName(dir.TrimEnd('/')); }
            return dir;
        }

        /// <summary>Runs a job of the facades with an HttpContext of the site.</summary>
        public object Run(Func<object> job)
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("Default.aspx", "", new StringWriter()));
            try { return job(); }
            finally { HttpContext.Current = null; }
        }

        public override object InitializeLifetimeService() { return null; }
    }

    /// <summary>The example site as it is, shared by the tests of the collection "site".</summary>
    public class Site : IDisposable
    {
        public readonly SiteHost Host = SiteHost.Create(config => config);

        public object Run(Func<object> job) { return Host.Run(job); }

        public void Dispose() { }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<Site> { }
}
