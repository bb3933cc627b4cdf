using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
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

        /// <summary>Runs a job of the facades with an HttpContext of the site and a new session.</summary>
        public object Run(Func<object> job)
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("Default.aspx", "", new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            try { return job(); }
            finally { HttpContext.Current = null; }
        }

        /// <summary>
        /// Runs a whole request for the page (Default.aspx unless named) through the ASP.NET pipeline,
        /// modules included; the cookie goes with it and comes back as the response set it.
        /// </summary>
        public string Request(string query, ref string cookie, string page = "Default.aspx")
        {
            PageRequest request = new PageRequest(page, query, cookie, new StringWriter());
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne(60000);
            cookie = request.Cookie;
            return request.Output.ToString();
        }

        private class PageRequest : SimpleWorkerRequest
        {
            public readonly StringWriter Output;
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public string Cookie;

            public PageRequest(string page, string query, string cookie, StringWriter output) : base(page, query, output)
            {
                Output = output;
                Cookie = cookie;
            }

            public override string GetKnownRequestHeader(int index)
            {
                return index == HeaderCookie ? Cookie : base.GetKnownRequestHeader(index);
            }

            public override void SendKnownResponseHeader(int index, string value)
            {
                if (index == HeaderSetCookie) { Cookie = value.Split(';')[0]; }
            }

            public override void SendUnknownResponseHeader(string name, string value)
            {
                if (name == "Set-Cookie") { Cookie = value.Split(';')[0]; }
            }

            public override void EndOfRequest() { Done.Set(); }

            public override void SendResponseFromFile(string filename, long offset, long length) { Output.Write(File.ReadAllText(filename)); }
        }

        public override object InitializeLifetimeService() { return null; }
    }

    /// <summary>
    /// The example site as it is, shared by the tests of the collection "site", with the SQL Server
    /// stand-in of stubs/SqlServer started on the port that the site's connection string names.
    /// </summary>
    public class Site : IDisposable
    {
        private readonly Process sqlServer;
        public readonly SiteHost Host;

        public Site()
        {
            string root = SiteHost.RepositoryRoot();
            int port = int.Parse(Regex.Match(File.ReadAllText(Path.Combine(root, "example", "web.config")), @"127\.0\.0\.1,(\d+)").Groups[1].Value);
            string server = Directory.GetFiles(Path.Combine(root, "stubs", "SqlServer", "bin"), "SqlServer.dll", SearchOption.AllDirectories)[0];
            sqlServer = Process.Start(new ProcessStartInfo("dotnet", string.Format("\"{0}\" \"{1}\" {2}", server, Path.Combine(root, "src", "Membership.sql"), port)) { UseShellExecute = false });
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) { break; } }
                catch (SocketException) { Thread.Sleep(100); }
            }
            Host = SiteHost.Create(config => config);
        }

        public object Run(Func<object> job) { return Host.Run(job); }

        public void Dispose() { sqlServer.Kill(); }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<Site> { }
}
