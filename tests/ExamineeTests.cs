/*
 * Tests the Examinee plugin's login workflow and its other notices by sending notices to a booted
 * TestApp and checking the NoticeResult, rows read back through TaskSql, files on disk and, in one
 * case, transfers over the app's FTP server. ExamineeTests boots a fresh TestApp inside each test,
 * since each one changes login rows, configuration or the exam phase. Its static helpers send
 * notices, build login requests and logins, and write Configuration rows; ExamineeTestsShared
 * reuses them. ExamineeTestsShared runs its tests on one TestApp from a class fixture, so rows one
 * test writes remain for the tests after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Domain.Model;
using RALLAREN.Core.Plugins.Command;
using RALLAREN.Core.Widgets.ZipLibrary;
using UTBase.Core;
using UTBase.Plugins;
using Xunit;

namespace RALLAREN.Tests
{
    /// <summary>Jobs that change the login state, each on a freshly booted program.</summary>
    public class ExamineeTests
    {
        /// <summary>
        /// Every helper below routes through this call to the plugin registered as Examinee.
        /// </summary>
        internal static NoticeResult Examinee(TestApp app, Notice4Examinee key, object data)
        {
            return app.Notify("Examinee", key, data);
        }

        /// <summary>
        /// Builds an ID-based login request; ecpKey defaults to K1, the key the LoginedSet rows
        /// inserted by these tests use for ECP 1.
        /// </summary>
        internal static NoticeResult Request(TestApp app, string id, int ecp, string ecpKey = "K1")
        {
            return Examinee(app, Notice4Examinee.LoginRequest, new LoginRequestParams { LoginType = LoginVerify.ExamineeId, ExamineeID = id, EcpID = ecp, EcpKey = ecpKey });
        }

        /// <summary>
        /// Unlike Request, this sends the full Login notice, which assigns a paper and saves the
        /// login.
        /// </summary>
        internal static NoticeResult Login(TestApp app, string id, int ecp, string ecpKey = "K1")
        {
            return Examinee(app, Notice4Examinee.Login, new LoginParams { ExamineeID = id, EcpID = ecp, EcpKey = ecpKey });
        }

        internal static void Config(TestApp app, string key, string value)
        {
            // insert or replace overwrites an existing key, so a later Config call with the same
            // key switches the setting partway through a test.
            app.TaskSql("insert or replace into Configuration(Key,Value) values(?,?)", key, value);
        }

        internal static string Sql(TestApp app, string sql, params object[] p)
        {
            // Convert.ToString turns the scalar into text, and a null result into an empty string.
            return Convert.ToString(app.TaskSql(sql, p));
        }

        [Fact]
        public void LoginRequest_RefusesByTheRules()
        {
            using (var app = new TestApp())
            {
                // An ID missing from the data and 20260201 get the same not-found message until
                // the walk-in category and BeginExam are set below.
                Assert.Equal("该准考证号不存在", Request(app, "20269999", 1).Message);
                Assert.Equal("该准考证号不存在", Request(app, "20260201", 1).Message);

                // A disabled examinee row gets the moved-to-another-session message instead.
                app.TaskSql("update Examinees set Enabled=0 where ExamineeId='20260102'");
                var r = Request(app, "20260102", 2);
                Assert.False(r.Result);
                Assert.Equal("该准考证号已被更换到其他场次", r.Message);

                // With BindSeatCode on, the ECP must match the seat: ECP 2 is refused for 20260101
                // and ECP 1 accepted.
                Config(app, "BindSeatCode", "1");
                Assert.Equal("该考生未按指定机器号入座", Request(app, "20260101", 2).Message);
                Assert.True(Request(app, "20260101", 1).Result);

                // With a login row already present, a request with the same ECP key is accepted
                // again and a request with another key is refused as already logged in.
                app.TaskSql("insert into LoginedSet(ExamineeId,EcpId,EcpKey) values('20260101','01','K1')");
                Assert.True(Request(app, "20260101", 1, "K1").Result);
                Assert.Equal("该准考证号已经被登录", Request(app, "20260101", 1, "K2").Message);

                // With the registration photo deleted, the request still succeeds but answers an
                // empty photo path.
                File.Delete(Path.Combine(app.Vars.AppDirs.ExamDataPath, "MC01", "T2026", "Photos", "Baoming", "20260103.jpg"));
                Assert.Equal("", ((ExamineeDetail)Request(app, "20260103", 3).ResultObj).PhotoFtpInfo.Path);

                // ExamCategory 1 puts the examinee on hold before BeginExam, yet an unknown ID
                // still gets the not-found message rather than the wait message.
                Config(app, "ExamCategory", "1");
                r = Request(app, "20260201", 1);
                Assert.False(r.Result);
                Assert.Equal("禁止登陆,请等待监考机指令", r.Message);
                Assert.Equal("该准考证号不存在", Request(app, "20269999", 1).Message);
                // After BeginExam the same request answers the examinee's details.
                app.Notify("Phase", Notice4Phase.BeginExam);
                Assert.Equal("20260201", ((ExamineeDetail)Request(app, "20260201", 1).ResultObj).ExamineeInfo.ExamineeId);
                // A disabled row is refused the same way in walk-in mode.
                app.TaskSql("update Examinees set Enabled=0 where ExamineeId='20260202'");
                Assert.Equal("该准考证号已被更换到其他场次", Request(app, "20260202", 1).Message);
            }
        }

        [Fact]
        public void Login_AssignsAndPacksThePaperAndSavesTheLogin()
        {
            using (var app = new TestApp())
            {
                // VerifyPattern 2 makes the login hand out ConstVars.DefaultPassword as the answer
                // password.
                Config(app, "VerifyPattern", "2");
                string oef = app.Vars.AppDirs.GetOefFile("20260102", 1);
                Directory.CreateDirectory(Path.GetDirectoryName(oef));
                // A stale answer package for batch 1 lets the test check what login does with an
                // existing one.
                File.WriteAllText(oef, "old answers");

                // ECP 2 is saved as EcpId '2' in LoginedSet and as seat 02 in the Examinees row.
                var r = Login(app, "20260102", 2);
                var lrd = (LoginResponseDetail)r.ResultObj;
                Assert.True(r.Result, r.Message);
                Assert.Equal("P001", lrd.PaperCode);
                Assert.Equal("B1", lrd.BatchCode);
                Assert.Equal(1, lrd.ExamBatchNum);
                Assert.Equal("T2026", lrd.TaskInfo.TaskId);
                Assert.Equal(ConstVars.DefaultPassword, lrd.AnswerPassWord);
                // These FTP paths are relative to ExamDataPath and built with Path.Combine; the
                // face photo path below is expected in backslash form.
                Assert.Equal(Path.Combine("MC01", "T2026", "Papers", "P001.oee"), lrd.PaperFtpInfo.Path);
                Assert.Equal(Path.Combine("MC01", "T2026", "Answers", "1", "20260102"), lrd.AnswerFtpInfo.Path);
                Assert.Equal(Path.Combine(lrd.AnswerFtpInfo.Path, "cache"), lrd.TempAnswerFtpInfo.Path);
                Assert.Equal(Path.Combine("MC01", "T2026", "Logs"), lrd.LogFtpInfo.Path);
                Assert.Equal(@"MC01\T2026\Photos\Exam\1\20260102", lrd.FacePhotoFtpInfo.Path);
                Assert.Equal("K1", Sql(app, "select EcpKey from LoginedSet where ExamineeId='20260102' and EcpId='2'"));
                Assert.Equal("02|P001", Sql(app, "select SeatCode||'|'||PaperCode from Examinees where ExamineeId='20260102'"));
                // the old answer package is kept (backup copy and moved original)
                Assert.False(File.Exists(oef));
                // The pattern needs at least one character after .oef, so two names made from the
                // original package must sit in its folder.
                Assert.Equal(2, Directory.GetFiles(Path.GetDirectoryName(oef), "20260102.oef?*").Length);

                string dir = Path.Combine(app.Root, "unpacked");
                int code;
                string msg;
                string oee = Path.Combine(app.Vars.AppDirs.ExamDataPath, lrd.PaperFtpInfo.Path);
                // The paper package unpacks with pg2026, the same value VerifyPattern 0 gives as
                // the answer password below.
                Assert.True(new SevenZaHelper("7za").UnCompress(oee, dir, "pg2026", out code, out msg), msg);
                Assert.Contains("Q101", File.ReadAllText(Path.Combine(dir, "P001.xml")));
                Assert.True(File.Exists(Path.Combine(dir, "Q101.wav")));
                Assert.True(File.Exists(Path.Combine(dir, "Q102.wav")));

                Config(app, "VerifyPattern", "0");
                // Under VerifyPattern 0, 20260103 is assigned paper P002 and gets pg2026 as its
                // answer password.
                lrd = (LoginResponseDetail)Login(app, "20260103", 3).ResultObj;
                Assert.Equal("pg2026", lrd.AnswerPassWord);
                Assert.Equal("P002", lrd.PaperCode);

                // no answer password without the dongle: the login fails
                Config(app, "VerifyPattern", "1");
                r = Login(app, "20260101", 1);
                Assert.False(r.Result);
                Assert.Equal("获取答卷包密码失败！", r.Message);
            }
        }

        [Fact]
        public void ExamDataFtp_ServesThePaperAndTakesTheAnswerAsAnExamClientDoes()
        {
            using (var app = new TestApp())
            {
                var lrd = (LoginResponseDetail)Login(app, "20260101", 1).ResultObj;
                // The paper downloaded over FTP must match the file under ExamDataPath byte for
                // byte.
                Assert.Equal(File.ReadAllBytes(Path.Combine(app.Vars.AppDirs.ExamDataPath, lrd.PaperFtpInfo.Path)),
                             TestApp.Ftp(lrd.PaperFtpInfo, lrd.PaperFtpInfo.Path, WebRequestMethods.Ftp.DownloadFile));
                string dir = "";
                // Creates each '/'-separated level of the answer path in turn and ignores the
                // WebException raised for a level that already exists.
                foreach (string part in lrd.AnswerFtpInfo.Path.Split('/'))
                {
                    dir += part + "/";
                    try { TestApp.Ftp(lrd.AnswerFtpInfo, dir, WebRequestMethods.Ftp.MakeDirectory); } catch (WebException) { }
                }
                // The upload is ASCII "123456789", whose CRC-32 is CBF43926, so VerifyAnswer
                // passes only if it reads the file from where the FTP upload put it.
                TestApp.Ftp(lrd.AnswerFtpInfo, dir + "20260101.oef", WebRequestMethods.Ftp.UploadFile, Encoding.ASCII.GetBytes("123456789"));
                Assert.True((bool)Examinee(app, Notice4Examinee.VerifyAnswer, new Dictionary<string, string>
                    { { "TaskID", "T2026" }, { "BatchNum", "1" }, { "ExamineeID", "20260101" }, { "CrcCode", "CBF43926" } }).ResultObj);
            }
        }

        [Fact]
        public void Login_WalkInExamineeIsMovedToTheCurrentBatch()
        {
            using (var app = new TestApp())
            {
                // Walk-in mode after BeginExam; 20260201 then logs in from ECP 5.
                Config(app, "ExamCategory", "1");
                app.Notify("Phase", Notice4Phase.BeginExam);
                var r = Login(app, "20260201", 5);
                Assert.True(r.Result, r.Message);
                // Ordered by batch, the batch-1 row is enabled and the other disabled, so the
                // login moved the examinee into batch 1 and seated it at 05.
                Assert.Equal("1|0", Sql(app, "select group_concat(Enabled,'|') from (select Enabled from Examinees where ExamineeId='20260201' order by BatchNum)"));
                Assert.Equal("05", Sql(app, "select SeatCode from Examinees where ExamineeId='20260201' and BatchNum=1"));
                var handle = app.Core.FindPlugin("Command");
                // The Command plugin is reached through PluginHandle's non-public Plugin property
                // to read the commands it sent.
                var cmd = (CommandManagement)typeof(PluginHandle).GetProperty("Plugin", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(handle);
                var sent = cmd.SentCommands.Single(c => c.Name == "LooseLogin");
                // The LooseLogin command's JSON data carries the examinee with its new batch, 1.
                Assert.Equal(1, JsonConvert.DeserializeObject<ExamineeInfo>(sent.Data).BatchNum);
            }
        }

        [Fact]
        public void GetCurBatchExamineeList_LoadsTheFingerListForFingerprintLogin()
        {
            using (var app = new TestApp())
            {
                // LoginVerify 3 with a finger template of FP-<id> for every examinee.
                Config(app, "LoginVerify", "3");
                app.TaskSql("update Examinees set FingerFea='FP-'||ExamineeId");
                app.TaskSql("update Examinees set CardId='C20260102' where ExamineeId='20260102'");
                // The batch-1 list is loaded before any finger request is made.
                Assert.True(Examinee(app, Notice4Examinee.GetCurBatchExamineeList, new Dictionary<string, string> { { "ExamBatchNum", "1" } }).Result);
                var r = Examinee(app, Notice4Examinee.LoginRequest, new LoginRequestParams { LoginType = LoginVerify.FingerFea, FingerFea = "FP-20260102", EcpID = 2, EcpKey = "K2" });
                Assert.Equal("20260102", ((ExamineeDetail)r.ResultObj).ExamineeInfo.ExamineeId);
                var batch2 = new LoginRequestParams { LoginType = LoginVerify.FingerFea, FingerFea = "FP-20260201", EcpID = 2, EcpKey = "K2" };
                // FP-20260201 finds no one while the list holds only batch 1.
                Assert.False(Examinee(app, Notice4Examinee.LoginRequest, batch2).Result);
                // walk-in: the list holds every batch
                Config(app, "ExamCategory", "1");
                app.Notify("Phase", Notice4Phase.BeginExam);
                Assert.True(Examinee(app, Notice4Examinee.GetCurBatchExamineeList, new Dictionary<string, string> { { "ExamBatchNum", "1" } }).Result);
                Assert.Equal("20260201", ((ExamineeDetail)Examinee(app, Notice4Examinee.LoginRequest, batch2).ResultObj).ExamineeInfo.ExamineeId);
                // moved to the current batch by its login, it keeps its finger template
                Assert.True(Login(app, "20260201", 2, "K2").Result);
                Assert.True(Examinee(app, Notice4Examinee.GetCurBatchExamineeList, new Dictionary<string, string> { { "ExamBatchNum", "1" } }).Result);
                // The matched entry reports batch 1, the batch the login moved it into.
                Assert.Equal(1, ((ExamineeDetail)Examinee(app, Notice4Examinee.LoginRequest, batch2).ResultObj).ExamineeInfo.BatchNum);
            }
        }

        [Fact]
        public void GetCurBatchExamineeList_LoadsTheFaceListForFaceLogin()
        {
            using (var app = new TestApp())
            {
                // LoginVerify 2 with card IDs and two stored face features.
                Config(app, "LoginVerify", "2");
                app.TaskSql("update Examinees set CardId='C'||ExamineeId");
                // The features repeat i mod 7 and i mod 2 over 128 values and are stored as
                // pipe-joined text.
                float[] face1 = Enumerable.Range(0, 128).Select(i => (float)(i % 7)).ToArray();
                float[] face2 = Enumerable.Range(0, 128).Select(i => (float)(i % 2)).ToArray();
                app.TaskSql("update Examinees set PhotoFea=? where ExamineeId='20260101'", string.Join("|", face1));
                app.TaskSql("update Examinees set PhotoFea=? where ExamineeId='20260102'", string.Join("|", face2));
                Assert.True(Examinee(app, Notice4Examinee.GetCurBatchExamineeList, new Dictionary<string, string> { { "ExamBatchNum", "1" } }).Result);
                // Sending face2 exactly as stored matches 20260102.
                var r = Examinee(app, Notice4Examinee.LoginRequest, new LoginRequestParams { LoginType = LoginVerify.FaceFea, FaceFea = face2, EcpID = 2, EcpKey = "K2" });
                Assert.Equal("20260102", ((ExamineeDetail)r.ResultObj).ExamineeInfo.ExamineeId);
                // Half +1 and half -1, a feature expected to match neither stored one, so the
                // comparison is refused.
                float[] other = Enumerable.Range(0, 128).Select(i => i < 64 ? 1f : -1f).ToArray();
                r = Examinee(app, Notice4Examinee.LoginRequest, new LoginRequestParams { LoginType = LoginVerify.FaceFea, FaceFea = other, EcpID = 2, EcpKey = "K2" });
                Assert.Equal("人脸特征对比未通过", r.Message);
            }
        }
        [Fact]
        public void Login_RandomArrival_AfterBeginWithTheDefaultAnswerPassword()
        {
            using (var app = new TestApp())
            {
                // ExamPattern lives in the static ConstVars.AppSettings, so it is set back to
                // Official in finally for the tests after this one.
                ConstVars.AppSettings.ExamPattern = ExamPattern.Randpattern;
                try
                {
                    Config(app, "VerifyPattern", "0");
                    // Before BeginExam the login is refused with the wait message.
                    Assert.Equal("禁止登陆,请等待监考机指令", Login(app, "20260101", 1).Message);
                    app.Notify("Phase", Notice4Phase.BeginExam);
                    var lrd = (LoginResponseDetail)Login(app, "20260101", 1).ResultObj;
                    Assert.Equal(ConstVars.DefaultPassword, lrd.AnswerPassWord);
                    // The login fills Reserve3 of the examinee's batch-1 row.
                    Assert.NotEqual("", Sql(app, "select Reserve3 from Examinees where ExamineeId='20260101' and BatchNum=1"));
                }
                finally
                {
                    ConstVars.AppSettings.ExamPattern = ExamPattern.Official;
                }
            }
        }

        [Fact]
        public void Logout_ClearsTheLoginRowAndSeat()
        {
            using (var app = new TestApp())
            {
                Assert.True(Login(app, "20260101", 1).Result);
                // Logout takes the bare examinee ID as its data.
                Assert.True(Examinee(app, Notice4Examinee.Logout, "20260101").Result);
                Assert.Equal("0", Sql(app, "select count(*) from LoginedSet"));
                // Logout deletes the login row and resets the seat to 00 and the paper code to
                // empty.
                Assert.Equal("00|", Sql(app, "select SeatCode||'|'||PaperCode from Examinees where ExamineeId='20260101'"));
            }
        }

        [Fact]
        public void ClearLogin_EmptiesTheLoginSet()
        {
            using (var app = new TestApp())
            {
                app.TaskSql("insert into LoginedSet(ExamineeId,EcpId,EcpKey) values('20260101','01','K1'),('20260102','02','K2')");
                // ClearLogin removes every row, here the two just inserted.
                Assert.True(Examinee(app, Notice4Examinee.ClearLogin, null).Result);
                Assert.Equal("0", Sql(app, "select count(*) from LoginedSet"));
            }
        }

        [Fact]
        public void ResumeExam_FreesTheLoginAndTheNextLoginResumesThePaper()
        {
            using (var app = new TestApp())
            {
                app.TaskSql("insert into LoginedSet(ExamineeId,EcpId,EcpKey) values('20260101','01','K1')");
                var info = new ExamineeInfo { ExamineeId = "20260101", BatchNum = 1, SeatCode = "1", ExamState = 2, ResultFlag = 6, PaperCode = "P002", Enabled = true, IsResumeExam = 1 };
                // ResumeExam takes a list of ExamineeInfo and frees each one's login row.
                Assert.True(Examinee(app, Notice4Examinee.ResumeExam, new List<ExamineeInfo> { info }).Result);
                Assert.Equal("0", Sql(app, "select count(*) from LoginedSet"));
                // ResultFlag 6 and paper P002 come from the info, and Reserve3 becomes 1.
                Assert.Equal("6|P002|1", Sql(app, "select ResultFlag||'|'||PaperCode||'|'||Reserve3 from Examinees where ExamineeId='20260101'"));

                app.Notify("Phase", Notice4Phase.BeginExam);
                // The next login, from another ECP and key, now succeeds because the old row is
                // gone.
                var lrd = (LoginResponseDetail)Login(app, "20260101", 2, "K2").ResultObj;
                Assert.True(lrd.ResumeExam);
                Assert.Equal("P002", lrd.PaperCode);
                // The resumed login keeps paper P002 and names the answer package 20260101.oef.
                Assert.Equal("20260101.oef", lrd.AnswerZip);
            }
        }
    }

    /// <summary>Jobs that leave the login state alone, on one program (AppDirectory.RootPath is static:
    /// no other TestApp may boot while this class runs).</summary>
    public class ExamineeTestsShared : IClassFixture<ExamineeTestsShared.Shared>
    {
        /// <summary>
        /// Boots the one TestApp for every test in the class and disposes it afterwards.
        /// </summary>
        public class Shared : IDisposable
        {
            public TestApp App = new TestApp();
            public void Dispose() { App.Dispose(); }
        }

        private readonly TestApp _app;

        public ExamineeTestsShared(Shared shared)
        {
            _app = shared.App;
        }

        private NoticeResult Examinee(Notice4Examinee key, object data)
        {
            return _app.Notify("Examinee", key, data);
        }

        [Fact]
        public void LoginRequest_ById_AnswersTheExamineeWithPhotoAndPhotoConfig()
        {
            // Reuses the static request helper, with ECP 1 and key K1.
            var detail = (ExamineeDetail)ExamineeTests.Request(_app, "20260101", 1).ResultObj;
            Assert.Equal("张一", detail.ExamineeInfo.ExamineeName);
            Assert.Equal("127.0.0.1", detail.PhotoFtpInfo.IP);
            Assert.Equal(Path.Combine("MC01", "T2026", "Photos", "Baoming", "20260101.jpg"), detail.PhotoFtpInfo.Path);
            Assert.Equal("V01", detail.PhotoConfigInfo.VenueCode);
            Assert.Equal("R01", detail.PhotoConfigInfo.ExamRoomId);
            // The photo config answers the venue, room and batch as text.
            Assert.Equal("1", detail.PhotoConfigInfo.BatchNum);
        }

        [Fact]
        public void VerifyAnswer_ComparesTheCrcOfTheAnswerPackage()
        {
            string oef = _app.Vars.AppDirs.GetOefFile("20260101", 1);
            Directory.CreateDirectory(Path.GetDirectoryName(oef));
            // The file holds ASCII "123456789", whose CRC-32 is CBF43926.
            File.WriteAllText(oef, "123456789");
            Func<string, int, bool> verify = (crc, batch) => (bool)Examinee(Notice4Examinee.VerifyAnswer, new Dictionary<string, string>
                { { "TaskID", "T2026" }, { "BatchNum", batch.ToString() }, { "ExamineeID", "20260101" }, { "CrcCode", crc } }).ResultObj;
            Assert.True(verify("CBF43926", 1));
            // A CRC one digit off fails.
            Assert.False(verify("CBF43927", 1));
            // The right CRC fails for batch 2, because the file sits at the batch-1 package path.
            Assert.False(verify("CBF43926", 2));
        }

        [Fact]
        public void GetCausationList_ReadsTheCausationXml()
        {
            // ResultObj is a JSON string of name/value dictionaries.
            var list = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>((string)Examinee(Notice4Examinee.GetCausationList, null).ResultObj);
            Assert.Equal(new[] { "考生作弊", "考生缺考", "设备故障" }, list.Select(c => c["Name"]));
        }

        [Fact]
        public void SaveClientBehavior_WritesAClientBehaviorRow()
        {
            // The behavior goes in as JSON text, and the row is then found by its name.
            string json = JsonConvert.SerializeObject(new ClientBehaviorInfo { BehaviorTime = "2026-01-01 08:00:00", BehaviorName = "点击开始", BehaviorMemo = "ecp 07" });
            Assert.True(Examinee(Notice4Examinee.SaveClientBehavior, json).Result);
            Assert.Equal("2026-01-01 08:00:00|ecp 07", Convert.ToString(_app.TaskSql("select BehaviorTime||'|'||BehaviorMemo from ClientBehavior where BehaviorName='点击开始'")));
        }

        [Fact]
        public void RestoreFlow_AnswersTheExamineeWithItsLoginSeat()
        {
            _app.TaskSql("insert into LoginedSet(ExamineeId,EcpId,EcpKey) values('20260103','07','K7')");
            var info = (ClientRestoreInfo)Examinee(Notice4Examinee.RestoreFlow, new Dictionary<string, string> { { "ExamineeID", "20260103" } }).ResultObj;
            Assert.Equal("张三", info.Examinee.ExamineeName);
            // The answered seat code is the EcpId of the LoginedSet row inserted above.
            Assert.Equal("07", info.Examinee.SeatCode);
            Assert.Equal("127.0.0.1", info.Ftp.IP);
            // 20260201 gets the failure message instead of restore info.
            Assert.Equal("获取考生信息失败!", Examinee(Notice4Examinee.RestoreFlow, new Dictionary<string, string> { { "ExamineeID", "20260201" } }).Message);
        }

        [Fact]
        public void ChangeArrangeCode_SavesTheNewSeat()
        {
            Assert.True(Examinee(Notice4Examinee.ChangeArrangeCode, new SeatChangeInfo { ExamineeId = "20260102", BatchNum = 1, NewSeatCode = "09" }).Result);
            // The new seat is written to ArrangedCode.
            Assert.Equal("09", Convert.ToString(_app.TaskSql("select ArrangedCode from Examinees where ExamineeId='20260102'")));
        }

        [Fact]
        public void GetCurBatchRetakedStudents_ListsTheLoggedInRetakes()
        {
            // Both examinees are disabled with ResultFlag 2, but only 20260202 has a login row, so
            // only it is listed for batch 2.
            _app.TaskSql("update Examinees set Enabled=0, ResultFlag=2 where ExamineeId in ('20260201','20260202')");
            _app.TaskSql("insert into LoginedSet(ExamineeId,EcpId,EcpKey) values('20260202','02','K2')");
            var list = (List<ExamineeInfo>)Examinee(Notice4Examinee.GetCurBatchRetakedStudents, 2).ResultObj;
            Assert.Equal("20260202", Assert.Single(list).ExamineeId);
        }

        [Fact]
        public void GetSuspendStuList_ListsTheSuspendedExaminees()
        {
            // ResultFlag 5 with ExamState 2 on one examinee, which must be the single one listed.
            _app.TaskSql("update Examinees set ResultFlag=5, ExamState=2 where ExamineeId='20260201'");
            var list = (List<ExamineeInfo>)Examinee(Notice4Examinee.GetSuspendStuList, null).ResultObj;
            Assert.Equal("20260201", Assert.Single(list).ExamineeId);
        }
    }
}
