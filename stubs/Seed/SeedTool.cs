// Stand-in for the management centre's task delivery (outside this product): installs the shipped
// Config/ and Tools/ under the root, writes the four databases from the shipped schema (src/Schema) and
// one task with two batches, five examinees, their photos, one paper group of two papers and the task's
// paper schema, through the project's own DAOs where they have the call.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Text;
using RALLAREN.Core.Core;
using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Domain.Model;
using RALLAREN.Core.Domain.Model.ExamInfo;
using RALLAREN.Core.Domain.Model.Resource;
using RALLAREN.Core.Utilities.DataAccess;

namespace RALLAREN.Tools.Seed
{
    public static class SeedTool
    {
        public const string ManagerCenterId = "MC01";
        public const string TaskId = "T2026";
        public const string PaperGroupCode = "PG2026";
        public const string PaperGroupPassword = "pg2026";

        /// <summary>批次1：三名考生，批次2：两名考生（准考证号即登录号）</summary>
        public static readonly string[][] Examinees =
        {
            new[] { "1", "20260101", "张一" }, new[] { "1", "20260102", "张二" }, new[] { "1", "20260103", "张三" },
            new[] { "2", "20260201", "李一" }, new[] { "2", "20260202", "李二" },
        };

        private class SeedExamInfoDAO : ExamInfoDAO
        {
            public SeedExamInfoDAO(GlobalVars gv)
            {
                OnInitConfigObject(gv);
            }
        }

        public static void Run(string root)
        {
            AppDirectory.RootPath = root;
            Install(AppContext.BaseDirectory, root);
            var gv = new GlobalVars();
            var dirs = gv.AppDirs;

            CreateDb(dirs.ExamInfoDb3Path, "ExamInfo.sql", ConstVars.DefaultPassword);
            CreateDb(dirs.LocaleResourceFile, "Locales.sql", null);
            Execute(dirs.LocaleResourceFile, null, "insert or replace into StringTable(ResKey,ComponentId,Value) values('Core.Title','Core','RALLAREN 监考机'),('Core.Exit','Core','退出');" +
                "insert or replace into ObjectTable(ResKey,ComponentId,Value) values('Core.Logo','Core',x'89504E47');");

            var examInfo = new SeedExamInfoDAO(gv);
            examInfo.InsertTaskRecord(new TaskInfo { ManagerCenterId = ManagerCenterId, TaskId = TaskId, TaskName = "2026英语口语考试", ExamMachineCount = 30, ExamineeCount = Examinees.Length, Type = TaskType.User, PaperStatus = true });
            examInfo.SetCurrentTask(TaskId);
            examInfo.CloseConnection();
            Execute(dirs.ExamInfoDb3Path, ConstVars.DefaultPassword, "update TaskList set ExamRoom='R01', VenueName='V01' where TaskId='" + TaskId + "';");

            dirs.SetCurrentTask(ManagerCenterId, TaskId);
            CreateDb(dirs.GetTaskDbFile(), "Task.sql", ConstVars.DefaultSqlitePassword);
            CreateDb(dirs.GetResourceDbFile(), "Resource.sql", ConstVars.DefaultSqlitePassword);

            var task = new TaskDAO();
            task.SetTaskConnection(dirs.GetTaskDbFile());
            string photos = Path.Combine(dirs.ExamDataPath, dirs.GetPhotosRelativePath());
            Directory.CreateDirectory(photos);
            for (int batchNum = 1; batchNum <= 2; batchNum++)
            {
                var batch = new ExamBatchInfo { BatchNum = batchNum, BatchName = "第" + batchNum + "场", PaperGroupID = PaperGroupCode };
                foreach (string[] e in Examinees)
                {
                    if (e[0] == batchNum.ToString())
                    {
                        batch.Examinees.Add(new ExamineeInfo { ExamineeId = e[1], CardId = e[1], ExamineeName = e[2], Gender = "男", ClassName = "一班", BatchNum = batchNum });
                    }
                }
                task.InsertExambatch(batch);
                task.SetBatchPaper(batchNum, PaperGroupCode, PaperGroupPassword);
            }
            task.SetCurrentBatch(1);
            task.SetTaskConfig(new Dictionary<string, string> { { "TaskID", TaskId }, { "ExamRoom", "R01" }, { "ExamRoomId", "R01" }, { "VenueCode", "V01" } });
            task.CloseConnection();
            var sql = new StringBuilder();
            for (int i = 0; i < Examinees.Length; i++)
            {
                string id = Examinees[i][1];
                sql.AppendFormat("update Examinees set Photograph='{0}.jpg', ArrangedCode='{1:d2}' where ExamineeId='{0}';", id, i % 3 + 1);
                File.WriteAllBytes(Path.Combine(photos, id + ".jpg"), Encoding.UTF8.GetBytes("JPEG photo of " + id + " " + Examinees[i][2]));
            }
            sql.Append("update ExamBatch set BatchCode='B'||BatchNum;");
            Execute(dirs.GetTaskDbFile(), ConstVars.DefaultSqlitePassword, sql.ToString());

            var group = new PaperGroupInfo { Code = PaperGroupCode, Name = "2026口语试卷组合", Password = PaperGroupPassword, ResourcePassword = PaperGroupPassword, PaperInfoList = new List<PaperInfo>() };
            for (int p = 1; p <= 2; p++)
            {
                group.PaperInfoList.Add(new PaperInfo
                {
                    Code = "P00" + p, Name = "试卷" + p, Value = "P00" + p, CreateTime = DateTime.Now,
                    ResourceInfos = new List<ItemResourceInfo>
                    {
                        new ItemResourceInfo { ResourceId = "Q" + p + "01", ResourceName = "Q" + p + "01.wav", ResourceContent = Wav(1), ResourceAnswer = "A", ReourceDuration = 10 },
                        new ItemResourceInfo { ResourceId = "Q" + p + "02", ResourceName = "Q" + p + "02.wav", ResourceContent = Wav(2), ResourceAnswer = "", ReourceDuration = 20 },
                    }
                });
            }
            var resource = new ResourceDAO();
            resource.SetResourceConnection(dirs.GetResourceDbFile());
            resource.InsertPaperGroup(group);
            resource.CloseConnection();
            using (var conn = Open(dirs.GetResourceDbFile(), ConstVars.DefaultSqlitePassword))
            {
                for (int p = 1; p <= 2; p++)
                {
                    var cmd = new SQLiteCommand("update PaperList set Reserver1=?, Reserver3=? where Code=?", conn);
                    cmd.Parameters.AddWithValue(string.Empty, p.ToString());
                    cmd.Parameters.AddWithValue(string.Empty, Encoding.UTF8.GetBytes(PaperStructure(p)));
                    cmd.Parameters.AddWithValue(string.Empty, "P00" + p);
                    cmd.ExecuteNonQuery();
                }
            }
            string schema = dirs.GetPaperSchemaFile(string.Empty);
            Directory.CreateDirectory(Path.GetDirectoryName(schema));
            File.WriteAllText(schema, PaperStructure(1));
        }

        /// <summary>试卷结构：一个听力小节、一个口语小节</summary>
        public static string PaperStructure(int paper)
        {
            return string.Format("<paper code=\"P00{0}\"><section type=\"listen\" name=\"S1\" displayTitle=\"听力理解\"><item><group><question id=\"Q{0}01\" fullcredit=\"2\" /></group></item></section>" +
                "<section type=\"oral\" name=\"S2\" displayTitle=\"口语表达\"><item><group><question id=\"Q{0}02\" fullcredit=\"5\" /></group></item></section></paper>", paper);
        }

        /// <summary>指定秒数的 8kHz 16位单声道静音WAV</summary>
        public static byte[] Wav(int seconds)
        {
            int dataSize = 16000 * seconds;
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + dataSize); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data")); w.Write(dataSize); w.Write(new byte[dataSize]);
            return ms.ToArray();
        }

        private static void Install(string from, string root)
        {
            if (Path.GetFullPath(from).TrimEnd('/') == Path.GetFullPath(root).TrimEnd('/'))
            {
                return;
            }
            foreach (string dir in new[] { "Config", "Tools" })
            {
                foreach (string file in Directory.GetFiles(Path.Combine(from, dir), "*", SearchOption.AllDirectories))
                {
                    string dest = Path.Combine(root, Path.GetRelativePath(from, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(dest));
                    File.Copy(file, dest, true);
                }
            }
        }

        private static SQLiteConnection Open(string file, string password)
        {
            var builder = new SQLiteConnectionStringBuilder { DataSource = file };
            if (password != null)
            {
                builder.Password = password;
            }
            var conn = new SQLiteConnection(builder.ToString());
            conn.Open();
            return conn;
        }

        private static void Execute(string file, string password, string sql)
        {
            using (var conn = Open(file, password))
            {
                new SQLiteCommand(sql, conn).ExecuteNonQuery();
            }
        }

        /// <summary>以随程序发布的SQL建库</summary>
        public static void CreateDb(string file, string schema, string password)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            Execute(file, password, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema", schema)));
        }
    }
}
