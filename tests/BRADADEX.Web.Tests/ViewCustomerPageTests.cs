using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using NUnit.Framework;

namespace BRADADEX.Web.Tests
{
    /// <summary>
    /// Requests BRADADEX.Web's Default.aspx from ASP.NET, hosted in a temporary copy of the site whose
    /// web.config is the shipped one.
    /// </summary>
    [TestFixture]
    public class ViewCustomerPageTests
    {
        /// <summary>
        /// Created by ApplicationHost inside the site's own application domain and called through a
        /// proxy, hence MarshalByRefObject. Get returns a plain string, which crosses the domain
        /// boundary by value.
        /// </summary>
        public class PageHost : MarshalByRefObject
        {
            private class Request : SimpleWorkerRequest
            {
                public readonly ManualResetEvent Done = new ManualResetEvent(false);

                public Request(string page, TextWriter output) : base(page, "", output)
                {
                }

                public override void EndOfRequest()
                {
                    Done.Set();
                }
            }

            public string Get(string page)
            {
                StringWriter output = new StringWriter();
                Request request = new Request(page, output);
                HttpRuntime.ProcessRequest(request);
                // ProcessRequest can return before the request has finished. Waiting for
                // EndOfRequest makes sure the output is complete before it is read.
                request.Done.WaitOne();
                return output.ToString();
            }
        }

        private string site;

        [SetUp]
        public void Setup()
        {
            string folder = Path.GetDirectoryName(typeof(ViewCustomerPageTests).Assembly.Location);
            // Each test gets its own copy, because the failure test rewrites web.config. TearDown
            // deletes the copy.
            site = Path.Combine(Path.GetTempPath(), "bradadex-site-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            foreach (string file in Directory.GetFiles(Path.Combine(folder, "site")))
            {
                File.Copy(file, Path.Combine(site, Path.GetFileName(file)));
            }
            // The assemblies go under bin, the folder ASP.NET loads a site's private assemblies
            // from.
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                File.Copy(file, Path.Combine(site, "bin", Path.GetFileName(file)));
            }
        }

        [TearDown]
        public void TearDown()
        {
            Directory.Delete(site, true);
        }

        private string GetPage()
        {
            // A new application host for every page request.
            PageHost host = (PageHost)ApplicationHost.CreateApplicationHost(typeof(PageHost), "/", site);
            return host.Get("Default.aspx");
        }

        [Test]
        public void ThePageListsTheSeededCustomers()
        {
            string html = GetPage();

            StringAssert.Contains(">ALFKI</option>", html);
            StringAssert.Contains(">GREAL</option>", html);
            StringAssert.DoesNotContain("could not be read", html);
        }

        [Test]
        public void WithTheDatabaseStoppedThePageReportsTheFailureInsteadOfCustomers()
        {
            // Nothing listens on port 1 of this machine: the database is out of reach.
            string config = Path.Combine(site, "web.config");
            // This only has an effect if web.config holds exactly "Port=5432". Otherwise Replace
            // changes nothing and the page would list customers.
            File.WriteAllText(config, File.ReadAllText(config).Replace("Port=5432", "Port=1"));

            string html = GetPage();

            StringAssert.Contains("The customer data could not be read: ", html);
            StringAssert.DoesNotContain("<option", html);
        }
    }
}
