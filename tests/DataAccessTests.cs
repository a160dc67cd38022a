/*
 * Tests the task, exam-info and resource DAO utilities and the Locales utility as the shared
 * TestApp registers them, plus SQLiteHelper transactions on a throwaway file. Each test reaches a
 * utility by its registered name, sets up rows with Batch, ReportBatch or raw SQL through TaskSql,
 * then reads the result back through the DAO or through S and Col. Rows from the seeded databases
 * (batches 1 and 2, room R01, SeedTool's task and paper group) are shared by all tests. So each
 * test uses its own batch number and examinee IDs built from it, and tests that move the current
 * task, batch, service IP or locale file put them back in finally or at their end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Domain.Contracts;
using RALLAREN.Core.Domain.Model;
using RALLAREN.Core.Domain.Model.ExamInfo;
using RALLAREN.Core.Domain.Model.Resource;
using RALLAREN.Core.Domain.Model.Task;
using RALLAREN.Core.Utilities.DataAccess;
using RALLAREN.Tools.Seed;
using Xunit;

namespace RALLAREN.Tests
{
    /// <summary>The DAO and locale utilities as the program registers them, on the DBs made from the shipped schema.
    /// Tests share one app: each works on its own batch numbers and examinee IDs.</summary>
    public class DataAccessTests : IClassFixture<DataAccessTests.Shared>
    {
        /// <summary>The app the tests share (a class fixture needs a single constructor).</summary>
        public sealed class Shared : IDisposable
        {
            /// <summary>
            /// Booted once for the whole class and disposed after its last test, so every test
            /// below sees the rows the earlier ones left.
            /// </summary>
            public readonly TestApp App = new TestApp();

            public void Dispose()
            {
                App.Dispose();
            }
        }

        private readonly TestApp app;

        public DataAccessTests(Shared shared)
        {
            app = shared.App;
        }

        /// <summary>
        /// Looked up by registered name on each access rather than cached.
        /// </summary>
        private ITaskBiz Task { get { return app.Utility<ITaskBiz>("TaskDAO"); } }

        private IExamInfoBiz ExamInfo { get { return app.Utility<IExamInfoBiz>("ExamInfoDAO"); } }

        /// <summary>
        /// Every examinee gets CardId equal to its ID, the name "N" plus the ID and the class "C"
        /// plus the batch number. The batch uses the seeded paper group. The whole batch is written
        /// by one InsertExambatch call.
        /// </summary>
        private void Batch(int num, params string[] ids)
        {
            var batch = new ExamBatchInfo { BatchNum = num, BatchName = "第" + num + "场", PaperGroupID = SeedTool.PaperGroupCode };
            foreach (string id in ids)
            {
                batch.Examinees.Add(new ExamineeInfo { ExamineeId = id, CardId = id, ExamineeName = "N" + id, Gender = "男", ClassName = "C" + num, BatchNum = num });
            }
            Task.InsertExambatch(batch);
        }

        /// <summary>
        /// Returns the scalar as text, so numbers compare as strings; Convert.ToString turns a null
        /// result into an empty string.
        /// </summary>
        private string S(string sql, params object[] p)
        {
            return Convert.ToString(app.TaskSql(sql, p));
        }

        /// <summary>
        /// The column name is spliced into the SQL text while ID and batch go in as parameters, so
        /// only fixed column names from these tests belong here.
        /// </summary>
        private string Col(string column, string id, int batch)
        {
            return S("select " + column + " from Examinees where ExamineeId=? and BatchNum=?", id, batch);
        }

        /// <summary>
        /// FlowState is always 3, FlagMessage is "m" plus the state, and Enabled defaults to 1.
        /// </summary>
        private static ChangeExamineeResultFlagInfo Flag(string id, int batch, int state, ResultFlag flag, int enabled = 1, string crc = null)
        {
            return new ChangeExamineeResultFlagInfo { ExamineeID = id, BatchNum = batch, ExamState = state, Flag = flag, FlagMessage = "m" + state, Enabled = enabled, FlowState = 3, CrcCode = crc };
        }

        [Fact]
        public void Transaction_CommitsEveryStatementOrNone()
        {
            // A fresh GUID name so runs never meet an old file; the finally deletes it even when
            // an assertion fails.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db3");
            try
            {
                using (var db = new SQLiteHelper(file, ConstVars.DefaultSqlitePassword))
                {
                    db.ExecuteNonQuery("create table T (K TEXT PRIMARY KEY, V INTEGER)");
                    // One statement with two parameter sets runs once per set, inserting (a,1) and
                    // (b,2). The ExecuteScalar step leaves its result in Tag: 1 + 2 = 3, typed
                    // long because SQLite sums integers as 64-bit.
                    var insert = new TransactionSQL("insert into T values(?,?)");
                    insert.AppendParams("a", 1);
                    insert.AppendParams("b", 2);
                    var sum = new TransactionSQL("select sum(V) from T", TransactionAction.ExecuteScalar);
                    db.ExecuteTransaction(insert, sum);
                    Assert.Equal(3L, sum.Tag);

                    // The third statement repeats primary key a and fails, so nothing of the
                    // transaction is kept. Had the update and the insert of c stayed, the sum
                    // would be 10 + 2 + 3 = 15 with three rows; the checks expect 3 and 2.
                    var update = new TransactionSQL("update T set V=10 where K='a'");
                    var more = new TransactionSQL("insert into T values(?,?)");
                    more.AppendParams("c", 3);
                    var duplicate = new TransactionSQL("insert into T values(?,?)");
                    duplicate.AppendParams("a", 4);
                    Assert.ThrowsAny<Exception>(() => db.ExecuteTransaction(update, more, duplicate));
                    Assert.Equal(3L, db.ExecuteScalar("select sum(V) from T"));
                    Assert.Equal(2L, db.ExecuteScalar("select count(*) from T"));
                }
                // The first 15 bytes differ from the header every unencrypted SQLite file starts
                // with, so the helper writes the file encoded with the password.
                Assert.NotEqual("SQLite format 3", Encoding.ASCII.GetString(File.ReadAllBytes(file), 0, 15));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void L1_Strings()
        {
            var locales = app.Utility<ILocalesResource>("Locales");
            string value;
            Dictionary<string, string> strings;
            // A missing key gives false and a null value, while a prefix with no entries ("Other")
            // still gives true with an empty dictionary. The list call without a prefix returns
            // every string, two in the shipped data.
            Assert.True(locales.GetString("Core.Title", out value));
            Assert.Equal("RALLAREN 监考机", value);
            Assert.False(locales.GetString("No.Such.Key", out value));
            Assert.Null(value);
            Assert.True(locales.GetStringList("Core", out strings));
            Assert.Equal("退出", strings["Core.Exit"]);
            Assert.True(locales.GetStringList("Other", out strings));
            Assert.Empty(strings);
            Assert.True(locales.GetStringList(out strings));
            Assert.Equal(2, strings.Count);

            // Overwriting the database with plain text makes the next lookup fail with false
            // instead of throwing or returning an earlier result. The original bytes go back in
            // finally so other tests still find the strings.
            string file = Path.Combine(app.Root, "Data", "Locales.db3");
            byte[] keep = File.ReadAllBytes(file);
            File.WriteAllText(file, "this file is not a locale database at all");
            try
            {
                Assert.False(locales.GetString("Core.Title", out value));
            }
            finally
            {
                File.WriteAllBytes(file, keep);
            }
        }

        [Fact]
        public void L2_Objects()
        {
            var locales = app.Utility<ILocalesResource>("Locales");
            byte[] bytes;
            Dictionary<string, byte[]> objects;
            // Objects follow the same rules as strings: found by key, grouped by prefix, an empty
            // group still true, and exactly one object in the shipped data.
            Assert.True(locales.GetObject("Core.Logo", out bytes));
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, bytes);
            Assert.True(locales.GetObjectList("Core", out objects));
            Assert.Equal(bytes, objects["Core.Logo"]);
            Assert.True(locales.GetObjectList("Other", out objects));
            Assert.Empty(objects);
            Assert.True(locales.GetObjectList(out objects));
            Assert.Single(objects);
            Assert.False(locales.GetObject("No.Such.Key", out bytes));
        }

        [Fact]
        public void D1_Tasks()
        {
            var examInfo = ExamInfo;
            Assert.Contains(examInfo.GetTaskList(), t => t.TaskId == SeedTool.TaskId);
            // GetTaskById exists on ExamInfoDAO but not on IExamInfoBiz, hence the cast; it
            // returns a sequence that holds one task for this ID.
            examInfo.InsertTaskRecord(new TaskInfo { ManagerCenterId = "MC02", TaskId = "T0001", TaskName = "任务一", ExamMachineCount = 5, ExamineeCount = 9, Type = TaskType.User });
            TaskInfo task = examInfo.GetTaskByName("任务一");
            Assert.Equal("T0001", task.TaskId);
            Assert.Equal(9, task.ExamineeCount);
            Assert.Null(examInfo.GetTaskByName("无此任务"));
            Assert.Equal("MC02", ((ExamInfoDAO)examInfo).GetTaskById("T0001").Single().ManagerCenterId);
            Assert.Contains(examInfo.GetTaskList(), t => t.TaskId == "T0001");

            // The task made current reads back with Status 2; the finally makes the seeded task
            // current again, since the other tests depend on it.
            examInfo.SetCurrentTask("T0001");
            try
            {
                task = examInfo.GetCurrentTask();
                Assert.Equal("T0001", task.TaskId);
                Assert.Equal(2, task.Status);
            }
            finally
            {
                examInfo.SetCurrentTask(SeedTool.TaskId);
            }
        }

        [Fact]
        public void D2_Config()
        {
            var examInfo = ExamInfo;
            Assert.Equal("127.0.0.1", examInfo.GetServiceIP());
            examInfo.SetServiceIP("10.1.2.3");
            Assert.Equal("10.1.2.3", examInfo.GetServiceIP());
            examInfo.SetServiceIP("127.0.0.1");
            Assert.Equal(SeedTool.TaskId, examInfo.GetConfigByKey("TaskId"));

            // The key is absent before the first call. That call, with false, creates the key, and
            // the call with true overwrites its value. This test therefore expects to run once per
            // app.
            Assert.False(examInfo.ContainConfigKey("EnvironServiceAddress"));
            examInfo.UpsertEnvironAddress(false, "http://a");
            Assert.True(examInfo.ContainConfigKey("EnvironServiceAddress"));
            examInfo.UpsertEnvironAddress(true, "http://b");
            Assert.Equal("http://b", examInfo.GetConfigByKey("EnvironServiceAddress"));
        }

        [Fact]
        public void D3_Batches()
        {
            var task = Task;
            // Batch 30 gets two examinees through Batch and two more by raw SQL, one disabled and
            // one not activated. ExamineeCount for 30 is 2, so only examinees both enabled and
            // activated are counted; the seeded batches 1 and 2 count 3 and 2.
            Batch(30, "3001", "3002");
            app.TaskSql("insert into Examinees(ExamineeId,BatchNum,Enabled,Activated) values('3003',30,0,1),('3004',30,1,0)");
            List<ExamBatchInfo> batches = task.GetTaskBatchList();
            Assert.Equal(new[] { 3, 2, 2 }, new[] { 1, 2, 30 }.Select(n => batches.Single(b => b.BatchNum == n).ExamineeCount));
            // Both calls return the number plus one, even 1000, which no batch uses.
            Assert.Equal(2, task.GetNextTaskBatchNum(1));
            Assert.Equal(1001, task.GetNextTaskBatchNum(1000));
            task.SetBatchPaper(30, "PG30", "pw30");
            task.SetBatchState(30, 2);
            task.SetBeginExamTime(30, "2026-06-01 09:00:00");
            ExamBatchInfo batch = task.GetTaskBatch(30);
            Assert.Equal(2, batch.ExamineeCount);
            Assert.Equal("第30场", batch.BatchName);
            Assert.Equal("PG30", batch.PaperGroupID);
            Assert.Equal("pw30", batch.PaperGroupPwd);
            Assert.Equal(2, batch.BatchState);
            // An unknown batch gives null from GetTaskBatch but an empty string from
            // GetBeginExamTime.
            Assert.Null(task.GetTaskBatch(999));
            batch = task.GetTaskBatchInfo(30);
            Assert.Equal("pw30", batch.PaperGroupPwd);
            Assert.Equal(2, batch.BatchState);
            Assert.Equal("2026-06-01 09:00:00", task.GetBeginExamTime(30));
            Assert.Equal("", task.GetBeginExamTime(999));

            // With 2 passed, batch 1 ends with state 3 and batch 2 with state 0.
            task.DisabledBeforeBatchState(2);
            Assert.Equal(3, task.GetTaskBatch(1).BatchState);
            Assert.Equal(0, task.GetTaskBatch(2).BatchState);

            // SetCurrentBatch is stored as the task config key ExamBatchNum; batch 1 is made
            // current again at the end.
            task.SetCurrentBatch(2);
            Assert.Equal("2", task.GetTaskConfig("ExamBatchNum"));
            task.SetCurrentBatch(1);
        }

        [Fact]
        public void D4_TaskConfig()
        {
            var task = Task;
            Assert.Equal("R01", task.GetTaskConfig("ExamRoomId"));
            // An unknown key gives an empty string, not null. The dictionary form holds the seeded
            // task ID under "TaskID" next to the value just set.
            Assert.Equal("", task.GetTaskConfig("NoSuchKey"));
            task.SetTaskConfig(new Dictionary<string, string> { { "VenueCode", "V09" } });
            Dictionary<string, string> all = task.GetTaskConfig();
            Assert.Equal("V09", all["VenueCode"]);
            Assert.Equal(SeedTool.TaskId, all["TaskID"]);
        }

        [Fact]
        public void D5_ExamineeQueries()
        {
            var task = Task;
            Batch(50, "5001", "5002", "5003", "5004");
            // Setup: 5001 has a paper, auth status 1, face features "0.5|0.25" and finger data.
            // 5002 is disabled with ResultFlag 2 and logged in. 5003 has ResultFlag 5 and
            // ExamState 2, and 5004 keeps its defaults.
            app.TaskSql("update Examinees set PaperCode='P001', AuthStatus=1, PhotoFea='0.5|0.25', FingerFea='FP' where ExamineeId='5001'");
            app.TaskSql("update Examinees set Enabled=0, ResultFlag=2 where ExamineeId='5002'");
            app.TaskSql("update Examinees set ResultFlag=5, ExamState=2 where ExamineeId='5003'");
            task.AddLoginedSet("5002", "52", "K52");

            Assert.Equal("N5001", task.FindExaminee(50, "5001").ExamineeName);
            // Lookups are scoped to the batch: 5001 is not found in batch 1. FindLooseExaminee
            // finds 5004 but not 5003, the one with ResultFlag 5 and ExamState 2.
            Assert.Null(task.FindExaminee(1, "5001"));
            Assert.Equal("5004", task.FindExamineeForLogin(50, "5004").ExamineeId);
            Assert.NotNull(task.FindLooseExaminee("5004"));
            Assert.Null(task.FindLooseExaminee("5003"));
            Assert.Single(task.FindExaminees("5001"));

            // The unfiltered list keeps disabled 5002 and comes in ID order. The last argument 1
            // narrows it to three, and the name, state and flag filters "N5003", 2 and 5 match
            // exactly 5003.
            Assert.Equal(new[] { "5001", "5002", "5003", "5004" }, task.GetAllExaminee(50).Select(e => e.ExamineeId));
            Assert.Equal(4, task.GetBatchExamineeCount(50));
            Assert.Equal(3, task.GetAllExaminee(null, 50, null, null, 1).Count);
            Assert.Equal(3, task.GetExamineeCount(null, 50, null, null, 1));
            Assert.Equal(1, task.GetExamineeCount("N5003", 50, 2, 5, null));
            Assert.Contains("C50", task.GetClassNameCategroy());

            // Only 5001 has a PaperCode, and the table for the two IDs holds that single row.
            Assert.Equal("P001", task.GetExamineeAllPaper(new List<string> { "5001", "5002" }).Rows.Cast<System.Data.DataRow>().Single()["PaperCode"]);
            Assert.Equal("5001", task.GetExamineeListByAuthStatus(50, 1).Single().ExamineeId);
            // AddLoginedSet made 5002 the only logged-in examinee, leaving the other three of
            // batch 50.
            Assert.Equal("5002", task.GetLoginedExaminees(50).Single().ExamineeId);
            Assert.Equal(3, task.GetNoLoginExaminees(50).Count);
            // The stored text "0.5|0.25" is split on '|' into floats, and only 5001 has features.
            Assert.Equal(new[] { 0.5f, 0.25f }, task.GetCurBatchExamineeFaceFeaList(50).Single().FaceFea);
            Assert.Equal("FP", task.GetCurBatchExamineeFingerFeaList(50).Single().FingerFea);
            // GetSuspendExaminee takes no batch and includes 5003; GetCurBatchRetakedStudents
            // returns 5002, the disabled examinee with ResultFlag 2.
            Assert.Contains(task.GetSuspendExaminee(), e => e.ExamineeId == "5003");
            Assert.Equal("5002", task.GetCurBatchRetakedStudents(50).Single().ExamineeId);
            // Removes this test's login entry so the shared login set is as before.
            task.DeleteLoginedSet("5002");
        }

        [Fact]
        public void D5_ExamineeListIsPagedBySizeAndIndex()
        {
            var task = Task;
            Batch(51, "5101", "5102", "5103", "5104", "5105");
            // Five examinees at page size 2 give ceil(5 / 2) = 3 pages. Page index 1 holds 5101
            // and 5102, page 3 holds only 5105, and size 5 gives a single page. Filtering by ID
            // alone searches every batch.
            PagingDataInfo<ExamineeInfo> page = task.GetExamineeList(null, null, 51, null, null, null, 2, 1);
            Assert.Equal(new[] { "5101", "5102" }, page.Rows.Select(e => e.ExamineeId));
            Assert.Equal(5, page.RowCount);
            Assert.Equal(3, page.PageCount);
            page = task.GetExamineeList(null, null, 51, null, null, null, 2, 3);
            Assert.Equal("5105", page.Rows.Single().ExamineeId);
            page = task.GetExamineeList(null, null, 51, null, null, null, 5, 1);
            Assert.Equal(5, page.Rows.Count);
            Assert.Equal(1, page.PageCount);
            page = task.GetExamineeList("5103", null, null, null, null, null, 2, 1);
            Assert.Equal("男", page.Rows.Single().Gender);
            Assert.Equal(1, page.PageCount);
        }

        [Fact]
        public void D6_ResultAndCheckFlags()
        {
            var task = Task;
            Batch(60, "6001", "6002", "6003", "6004");
            // An empty list changes nothing: 6001 keeps ExamState 0.
            task.ChangeExamineeResultFlag(new List<ChangeExamineeResultFlagInfo>());
            Assert.Equal("0", Col("ExamState", "6001", 60));
            // ResultFlag.Normal is stored as 4. 6001, with state 1, ends with FlowState 0 though
            // Flag passes 3, while 6002, with state 2, keeps FlowState 3 and its CRC code.
            task.ChangeExamineeResultFlag(new List<ChangeExamineeResultFlagInfo> { Flag("6001", 60, 1, ResultFlag.Normal), Flag("6002", 60, 2, ResultFlag.Discard, crc: "CRC2") });
            Assert.Equal("1|4|m1|0", S("select ExamState||'|'||ResultFlag||'|'||FlagMessage||'|'||FlowState from Examinees where ExamineeId='6001'"));
            Assert.Equal("2|3|CRC2", S("select ExamState||'|'||FlowState||'|'||CRCCode from Examinees where ExamineeId='6002'"));
            // ChangeStuResultFlag stores ResultFlag.Miss as 1 next to the state.
            task.ChangeStuResultFlag(new List<ChangeExamineeResultFlagInfo> { Flag("6003", 60, 2, ResultFlag.Miss) });
            Assert.Equal("2|1", S("select ExamState||'|'||ResultFlag from Examinees where ExamineeId='6003'"));
            Assert.True(task.CheckCouldChangeResult(60, "6001"));

            task.ChangeArrangeCode("6001", 60, "09");
            Assert.Equal("09", Col("ArrangedCode", "6001", 60));
            // Seat code "3" is stored as "03", and the headphone goes to column Reserve2.
            ExamineeInfo info = task.FindExaminee(60, "6004");
            info.SeatCode = "3";
            info.LoginIP = "10.0.0.3";
            info.Headphone = "H3";
            task.UpdateExamineeInfos(new List<ExamineeInfo> { info });
            Assert.Equal("03|10.0.0.3|H3", S("select SeatCode||'|'||LoginIP||'|'||Reserve2 from Examinees where ExamineeId='6004'"));
            // The resume flag is stored in Reserve3 next to the new paper code.
            info.IsResumeExam = 1;
            info.PaperCode = "P002";
            task.UpdateResumeExamineeInfos(new List<ExamineeInfo> { info });
            Assert.Equal("P002|1", S("select PaperCode||'|'||Reserve3 from Examinees where ExamineeId='6004'"));
            // Seat "7" is padded to "07" here as well.
            task.SaveExamineeLoginInfo(new ExamineeInfo { ExamineeId = "6003", BatchNum = 60, SeatCode = "7", PaperCode = "P001" });
            Assert.Equal("07|P001", S("select SeatCode||'|'||PaperCode from Examinees where ExamineeId='6003'"));
            // The login time lands in Reserve3 as Unix seconds; the check allows the past 60
            // seconds up to one second ahead.
            task.SetExamineeLoginTime("6002", 60);
            Assert.InRange(long.Parse(Col("Reserve3", "6002", 60)), DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 1);

            // Identity result 3 for 6002 stores CheckResult 0 and AudioCheckResult 1, while result
            // 1 for 6003 stores CheckResult 1.
            task.UpdateExamineePhotoCheckFlag(60, "6001", 1);
            task.UpdateExamineeIdentityCheckResult(60, "6002", 3);
            task.UpdateExamineeIdentityCheckResult(60, "6003", 1);
            task.UpdateSpeechCompareState("6004", 60, 2);
            Assert.Equal("1", Col("PhotoCheckResult", "6001", 60));
            Assert.Equal("0|1", S("select CheckResult||'|'||AudioCheckResult from Examinees where ExamineeId='6002'"));
            Assert.Equal("1", Col("CheckResult", "6003", 60));
            Assert.Equal("2", Col("AudioCheckResult", "6004", 60));
        }

        [Fact]
        public void D6_ExamStateOneOnADisabledExamineeCancelsTheRetakeChain()
        {
            var task = Task;
            Batch(62, "6201", "6202");
            // 6201 moves 62 → 63 → 64 and 6202 moves 62 → 63. The batch 62 rows then get
            // ResultFlag 2, and 6202 is marked examined (ExamState 1) in batch 63.
            var move = new List<BatchChangeInfo> { new BatchChangeInfo { ExamineeId = "6201", OldBatchNum = 62, NewBatchNum = 63 }, new BatchChangeInfo { ExamineeId = "6202", OldBatchNum = 62, NewBatchNum = 63 } };
            task.ChangeExamineeBatchInfos(move);
            task.ChangeExamineeBatchInfos(new List<BatchChangeInfo> { new BatchChangeInfo { ExamineeId = "6201", OldBatchNum = 63, NewBatchNum = 64 } });
            app.TaskSql("update Examinees set ResultFlag=2 where BatchNum=62");
            app.TaskSql("update Examinees set ExamState=1 where ExamineeId='6202' and BatchNum=63");
            // 6201 counts as a retake in 63. 6202's result in 62 may not change, because its later
            // batch 63 is already examined.
            Assert.True(task.IsRetake(63, "6201"));
            Assert.False(task.CheckCouldChangeResult(62, "6202"));

            // For 6201 the retake chain is undone: only the batch 62 row remains, enabled, with
            // state 1, ResultFlag 4 and ChangedBatch -1, and it no longer counts as a retake in
            // 63.
            task.ChangeStuResultFlag(new List<ChangeExamineeResultFlagInfo> { Flag("6201", 62, 1, ResultFlag.Normal, 0), Flag("6202", 62, 1, ResultFlag.Normal, 0) });
            Assert.Equal("62|1|1|4|-1", S("select group_concat(BatchNum||'|'||Enabled||'|'||ExamState||'|'||ResultFlag||'|'||ChangedBatch) from Examinees where ExamineeId='6201'"));
            Assert.False(task.IsRetake(63, "6201"));
            // a later batch already examined: nothing of the change is made
            Assert.Equal("62|0|0|2|63,63|1|1|0|-1", S("select group_concat(BatchNum||'|'||Enabled||'|'||ExamState||'|'||ResultFlag||'|'||ChangedBatch) from (select * from Examinees where ExamineeId='6202' order by BatchNum)"));
        }

        [Fact]
        public void D7_ChangeExamineeBatch()
        {
            var task = Task;
            Batch(70, "7001", "7002");
            app.TaskSql("insert into Examinees(ExamineeId,ExamineeName,CardId,BatchNum,Enabled,ResultFlag,ChangedBatch) values('7002','N7002','7002',71,0,2,72)");
            // 7001's batch 70 row is disabled and points to 71. Its new row in 71 is enabled with
            // Origin 1 and copies name and gender.
            task.ChangeExamineeBatchInfos(new List<BatchChangeInfo> { new BatchChangeInfo { ExamineeId = "7001", OldBatchNum = 70, NewBatchNum = 71 }, new BatchChangeInfo { ExamineeId = "7002", OldBatchNum = 70, NewBatchNum = 71 } });
            Assert.Equal("0|71", S("select Enabled||'|'||ChangedBatch from Examinees where ExamineeId='7001' and BatchNum=70"));
            ExamineeInfo moved = task.FindExaminee(71, "7001");
            Assert.True(moved.Enabled);
            Assert.Equal(1, moved.Origin);
            Assert.Equal("N7001", moved.ExamineeName);
            Assert.Equal("男", moved.Gender);
            // 7002 already had a disabled row in 71 (ResultFlag 2, ChangedBatch 72). That row is
            // reused, enabled again with ResultFlag 0 and ChangedBatch -1, so 7002 still has two
            // rows, not three.
            Assert.Equal("1|0|-1", S("select Enabled||'|'||ResultFlag||'|'||ChangedBatch from Examinees where ExamineeId='7002' and BatchNum=71"));
            Assert.Equal("2", S("select count(*) from Examinees where ExamineeId='7002'"));
        }

        [Fact]
        public void D8_LoginedSet()
        {
            var task = Task;
            task.AddLoginedSet("8001", "01", "KEY1");
            task.AddLoginedSet("8002", "02", "KEY2");
            // A login matches only when both examinee ID and key agree.
            Assert.True(task.ExamineeIsLogined("8001", "KEY1"));
            Assert.False(task.ExamineeIsLogined("8001", "KEY2"));
            Assert.Equal("KEY2", task.GetLoginedSetInfo("8002").EcpKey);
            Assert.Contains(task.GetLoginedSetInfoList(), s => s.ExamineeId == "8001" && s.EcpId == "01");
            task.DeleteLoginedSet("8001");
            Assert.Null(task.GetLoginedSetInfo("8001"));
            // Clears every entry, not just this test's.
            task.ClearLoginedSet();
            Assert.Empty(task.GetLoginedSetInfoList());
        }

        [Fact]
        public void D9_LogsAndAnswers()
        {
            var task = Task;
            // Each log goes to its own table; the memo text picks out the row.
            task.ExamLog(new ExamBehaviorInfo { BehaviorTime = "2026-06-01 09:00:00", BehaviorName = "开考", BehaviorMemo = "D9 exam" });
            task.ClientLog(new ClientBehaviorInfo { BehaviorTime = "2026-06-01 09:01:00", BehaviorName = "点击", BehaviorMemo = "D9 client" });
            Assert.Equal("开考", S("select BehaviorName from ExamBehavior where BehaviorMemo='D9 exam'"));
            Assert.Equal("点击", S("select BehaviorName from ClientBehavior where BehaviorMemo='D9 client'"));

            // Listen answers are stored in ExamineeAnswer and oral scores in TotalScore; ifnull
            // shows whichever one the row has.
            task.SaveExamineeAnwer("9001", 90, new List<OralScoreInfo> { new OralScoreInfo { ID = "Q102", TotalScore = 4.5f, Detail = "d", ReturnCode = "0", Type = 2 } },
                new List<ListenScoreInfo> { new ListenScoreInfo { ID = "Q101", Answer = "A", Type = 1 } });
            Assert.Equal("Q101:A,Q102:4.5", S("select group_concat(QuestionId||':'||ifnull(ExamineeAnswer,TotalScore)) from (select * from ExamineeScore where ExamineeId='9001' order by QuestionId)"));
            // The second save replaces the examinee's set: Q101 is gone and Q102 holds 3, read
            // back as "3.0" because the column stores a real.
            task.SaveExamineeAnwer("9001", 90, new List<OralScoreInfo> { new OralScoreInfo { ID = "Q102", TotalScore = 3, Detail = "d", ReturnCode = "0", Type = 2 } }, new List<ListenScoreInfo>());
            Assert.Equal("Q102:3.0", S("select group_concat(QuestionId||':'||TotalScore) from ExamineeScore where ExamineeId='9001'"));
        }

        /// <summary>Batch of four assigned examinees: succeeded, failed, cheated, not examined; and one spot examinee.</summary>
        private void ReportBatch(int num)
        {
            // IDs are the batch number plus one digit. ExamState 1 stands for success, 2 for
            // failure, ResultFlag 3 with state 1 for cheating, and ResultFlag 1 for not examined.
            // The fifth is inserted raw with Origin 4 as the spot examinee.
            string p = num.ToString();
            Batch(num, p + "1", p + "2", p + "3", p + "4");
            app.TaskSql("update Examinees set ExamState=1 where ExamineeId=?", p + "1");
            app.TaskSql("update Examinees set ExamState=2 where ExamineeId=?", p + "2");
            app.TaskSql("update Examinees set ExamState=1, ResultFlag=3 where ExamineeId=?", p + "3");
            app.TaskSql("update Examinees set ResultFlag=1 where ExamineeId=?", p + "4");
            app.TaskSql("insert into Examinees(ExamineeId,CardId,BatchNum,Origin) values(?,?,?,4)", p + "5", p + "5", num);
        }

        [Fact]
        public void D10_SaveExamReportInsertsThenUpdatesTheBatchRow()
        {
            var task = Task;
            ReportBatch(100);
            task.SetBeginExamTime(100, "09:00");
            // Counts for batch 100: 4 arranged (the spot examinee left out) and 2 succeeded (1001
            // and cheating 1003, both state 1). There are also 1 not examined (1004), 1 cheat, 1
            // failed, and 2 not tested (1004 and spot 1005).
            task.SaveExamReport(100);
            string report = "select ExamRoomId||'|'||ArrangedCount||'|'||ExamSucCount||'|'||NoExamCount||'|'||CheatCount||'|'||ExamFailedCount||'|'||NoTestCount from ExamReport where ExamBatchNum=100";
            Assert.Equal("R01|4|2|1|1|1|2", S(report));
            app.TaskSql("update Examinees set ExamState=1 where ExamineeId='1004'");
            // After 1004 gets state 1, the second save updates the same row: succeeded rises to 3,
            // not examined falls to 0 and not tested to 1.
            task.SaveExamReport(100);
            Assert.Equal("1", S("select count(*) from ExamReport where ExamBatchNum=100"));
            Assert.Equal("R01|4|3|0|1|1|1", S(report));
            // The environment report gives the batch's TestCount as a long and echoes the begin
            // time as TestTime.
            System.Data.DataRow row = task.EnvironmentBatchReport().Rows.Cast<System.Data.DataRow>().Single(r => Convert.ToInt32(r["BatchNum"]) == 100);
            Assert.Equal(4L, row["TestCount"]);
            Assert.Equal("09:00", row["TestTime"]);
        }

        [Fact]
        public void D10_StatisticsAndAbnormalList()
        {
            var task = Task;
            ReportBatch(101);
            // Joins the five count columns of the first row. Among the assigned, cheating 1013 is
            // not a success, so SucCount is 1. Outside the assigned origin only spot 1015 counts,
            // as absent.
            Func<System.Data.DataTable, string> counts = t => string.Join("|", new[] { "StuCount", "SucCount", "AbsentCount", "CheatCount", "FailCount" }.Select(c => Convert.ToString(t.Rows[0][c])));
            Assert.Equal("4|1|1|1|1", counts(task.StatisticExamineeInOrign(101, (int)ExamineeOrign.Assigned)));
            Assert.Equal("1|0|1|0|0", counts(task.StatisticExamineeNotInOrign(101, (int)ExamineeOrign.Assigned)));
            Assert.Equal("4|1|1|1|1", counts(task.StatisticExamineeState(101, true)));
            Assert.Equal("1|0|1|0|0", counts(task.StatisticExamineeState(101, false)));
            // All but succeeded 1011 are listed; the spot examinee is marked "是" and assigned ones
            // "否".
            var abnormal = task.GetAbnormalExamineeList(101).Rows.Cast<System.Data.DataRow>().ToDictionary(r => r["ExamineeId"].ToString(), r => r["IsSpot"].ToString());
            Assert.Equal(new[] { "1012", "1013", "1014", "1015" }, abnormal.Keys.OrderBy(k => k));
            Assert.Equal("是", abnormal["1015"]);
            Assert.Equal("否", abnormal["1012"]);
        }

        [Fact]
        public void D11_MachineChecks()
        {
            var task = Task;
            int host = (int)MachineType.ClientComputer;
            // For the client computer type a second key replaces the row, so a single row with the
            // later MAC remains.
            task.SaveComputeCheckInfo(host, 1, "MAC-A", "cpu ok", "v1", "01");
            task.SaveComputeCheckInfo(host, 0, "MAC-B", "cpu low", "v2", "02");
            System.Data.DataRow row = task.GetComputeInfoByType(host).Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal("MAC-B|cpu low|v2|02", string.Join("|", row["EcpKey"], row["CheckData"], row["VersionInfo"], row["ExamSeat"]));
            // Type 2 keeps one row per key: saving R-1 twice updates its data, and R-2 adds a
            // second row. Type 0 returns all three rows.
            task.SaveComputeCheckInfo(2, 1, "R-1", "relay", "v1");
            task.SaveComputeCheckInfo(2, 1, "R-1", "relay again", "v1");
            task.SaveComputeCheckInfo(2, 1, "R-2", "relay two", "v1");
            Assert.Equal("relay again", task.GetComputeInfo(2, "R-1").Rows.Cast<System.Data.DataRow>().Single()["CheckData"]);
            Assert.Equal(2, task.GetComputeInfoByType(2).Rows.Count);
            Assert.Equal(3, task.GetComputeInfoByType(0).Rows.Count);
        }

        [Fact]
        public void D12_CapturerSync()
        {
            var task = Task;
            Batch(120, "12001", "12002");
            // Only 12001 carries finger, photo and face data, and only it comes back as needing
            // sync for batch 120.
            task.SyncCapturerInfo(new List<CapturerStudentInfo>
            {
                new CapturerStudentInfo { ExamineeId = "12001", BatchNum = 120, Finger = "FP1", Photo = "cap.jpg", PhotoFea = "0.1|0.2" },
                new CapturerStudentInfo { ExamineeId = "12002", BatchNum = 120 },
            });
            CapturerStudentInfo need = task.GetNeedSyncExaminee().Single(s => s.BatchNum == 120);
            Assert.Equal("12001|FP1|cap.jpg|0.1|0.2", string.Join("|", need.ExamineeId, need.Finger, need.Photo, need.PhotoFea));
        }

        [Fact]
        public void D13_PaperGroupsAndResources()
        {
            var resource = app.Utility<IResourceBiz>("ResourceDAO");
            // The seeded group has papers P001 and P002 numbered "1" and "2"; the structure bytes
            // equal the UTF-8 of SeedTool's text for paper 2. An unknown code gives null.
            PaperGroupInfo group = resource.GetPaperGroup(SeedTool.PaperGroupCode);
            Assert.Equal(SeedTool.PaperGroupPassword, group.Password);
            Assert.Equal(new[] { "P001", "P002" }, group.PaperInfoList.Select(p => p.Code));
            Assert.Equal("1", group.PaperInfoList[0].PaperNum);
            Assert.Equal(SeedTool.PaperStructure(2), Encoding.UTF8.GetString(group.PaperInfoList[1].PaperStructure));
            Assert.Null(resource.GetPaperGroup("NOPE"));
            Assert.Equal(2, resource.GetPaperGroupList().Single(g => g.Code == SeedTool.PaperGroupCode).PaperInfoList.Count);
            Assert.Equal(new[] { "1", "2" }, resource.GetGroupPaperInfoList(group.ID.ToString()).Select(p => p.PaperNum));

            resource.InsertPaperGroup(new PaperGroupInfo
            {
                Code = "PG13", Name = "组13", Password = "x", ResourcePassword = "y", PaperInfoList = new List<PaperInfo>
                {
                    new PaperInfo { Code = "P13", Name = "卷13", Value = "P13", CreateTime = DateTime.Now, ResourceInfos = new List<ItemResourceInfo>
                    {
                        new ItemResourceInfo { ResourceId = "R13", ResourceName = "R13.wav", ResourceContent = new byte[] { 1, 2, 3 }, ResourceAnswer = "B", ReourceDuration = 7, ResourcePassword = "rp" }
                    } }
                }
            });
            Assert.Equal("P13", resource.GetPaperGroup("PG13").PaperInfoList.Single().Code);
            // Question resources are found by ID across papers: the new R13 and the seeded Q101.
            // R13's fields map to name, answer, duration, password and data.
            List<QuestionResInfo> questions = resource.GetQuestionResourceList(new List<string> { "R13", "Q101" });
            Assert.Equal(2, questions.Count);
            QuestionResInfo r13 = questions.Single(q => q.ResourceId == "R13");
            Assert.Equal("R13.wav|B|7|rp|1,2,3", string.Join("|", r13.ResourceName, r13.Answer, r13.Duration, r13.Password, string.Join(",", r13.Data)));
            Assert.Equal(7, resource.GetResourceDuration(new List<string> { "R13" })["R13"]);
            // GetTaskPapers maps paper code to name, and a null group ID lists papers of every
            // group.
            Assert.Equal("卷13", resource.GetTaskPapers()["P13"]);
            Assert.Contains(resource.GetGroupPaperInfoList(null), p => p.Code == "P13");

            // Resource.db3 sits next to the task database and opens with the same password. The
            // raw updates set a comma list of names on PG13, clear its two activation times and
            // add a Configuration row.
            using (var db = new SQLiteHelper(Path.Combine(Path.GetDirectoryName(app.TaskDbFile), "Resource.db3"), ConstVars.DefaultSqlitePassword))
            {
                db.ExecuteNonQuery("update PaperGroup set Reserver2='北京,上海', ActiveDeadTime=null, ActiveValidTime=null where Code='PG13'");
                db.ExecuteNonQuery("insert into Configuration(Key,Value) values('Mode','2')");
            }
            // Name lookup matches a whole entry of the comma list, so "上海" finds PG13 but "海"
            // finds nothing.
            Assert.Equal("PG13", resource.GetPaperGroupByName("上海").Code);
            Assert.Equal("P13", resource.GetPaperGroup("PG13").PaperInfoList.Single().Code);
            Assert.Null(resource.GetPaperGroupByName("海"));
            // LoadConfig returns the Configuration table as key-to-value.
            Assert.Equal("2", resource.LoadConfig()["Mode"]);
        }
    }
}
