/*
 * Boots the whole program through TestApp and checks it from outside: registered utilities and
 * plugins against the plugin config, the log, the Shell child processes, the deploy site, and the
 * system notices the core shows with its console message box. Tests that leave the host as it was
 * share one app through CoreFixture. Tests that stop it or break its start boot their own TestApp
 * in a using block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using RALLAREN.Core.Core;
using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Domain.Model;
using UTBase;
using UTBase.Core;
using Xunit;

namespace RALLAREN.Tests
{
    /// <summary>One booted program shared by the tests that leave it as it was.</summary>
    public sealed class CoreFixture : IDisposable
    {
        /// <summary>
        /// Built once when xUnit creates the fixture and disposed after the last test of CoreTests.
        /// </summary>
        public readonly TestApp App = new TestApp();

        public void Dispose()
        {
            App.Dispose();
        }
    }

    public class CoreTests : IClassFixture<CoreFixture>
    {
        private readonly TestApp _app;

        public CoreTests(CoreFixture fixture)
        {
            _app = fixture.App;
        }

        private static string LogFile
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Logs", "RALLAREN.log"); }
        }

        /// <summary>
        /// The share flags let the file be read while the running program holds it open. Seeking to
        /// byte offset from returns only what was logged after that length was taken.
        /// </summary>
        private static string ReadLog(long from)
        {
            using (var fs = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                fs.Position = from;
                return new StreamReader(fs, Encoding.UTF8).ReadToEnd();
            }
        }

        /// <summary>The Shell processes started by a core of this process ("Shell -p&lt;this pid&gt;").</summary>
        private static Process[] OwnShells()
        {
            // Reads /proc, so it works only on Linux. The NUL-separated command line becomes
            // spaces before "-p" plus this process ID is searched, and a process that ends between
            // listing and reading throws an IOException and is skipped.
            return Process.GetProcessesByName("Shell").Where(p =>
            {
                try { return File.ReadAllText("/proc/" + p.Id + "/cmdline").Replace('\0', ' ').Contains("-p" + Environment.ProcessId); }
                catch (IOException) { return false; }
            }).ToArray();
        }

        /// <summary>Runs the action with Console.Out captured; returns what it wrote.</summary>
        private static string CaptureOut(Action action)
        {
            // Console.SetOut is process-wide, so writes from other threads during the action are
            // captured too. The finally restores the writer even when an assertion inside the
            // action throws.
            var original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(original);
            }
            return output.ToString();
        }

        /// <summary>Sends a system notice to the core as the plugins do (IndyHttp's start failure).</summary>
        private NoticeResult NotifyCore(int key, string text)
        {
            return _app.Core.SyncNotify(new AppNotice(NoticeType.System, 0, this, null, new AppNoticeContent(key, text, null)));
        }

        [Fact]
        public void Start_BootsEveryPluginAndServesTheSite()
        {
            // The length is taken before booting, or 0 without a log, so the checks below see only
            // this boot.
            long logStart = File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;
            using (var app = new TestApp())
            {
                var config = XDocument.Load(Program.PluginConfigFile);
                var utilities = config.Descendants("utility").Select(e => (string)e.Attribute("name")).ToList();
                var plugins = config.Descendants("plugin").Select(e => (string)e.Attribute("name")).ToList();
                Assert.Equal(4, utilities.Count);
                Assert.Equal(13, plugins.Count);
                Assert.All(utilities, n => Assert.NotNull(app.Core.FindUtility(n)));
                Assert.All(plugins, n => Assert.NotNull(app.Core.FindPlugin(n)));
                Assert.False(app.Core.IsExited);

                string log = ReadLog(logStart);
                Assert.Contains("Subject:   mileFen Utmk Client Log File", log);
                // The plugin handle logs with this prefix when a plugin throws while handling a
                // notice, so its absence means no handler failed during boot.
                Assert.DoesNotContain("[UTBase]", log);

                Assert.NotEmpty(OwnShells());

                File.WriteAllText(Path.Combine(app.Root, "Site", "hello.txt"), "hello site");
                var http = (HttpInfo)app.Notify("IndyHttp", Notice4IndyHttp.GetDeployHttp).ResultObj;
                Assert.Equal("127.0.0.1", http.IP);
                string body = null;
                using (var client = new HttpClient())
                {
                    // Up to 50 tries 100 ms apart, about five seconds, since the server may not
                    // accept connections yet; the blocking Result wraps a failed request in an
                    // AggregateException.
                    for (int i = 0; i < 50 && body == null; i++)
                    {
                        try { body = client.GetStringAsync(string.Format("http://{0}:{1}/hello.txt", http.IP, http.Port)).Result; }
                        catch (AggregateException) { System.Threading.Thread.Sleep(100); }
                    }
                }
                Assert.Equal("hello site", body);
            }
        }

        [Fact]
        public void ShowMessage_IsShownByTheMessageBox()
        {
            string output = CaptureOut(() => Assert.True(NotifyCore(AppNoticeType.ShowMessage, "考场网络已断开").Result));
            Assert.Contains("考场网络已断开", output);
        }

        [Theory]
        [InlineData("y\n", true)]
        [InlineData("n\n", false)]
        public void AskQuestion_ReturnsTheAnswer(string answer, bool expected)
        {
            var original = Console.In;
            Console.SetIn(new StringReader(answer));
            NoticeResult result = null;
            try
            {
                Assert.Contains("是否结束本场考试？", CaptureOut(() => result = NotifyCore(AppNoticeType.AskQuestion, "是否结束本场考试？")));
            }
            finally
            {
                Console.SetIn(original);
            }
            // Result is true for both answers: it tells that the question was asked, and ResultObj
            // carries the yes or no.
            Assert.True(result.Result);
            Assert.Equal(expected, result.ResultObj);
        }

        [Fact]
        public void Shell_WhenItEnds_TheAppExits()
        {
            using (var app = new TestApp())
            {
                var shells = OwnShells();
                Assert.NotEmpty(shells);
                Assert.False(app.Core.IsExited);
                foreach (var shell in shells)
                {
                    shell.Kill();
                    shell.WaitForExit(2000);
                }
                // True only if the core exits within five seconds of its Shells ending.
                Assert.True(app.Core.WaitForExit(5000));
            }
        }

        [Fact]
        public void IndyHttp_WithoutHttpS_ShowsTheFailureAndExits()
        {
            string output = CaptureOut(() =>
            {
                // Deleting HttpS.exe in the setup action makes IndyHttp fail to start its deploy
                // service. The core has exited by the time the constructor returns, and the
                // failure text naming the file reaches Console.Out through the message box.
                using (var app = new TestApp(a => File.Delete(Path.Combine(a.Root, "Tools", "IndyHttp", "HttpS.exe"))))
                {
                    Assert.True(app.Core.IsExited);
                }
            });
            Assert.Contains("启动Http部署服务失败：", output);
            Assert.Contains("HttpS.exe", output);
        }
    }
}
