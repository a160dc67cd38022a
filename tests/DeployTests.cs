/*
 * Tests drive a started program through TestApp.Notify, sending notice keys to the "Deploy",
 * "IndyHttp", "IndyFtp", "ClientCapturer" and "EvalEngine" plugins and checking each reply's
 * Result, Message and ResultObj. DeployTests share one TestApp through the App class fixture,
 * which writes two deploy files and an exam-client map into its root. Because that root is shared,
 * tests that change the map or the configuration leave state that the other tests read.
 * DeployRuleTests check the map, IP and port helpers directly, and one of them starts its own
 * TestApp with a changed service IP.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using System.Net;
using System.Net.Sockets;
using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Domain.Model;
using RALLAREN.Core.Plugins.Deploy;
using RALLAREN.Core.Utilities.DataAccess;
using RALLAREN.Core.Widgets.Win32Helper;
using RALLAREN.Tools.Seed;
using UTBase.Core;
using Xunit;

namespace RALLAREN.Tests
{
    /// <summary>Deploy, IndyHttp, IndyFtp, ClientCapturer and EvalEngine on one started program.</summary>
    public class DeployTests : IClassFixture<DeployTests.App>
    {
        /// <summary>
        /// The setup name carries 2.3.1 and the update name 2.3.2, yet E5_E6 expects version 2.3.2
        /// from both notice keys.
        /// </summary>
        public const string Setup = "ExamClient_Setup_2.3.1.exe", Update = "ExamClient_Upgrade_2.3.2.update";
        /// <summary>
        /// The map holds a '#' heading, a blank line, a MAC line with number 06 and a trailing '#'
        /// remark, a ';' line and a tab-separated IP line. DeployRuleTests shows that it parses to
        /// exactly two entries, with the MAC key upper-cased.
        /// </summary>
        public const string Map = "# 考试机号表\r\n\r\n00-1b-7b-27-c9-76   06   #C201\r\n; 说明\r\n192.168.1.10\t01\r\n";

        /// <summary>
        /// xUnit builds this fixture once for DeployTests, so every test in the class shares the
        /// same root, files and databases.
        /// </summary>
        public sealed class App : IDisposable
        {
            public readonly TestApp Test = new TestApp(app =>
            {
                // The lambda receives the app and writes into its Deploy and Config folders,
                // giving the Deploy plugin a setup file, an update file and a map to read.
                File.WriteAllText(Path.Combine(app.Root, "Deploy", Setup), "setup");
                File.WriteAllText(Path.Combine(app.Root, "Deploy", Update), "update");
                File.WriteAllText(Path.Combine(app.Root, "Config", "ExamClientMap.txt"), Map);
            });

            public void Dispose()
            {
                // Disposing the TestApp when the class finishes tears down the shared program.
                Test.Dispose();
            }
        }

        private readonly TestApp _app;

        public DeployTests(App app)
        {
            _app = app.Test;
        }

        /// <summary>
        /// Asserts success and uses the reply's message as the failure text, so only success-path
        /// calls go through this helper.
        /// </summary>
        private NoticeResult Deploy(Notice4Deploy key, object data = null)
        {
            var r = _app.Notify("Deploy", key, data);
            Assert.True(r.Result, r.Message);
            return r;
        }

        private FtpInfo Ftp(Notice4IndyFtp key)
        {
            // Casts ResultObj without checking Result; the callers use it only as the expected
            // server.
            return (FtpInfo)_app.Notify("IndyFtp", key).ResultObj;
        }

        /// <summary>
        /// IP, port, user and password must match the expected server, but the path is compared
        /// with the given argument and not with expected.Path. This lets one server be checked
        /// against different directories or file names.
        /// </summary>
        private static void AssertSameServer(FtpInfo expected, FtpInfo actual, string path)
        {
            Assert.Equal(new object[] { expected.IP, expected.Port, expected.UserName, expected.Password, path },
                         new object[] { actual.IP, actual.Port, actual.UserName, actual.Password, actual.Path });
        }

        /// <summary>
        /// The deploy FTP info points at the same server as IndyFtp's deploy FTP, with the full
        /// Deploy directory as its path.
        /// </summary>
        [Fact]
        public void E1_GetDeployFtpInfo_GivesTheDeployFtpOnTheDeployDir()
        {
            var ftp = (FtpInfo)Deploy(Notice4Deploy.GetDeployFtpInfo).ResultObj;
            AssertSameServer(Ftp(Notice4IndyFtp.GetDeployFtp), ftp, Path.Combine(_app.Root, "Deploy"));
        }

        /// <summary>
        /// The server is the same as in E1, but the path is only the setup file name, relative to
        /// the FTP root.
        /// </summary>
        [Fact]
        public void E2_GetClientFtpInfo_GivesTheSetupFile()
        {
            var ftp = (FtpInfo)Deploy(Notice4Deploy.GetClientFtpInfo).ResultObj;
            AssertSameServer(Ftp(Notice4IndyFtp.GetDeployFtp), ftp, Setup);
        }

        [Fact]
        public void DeployFtp_ServesTheSetupFileToTheConfiguredUserOnly()
        {
            var ftp = (FtpInfo)Deploy(Notice4Deploy.GetClientFtpInfo).ResultObj;
            // Downloads the file named by the returned path and expects the "setup" text that the
            // fixture wrote.
            Assert.Equal("setup", System.Text.Encoding.ASCII.GetString(TestApp.Ftp(ftp, ftp.Path, WebRequestMethods.Ftp.DownloadFile)));
            // The same download with the extra argument "wrong" is refused at login, so the server
            // sends status 530, NotLoggedIn.
            var refused = Assert.Throws<WebException>(() => TestApp.Ftp(ftp, ftp.Path, WebRequestMethods.Ftp.DownloadFile, null, "wrong"));
            Assert.Equal(FtpStatusCode.NotLoggedIn, ((FtpWebResponse)refused.Response).StatusCode);
        }

        [Fact]
        public void E3_GetEcpId_MappedNumberElseFirstFreeAppended()
        {
            Assert.Equal("06", Deploy(Notice4Deploy.GetEcpId, new[] { "00-1B-7B-27-C9-76" }).ResultObj);
            Assert.Equal("01", Deploy(Notice4Deploy.GetEcpId, new[] { "00-00-00-00-00-01", " 192.168.1.10 " }).ResultObj);
            Assert.Equal("02", Deploy(Notice4Deploy.GetEcpId, new[] { "aa-bb-cc-dd-ee-ff", "192.168.1.11" }).ResultObj);
            Assert.Equal("02", Deploy(Notice4Deploy.GetEcpId, new[] { "192.168.1.11" }).ResultObj);
            // A fresh helper rereads the file, which shows that both keys of the unmatched call
            // were written to disk with 02, the MAC upper-cased.
            var file = new ExamClientMapHelper(Path.Combine(_app.Root, "Config", "ExamClientMap.txt")).Mapping;
            Assert.Equal("02", file["AA-BB-CC-DD-EE-FF"]);
            Assert.Equal("02", file["192.168.1.11"]);
        }

        /// <summary>
        /// SetEcpId rewrites the whole file. The '#' heading and remark disappear while the
        /// existing 06 entry survives, and a lookup returns the new 07.
        /// </summary>
        [Fact]
        public void E4_SetEcpId_RewritesTheMap()
        {
            string path = Path.Combine(_app.Root, "Config", "ExamClientMap.txt");
            Deploy(Notice4Deploy.SetEcpId, new SetEcpIdParams { EcpKey = "192.168.1.20", EcpId = "07" });
            Assert.DoesNotContain("#", File.ReadAllText(path));
            var file = new ExamClientMapHelper(path).Mapping;
            Assert.Equal("07", file["192.168.1.20"]);
            Assert.Equal("06", file["00-1B-7B-27-C9-76"]);
            Assert.Equal("07", Deploy(Notice4Deploy.GetEcpId, new[] { "192.168.1.20" }).ResultObj);

            // saving the edited list keeps a machine mapped after the list was fetched
            var cfgs = new SortedDictionary<string, string>(ExamClientMapManage.GetAllCfgs());
            Deploy(Notice4Deploy.SetEcpId, new SetEcpIdParams { EcpKey = "192.168.1.30", EcpId = "08" });
            // The snapshot's value "9" is read back as "09", so saved numbers are padded to two
            // digits.
            cfgs["192.168.1.20"] = "9";
            ExamClientMapManage.SaveClientIdCfgs(cfgs);
            file = new ExamClientMapHelper(path).Mapping;
            Assert.Equal("09", file["192.168.1.20"]);
            Assert.Equal("08", file["192.168.1.30"]);
        }

        /// <summary>
        /// Both keys return the same version and the deploy FTP server, but each points at its own
        /// file name.
        /// </summary>
        [Theory]
        [InlineData(Notice4Deploy.GetClientVersionInfo, Setup)]
        [InlineData(Notice4Deploy.GetClientUpgradeInfo, Update)]
        public void E5_E6_ClientVersion_FromTheDeployFileNames(Notice4Deploy key, string file)
        {
            var info = (ClientVersionInfo)Deploy(key).ResultObj;
            Assert.Equal("2.3.2", info.Version);
            AssertSameServer(Ftp(Notice4IndyFtp.GetDeployFtp), info.ClientFtpInfo, file);
        }

        /// <summary>
        /// The site URL is built from the loopback address and the port that IndyHttp reports for
        /// the deploy site.
        /// </summary>
        [Fact]
        public void E7_GetDeploySiteUrl_FromIndyHttp()
        {
            var http = (HttpInfo)_app.Notify("IndyHttp", Notice4IndyHttp.GetDeployHttp).ResultObj;
            Assert.Equal("http://127.0.0.1:" + http.Port, Deploy(Notice4Deploy.GetDeploySiteUrl).ResultObj);
        }

        /// <summary>
        /// The task's TTP is reported as existing, at MC01/T2026/T2026.ttp relative to the
        /// exam-data FTP root.
        /// </summary>
        [Fact]
        public void E8_GetIsTTPExistCmd_GivesTheTaskTtpOnTheExamDataFtp()
        {
            var ttp = (TTPFtpInfo)Deploy(Notice4Deploy.GetIsTTPExistCmd).ResultObj;
            Assert.True(ttp.IsExist);
            AssertSameServer(Ftp(Notice4IndyFtp.GetExamDataFtp), ttp.TtpFtpInfo, Path.Combine("MC01", "T2026", "T2026.ttp"));
        }

        [Fact]
        public void E9_GetLocalIp_ListsTheMachinesIPv4()
        {
            // The list must contain loopback, and every entry must pass IsIp, so only dotted IPv4
            // addresses appear.
            var ips = (List<string>)Deploy(Notice4Deploy.GetLocalIp).ResultObj;
            Assert.Contains("127.0.0.1", ips);
            Assert.All(ips, ip => Assert.True(IpAddressHelper.IsIp(ip), ip));
        }

        [Fact]
        public void E10_SetLocalIp_StoresTheServiceIp()
        {
            // SetLocalIp echoes the IP and stores it as EmmServiceIP in the exam-info
            // configuration.
            Assert.Equal("10.1.2.3", Deploy(Notice4Deploy.SetLocalIp, "10.1.2.3").ResultObj);
            Assert.Equal("10.1.2.3", _app.ExamInfoSql("select Value from Configuration where Key='EmmServiceIP'"));
            _app.ExamInfoSql("update Configuration set Value='127.0.0.1' where Key='EmmServiceIP'");
        }

        /// <summary>
        /// The installer ini must hold exactly four lines: service IP, command-channel port and
        /// password. UTInstaller.exe must be missing from Site, with a logged failure naming the
        /// root.
        /// </summary>
        [Fact]
        public void E11_Start_WritesTheInstallerIni_CopyStepFails()
        {
            var ini = File.ReadAllLines(Path.Combine(_app.Root, "Tools", "UTInstaller", "UTInstaller.ini"));
            Assert.Equal(new[] { "[Service]", "IP=127.0.0.1", "Port=" + ConstVars.CmdChannelPort, "Password=no" }, ini);
            Assert.False(File.Exists(Path.Combine(_app.Root, "Site", "UTInstaller.exe")));
            // FileShare.ReadWrite lets the test open the log while the running program still holds
            // it for writing.
            using (var log = new StreamReader(new FileStream(Path.Combine(AppContext.BaseDirectory, "Logs", "RALLAREN.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                Assert.Contains(log.ReadToEnd().Split('\n'), l => l.Contains("初始化UTInstaller.exe失败") && l.Contains(_app.Root));
            }
        }

        /// <summary>
        /// app.xml under Tools/IndyHttp must carry the host, the deploy port and the Site path. The
        /// loop then tries up to 50 connections 100 ms apart, about five seconds, until the server
        /// accepts one.
        /// </summary>
        [Fact]
        public void H1_Start_RunsHttpSOnTheRewrittenAppXml()
        {
            var http = (HttpInfo)_app.Notify("IndyHttp", Notice4IndyHttp.GetDeployHttp).ResultObj;
            var doc = new XmlDocument();
            doc.Load(Path.Combine(_app.Root, "Tools", "IndyHttp", "app.xml"));
            var node = (XmlElement)doc.SelectSingleNode("configuration/http");
            Assert.Equal(new[] { "127.0.0.1", http.Port.ToString(), Path.Combine(_app.Root, "Site") },
                         new[] { node.GetAttribute("host"), node.GetAttribute("port"), node.GetAttribute("sitepath") });
            bool serving = false;
            for (int i = 0; i < 50 && !serving; i++)
            {
                try { using (new TcpClient(http.IP, http.Port)) { serving = true; } }
                catch (SocketException) { System.Threading.Thread.Sleep(100); }
            }
            Assert.True(serving);
        }

        /// <summary>
        /// The deploy HTTP port must fall within 8080 to 8084.
        /// </summary>
        [Fact]
        public void H2_GetDeployHttp_GivesTheServiceIpAndAPortOfTheList()
        {
            var r = _app.Notify("IndyHttp", Notice4IndyHttp.GetDeployHttp);
            var http = (HttpInfo)r.ResultObj;
            Assert.True(r.Result);
            Assert.Equal("127.0.0.1", http.IP);
            Assert.InRange(http.Port, 8080, 8084);
        }

        /// <summary>
        /// Both FTP servers use the user and password "rallaren" and a port from 2121 to 2125. They
        /// differ only in root: exam_data or Deploy.
        /// </summary>
        [Theory]
        [InlineData(Notice4IndyFtp.GetExamDataFtp, "exam_data")]
        [InlineData(Notice4IndyFtp.GetDeployFtp, "Deploy")]
        public void F150002_150003_IndyFtp_GivesTheFtpOnItsRoot(Notice4IndyFtp key, string root)
        {
            var r = _app.Notify("IndyFtp", key);
            var ftp = (FtpInfo)r.ResultObj;
            Assert.True(r.Result);
            Assert.Equal(new object[] { "127.0.0.1", "rallaren", "rallaren", Path.Combine(_app.Root, root) },
                         new object[] { ftp.IP, ftp.UserName, ftp.Password, ftp.Path });
            Assert.InRange(ftp.Port, 2121, 2125);
        }

        /// <summary>
        /// For the current task T2026, the capturer FTP points at Photos/Capturer under the task
        /// folder and creates that folder under exam_data. Another task id is refused with a
        /// message.
        /// </summary>
        [Fact]
        public void C1_GetCapturerFtp_ForTheCurrentTaskOnly()
        {
            var r = _app.Notify("ClientCapturer", ClientCapturerApp.GetCapturerFtp, "T2026");
            Assert.True(r.Result, r.Message);
            string dir = Path.Combine("MC01", "T2026", "Photos", "Capturer");
            AssertSameServer(Ftp(Notice4IndyFtp.GetExamDataFtp), (FtpInfo)r.ResultObj, dir);
            Assert.True(Directory.Exists(Path.Combine(_app.Root, "exam_data", dir)));
            r = _app.Notify("ClientCapturer", ClientCapturerApp.GetCapturerFtp, "T9999");
            Assert.False(r.Result);
            Assert.Equal("非当前任务，获取Ftp信息失败!", r.Message);
        }

        /// <summary>
        /// A wrong TaskId is refused first. After the id is corrected, examinee 20260102 gets
        /// finger, photo and feature values while 20260101 keeps a NULL photo. A null Students list
        /// still succeeds.
        /// </summary>
        [Fact]
        public void C2_SyncCapturerInfo_UpdatesTheListedExaminees()
        {
            var student = new CapturerStudentInfo { ExamineeId = "20260102", BatchNum = 1, Finger = "F2", Photo = "c2.jpg", PhotoFea = "PF2" };
            var info = new CapturerInfo { TaskId = "T9999", Students = new List<CapturerStudentInfo> { student } };
            var r = _app.Notify("ClientCapturer", ClientCapturerApp.SyncCapturerInfo, info);
            Assert.Equal("非当前任务数据，同步失败", r.Message);
            info.TaskId = "T2026";
            Assert.True(_app.Notify("ClientCapturer", ClientCapturerApp.SyncCapturerInfo, info).Result);
            Assert.Equal("F2|c2.jpg|PF2", _app.TaskSql("select FingerFea||'|'||Photo||'|'||PhotoFea from Examinees where ExamineeId='20260102'"));
            Assert.Equal(DBNull.Value, _app.TaskSql("select Photo from Examinees where ExamineeId='20260101'"));
            info.Students = null;
            Assert.True(_app.Notify("ClientCapturer", ClientCapturerApp.SyncCapturerInfo, info).Result);
        }

        /// <summary>A capturer export: a task DB of the given task with one examinee's photo, and Photos/.</summary>
        private string CapturerZip(string taskId, bool withPhoto)
        {
            // A Guid-named folder gives each call its own folder and zip, so repeated calls in one
            // test never collide.
            string dir = Path.Combine(_app.Root, "cap-" + Guid.NewGuid().ToString("N"));
            string db = Path.Combine(dir, "Capturer.db3");
            // Creates the database from Task.sql with the default password, then sets TaskID and
            // room R01 and adds examinee 20260103 with photo c3.jpg.
            SeedTool.CreateDb(db, "Task.sql", ConstVars.DefaultSqlitePassword);
            using (var sql = new SQLiteHelper(db, ConstVars.DefaultSqlitePassword))
            {
                sql.ExecuteNonQuery("update Configuration set Value=? where Key='TaskID'", taskId);
                sql.ExecuteNonQuery("update Configuration set Value='R01' where Key='ExamRoom'");
                sql.ExecuteNonQuery("insert into Examinees(ExamineeId,BatchNum,Photo,PhotoFea,FingerFea) values('20260103',1,'c3.jpg','PF3','F3')");
            }
            Directory.CreateDirectory(Path.Combine(dir, "Photos"));
            // Without the photo, Photos stays empty, and the import reports a missing photo.
            if (withPhoto)
            {
                File.WriteAllText(Path.Combine(dir, "Photos", "c3.jpg"), "capturer photo");
            }
            string zip = dir + ".zip";
            var p = Process.Start(new ProcessStartInfo("7za", "a -tzip \"" + zip + "\" \"" + dir + "/*\"") { RedirectStandardOutput = true });
            // Reading stdout to the end before WaitForExit keeps a full output pipe from blocking
            // the child.
            p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return zip;
        }

        /// <summary>
        /// A valid export copies the photo into the capturer folder and writes the examinee's
        /// finger, photo and feature values. No Temp folder remains afterwards.
        /// </summary>
        [Fact]
        public void C3_ImpCapturerInfo_CopiesPhotosAndUpdatesExaminees()
        {
            var r = _app.Notify("ClientCapturer", ClientCapturerApp.ImpCapturerInfo, CapturerZip("T2026", true));
            Assert.True(r.Result, r.Message);
            Assert.Equal("capturer photo", File.ReadAllText(Path.Combine(_app.Root, "exam_data", "MC01", "T2026", "Photos", "Capturer", "c3.jpg")));
            Assert.Equal("F3|c3.jpg|PF3", _app.TaskSql("select FingerFea||'|'||Photo||'|'||PhotoFea from Examinees where ExamineeId='20260103'"));
            Assert.False(Directory.Exists(Path.Combine(_app.Root, "Temp")));

            // an export whose photo fails its CRC is refused
            string zip = CapturerZip("T2026", true);
            byte[] bytes = File.ReadAllBytes(zip);
            // Searching the archive as ASCII finds the photo's bytes, which must appear literally
            // in the zip. XOR with 1 flips one bit, so the stored CRC no longer matches the data.
            bytes[Encoding.ASCII.GetString(bytes).IndexOf("capturer photo")] ^= 1;
            File.WriteAllBytes(zip, bytes);
            Assert.Equal("导入采集端数据失败", _app.Notify("ClientCapturer", ClientCapturerApp.ImpCapturerInfo, zip).Message);
        }

        /// <summary>
        /// Another task's export or a missing photo is refused with its own message, and Temp is
        /// removed in both cases.
        /// </summary>
        [Theory]
        [InlineData("T9999", true, "非本考场任务采集数据，导入失败!")]
        [InlineData("T2026", false, "考生照片有缺失，导入失败!")]
        public void C3_ImpCapturerInfo_RefusesAnotherTaskOrAMissingPhoto(string taskId, bool withPhoto, string message)
        {
            var r = _app.Notify("ClientCapturer", ClientCapturerApp.ImpCapturerInfo, CapturerZip(taskId, withPhoto));
            Assert.False(r.Result);
            Assert.Equal(message, r.Message);
            Assert.False(Directory.Exists(Path.Combine(_app.Root, "Temp")));
        }

        [Fact]
        public void V1_InitEngine_Succeeds()
        {
            // InitEngine succeeds even though the dongle jobs below fail.
            Assert.True(_app.Notify("EvalEngine", Notice4EvalEngine.InitEngine).Result);
        }

        /// <summary>
        /// Without a dongle, each job returns Result false and a null ResultObj, whatever data it
        /// is given.
        /// </summary>
        [Theory]
        [InlineData(Notice4EvalEngine.CheckHASPPassword, null)]
        [InlineData(Notice4EvalEngine.CheckExist, null)]
        [InlineData(Notice4EvalEngine.InitVerifyData, "verify data")]
        [InlineData(Notice4EvalEngine.VerifyDonglePsw, SeedTool.PaperGroupPassword)]
        [InlineData(Notice4EvalEngine.GetDongleTime, null)]
        [InlineData(Notice4EvalEngine.GetVerifyPassword, null)]
        public void V2_V7_DongleJobs_AreRefusedWithoutTheDongle(Notice4EvalEngine key, string data)
        {
            var r = _app.Notify("EvalEngine", key, data);
            Assert.False(r.Result);
            Assert.Null(r.ResultObj);
        }
    }

    /// <summary>The rules the deploy jobs rest on: the exam-client map, IP and port choice.</summary>
    public class DeployRuleTests
    {
        /// <summary>
        /// Parsing the map gives two entries. Append trims and upper-cases the key and writes it
        /// through, so a fresh helper sees three. WriteAll replaces every entry with the given set.
        /// </summary>
        [Fact]
        public void ExamClientMapHelper_IgnoresCommentsUpperCasesKeysAppendsAndRewrites()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, DeployTests.Map);
            var map = new ExamClientMapHelper(path);
            Assert.Equal(new Dictionary<string, string> { { "00-1B-7B-27-C9-76", "06" }, { "192.168.1.10", "01" } }, map.Mapping);
            map.Append(new[] { " ab-cd-ef-01-02-03 " }, "05");
            Assert.Equal("05", map.Mapping["AB-CD-EF-01-02-03"]);
            Assert.Equal(3, new ExamClientMapHelper(path).Mapping.Count);
            map.WriteAll(new Dictionary<string, string> { { "10.0.0.9", "09" } });
            Assert.Equal(new Dictionary<string, string> { { "10.0.0.9", "09" } }, new ExamClientMapHelper(path).Mapping);
            File.Delete(path);
        }

        /// <summary>
        /// Only four dot-separated parts, each 0 to 255, pass. Too few or too many parts, an
        /// out-of-range part, IPv6, a host name or an empty string fail.
        /// </summary>
        [Theory]
        [InlineData("127.0.0.1", true)]
        [InlineData("192.168.1.255", true)]
        [InlineData("256.1.1.1", false)]
        [InlineData("1.2.3", false)]
        [InlineData("1.2.3.4.5", false)]
        [InlineData("::1", false)]
        [InlineData("localhost", false)]
        [InlineData("", false)]
        public void IpAddressHelper_IsIp_OnlyDottedIPv4(string ip, bool isIp)
        {
            Assert.Equal(isIp, IpAddressHelper.IsIp(ip));
        }

        [Fact]
        public void IpAddressHelper_FindFirstFreePort_SkipsTakenAndBadPorts()
        {
            // The first listener keeps its OS-assigned port busy. The probe gets another free port
            // and stops at once, so that port is released for the check.
            var taken = new TcpListener(IPAddress.Loopback, 0);
            taken.Start();
            var probe = new TcpListener(IPAddress.Any, 0);
            probe.Start();
            string busy = ((IPEndPoint)taken.LocalEndpoint).Port.ToString(), free = ((IPEndPoint)probe.LocalEndpoint).Port.ToString();
            probe.Stop();
            int port;
            // The non-numeric "x" and the busy port are skipped, and the free port is chosen. A
            // list holding only the busy port gives false and port 0.
            Assert.True(IpAddressHelper.FindFirstFreePort(new[] { "x", busy, free }, out port));
            Assert.Equal(free, port.ToString());
            Assert.False(IpAddressHelper.FindFirstFreePort(new[] { busy }, out port));
            Assert.Equal(0, port);
            taken.Stop();
        }

        /// <summary>
        /// Holding 2121, or finding it already taken, pushes FTP to the next free port, which is
        /// computed before the app starts. With EmmServiceIP set to 'localhost', which is not
        /// dotted IPv4, the test expects the first non-loopback address, else 127.0.0.1.
        /// </summary>
        [Fact]
        public void Start_WithoutServiceIp_FirstPortTaken_SetupOnly()
        {
            var taken = new TcpListener(IPAddress.Any, 2121);
            try { taken.Start(); } catch (SocketException) { }
            int next;
            IpAddressHelper.FindFirstFreePort(new[] { "2122", "2123", "2124", "2125" }, out next);
            using (var app = new TestApp(a =>
            {
                a.ExamInfoSql("update Configuration set Value='localhost' where Key='EmmServiceIP'");
                File.WriteAllText(Path.Combine(a.Root, "Deploy", "ExamClient_Setup_3.0.0.exe"), "setup");
            }))
            {
                // The listener is released only after the app has started, so the port choice at
                // startup saw 2121 busy.
                taken.Stop();
                string ip = IpAddressHelper.GetIpAddressList().Find(i => i != "127.0.0.1") ?? "127.0.0.1";
                var ftp = (FtpInfo)app.Notify("IndyFtp", Notice4IndyFtp.GetExamDataFtp).ResultObj;
                Assert.Equal(new object[] { ip, next }, new object[] { ftp.IP, ftp.Port });
                Assert.Equal(ip, ((HttpInfo)app.Notify("IndyHttp", Notice4IndyHttp.GetDeployHttp).ResultObj).IP);
                // With only a 3.0.0 setup file in Deploy, the upgrade info is expected to report
                // 3.0.0 and the setup file name.
                var upgrade = (ClientVersionInfo)app.Notify("Deploy", Notice4Deploy.GetClientUpgradeInfo).ResultObj;
                Assert.Equal(new[] { "3.0.0", "ExamClient_Setup_3.0.0.exe" }, new[] { upgrade.Version, upgrade.ClientFtpInfo.Path });
            }
        }
    }
}
