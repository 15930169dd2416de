using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using Slam.Example;
using Slam.FieldTypes;
using Xunit;

namespace Slam.Tests
{
    /// <summary>
    /// The example's pages, served in-process by ASP.NET from a copy of the web root.
    /// </summary>
    public class FormTests
    {
        /// <summary>
        /// Lazy builds the host once, on first use. Anything a test changes in the web domain
        /// outlives that test.
        /// </summary>
        private static readonly Lazy<WebHost> Host = new Lazy<WebHost>(() =>
        {
            // The web root's location comes from the assembly metadata entry keyed WebRoot; Single
            // throws if there is none or more than one.
            string source = typeof(FormTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "WebRoot").Value;
            string root = Path.Combine(Env.Folder, "web");
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // Replacing the source prefix maps each file to the same relative path under the
                // copy, e.g. source/bin/x.dll to root/bin/x.dll.
                Directory.CreateDirectory(Path.GetDirectoryName(file.Replace(source, root)));
                File.Copy(file, file.Replace(source, root));
            }
            // The test assembly, for WebHost, and what its types need.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => Regex.IsMatch(Path.GetFileName(f), @"^(Slam\.Tests|xunit\.(core|abstractions|assert)|SqlServerStandIn)\.(dll|exe)$")))
            {
                File.Copy(file, Path.Combine(root, "bin", Path.GetFileName(file)), true);
            }
            string config = Path.Combine(root, "slam.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("127.0.0.1,14330", "127.0.0.1," + Env.Server.Port));
            return Env.InNewDomain<WebStarter>().Start(root);
        });

        public FormTests()
        {
            Env.TakeStatements();
        }

        private static string Get(string query)
        {
            return Host.Value.Request("Default.aspx", query, null);
        }

        /// <summary>
        /// Posts the page back with its view state and the given form values.
        /// </summary>
        private static string PostBack(string page, string query, string values)
        {
            // Each hidden field found in the page is sent back URL-encoded, followed by the
            // caller's values, and a missing field is left out. For example, a page with only
            // __VIEWSTATE=ab+ gives __VIEWSTATE=ab%2b&title%24value=Draft.
            string body = string.Join("&", new[] { "__VIEWSTATE", "__EVENTVALIDATION" }
                .Select(name => new { name, match = Regex.Match(page, "id=\"" + name + "\" value=\"([^\"]*)\"") })
                .Where(field => field.match.Success)
                .Select(field => field.name + "=" + HttpUtility.UrlEncode(field.match.Groups[1].Value))) + "&" + values;
            return Host.Value.Request("Default.aspx", query, body);
        }

        [Fact]
        public void ProductsFormGeneratesTheIdAndSavesItOnce()
        {
            string page = Get("list=Products");
            // The new-item form shows a generated PRD- ID of 32 lowercase hex digits as text, with
            // no txtSlamId box to edit it.
            string id = Regex.Match(page, @"SLAM ID:\s*(PRD-[0-9a-f]{32})\s").Groups[1].Value;
            Assert.NotEmpty(id);
            Assert.DoesNotContain("txtSlamId", page);
            // A postback without save must keep the same ID rather than generate a new one.
            page = PostBack(page, "list=Products", "title%24value=Draft");
            Assert.Contains(id, page);

            // Adding save=Save submits the form. The page must report both save events and list
            // the new row with its item number, title and ID.
            page = PostBack(page, "list=Products", "title%24value=Widget&save=Save");
            Assert.Contains("PreSaveItem raised. PostSaveItem raised.", page);
            string itemId = Regex.Match(page, "<td>(\\d+)</td><td>Widget</td><td>" + id + "</td>").Groups[1].Value;
            // Assert.Single fails on zero statements or on two, so the save must reach the
            // database exactly once.
            Assert.StartsWith("INSERT INTO [SLAM].[Products]", Assert.Single(Env.TakeStatements()));
            Assert.False(Host.Value.IsFlagged("Products", int.Parse(itemId)));

            foreach (string mode in new[] { "Edit", "Display" })
            {
                Assert.Matches("SLAM ID:\\s*" + id + "\\s", Get("list=Products&mode=" + mode + "&id=" + itemId));
            }

            Assert.DoesNotContain("<td>" + itemId + "</td>", Get("list=Products&delete=" + itemId));
            Assert.StartsWith("DELETE FROM [SLAM].[Products]", Assert.Single(Env.TakeStatements()));
        }

        [Fact]
        public void TasksFormSavesTheTypedIdThroughItemAdded()
        {
            string page = Get("list=Tasks");
            // The box's full name attribute is captured with its ASP.NET prefix, so that the typed
            // value can be posted under it.
            string box = Regex.Match(page, "name=\"([^\"]*txtSlamId)\"").Groups[1].Value;
            Assert.NotEmpty(box);
            page = PostBack(page, "list=Tasks", "title%24value=Call&" + HttpUtility.UrlEncode(box) + "=TSK-typed&save=Save");
            Assert.DoesNotContain("PreSaveItem", page);
            Assert.Matches("<td>Call</td><td>TSK-typed</td>", page);
            Assert.Contains("N'TSK-typed'", Assert.Single(Env.TakeStatements()));
        }

        [Fact]
        public void ShowInFormsFalseHidesTheFieldRow()
        {
            Assert.Contains("slamIdRow", Get("list=Tasks"));
            // The change is made on the shared host, and the finally block restores it so that
            // later tests see the row again.
            Host.Value.SetShowInForms("Tasks", false);
            try
            {
                Assert.DoesNotContain("slamIdRow", Get("list=Tasks"));
            }
            finally
            {
                Host.Value.SetShowInForms("Tasks", true);
            }
        }

        [Fact]
        public void LogSettingsPageRendersItsLiteralsEncoded()
        {
            string page = Host.Value.Request("_layouts/SLAM/LogSettings.aspx", "", null);
            Assert.Contains("<title>SLAM &gt; Log Settings</title>", page);
            Assert.Contains("<h1>Site Settings &gt; SLAM &gt; Log Settings</h1>", page);
        }
    }

    public class WebStarter : MarshalByRefObject
    {
        public WebHost Start(string root)
        {
            // CreateApplicationHost sets up an ASP.NET application domain with root as its
            // physical directory and returns a proxy to a WebHost created there.
            return (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", root);
        }
    }

    /// <summary>
    /// Runs in the web application's domain.
    /// </summary>
    public class WebHost : MarshalByRefObject
    {
        public string Request(string page, string query, string body)
        {
            StringWriter output = new StringWriter();
            HttpRuntime.ProcessRequest(new PostRequest(page, query, output, body));
            return output.ToString();
        }

        public bool IsFlagged(string list, int id)
        {
            return ExampleSite.Open().Lists[list].GetItemById(id).Properties.ContainsKey("SLAMSynchronousUpdate");
        }

        public void SetShowInForms(string list, bool value)
        {
            ((SlamIdField)ExampleSite.Open().Lists[list].Fields["SlamId"]).ShowInForms = value;
        }

        /// <summary>
        /// A null lease keeps this remote object alive for as long as its domain lives, so the
        /// proxy cached by Lazy stays valid for the whole test run.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        private class PostRequest : SimpleWorkerRequest
        {
            private readonly byte[] _body;
            private readonly string _path;

            public PostRequest(string page, string query, TextWriter output, string body)
                : base(page, query, output)
            {
                // A null body marks a GET; otherwise the UTF-8 bytes are the form post.
                _body = body == null ? null : Encoding.UTF8.GetBytes(body);
                _path = "/" + page;
            }

            public override string GetUriPath() { return _path; }
            public override string GetFilePath() { return _path; }
            public override string GetPathInfo() { return ""; }

            public override string GetHttpVerbName() { return _body == null ? "GET" : "POST"; }
            public override byte[] GetPreloadedEntityBody() { return _body; }
            /// <summary>
            /// Reporting the whole body as preloaded makes ASP.NET take the form from
            /// GetPreloadedEntityBody alone.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }

            public override string GetKnownRequestHeader(int index)
            {
                // The form-encoded content type and matching length let ASP.NET parse the body
                // into form fields. Requests without a body fall back to the base headers.
                if (_body != null && index == HeaderContentType) return "application/x-www-form-urlencoded";
                if (_body != null && index == HeaderContentLength) return _body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }
        }
    }
}
