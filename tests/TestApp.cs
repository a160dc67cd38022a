/*
 * Starts the real program against a throwaway root filled by SeedTool. It gives tests helpers to
 * run SQL on the two seeded SQLite databases, send plugin notices and make FTP requests. Order
 * matters: seed, adjust the databases and files, then Program.Start. Dispose exits and disposes
 * the core, then removes the root.
 */
using System;
using System.IO;
using System.Net;
using RALLAREN.Core.Domain.Model;
using RALLAREN.Core.Core;
using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Utilities.DataAccess;
using RALLAREN.Tools.Seed;
using UTBase.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RALLAREN.Tests
{
    /// <summary>
    /// Boots the program through its own start code on freshly seeded data in a temp root.
    /// </summary>
    public sealed class TestApp : IDisposable
    {
        public string Root { get; private set; }
        public AppCore Core { get; private set; }
        public GlobalVars Vars { get { return (GlobalVars)Core.AppConfig; } }

        public TestApp() : this(null)
        {
        }

        /// <param name="beforeStart">changes the seeded root before the program starts</param>
        public TestApp(Action<TestApp> beforeStart)
        {
            // A new GUID-named directory per instance keeps each app's seeded data apart.
            Root = Path.Combine(Path.GetTempPath(), "rallaren-" + Guid.NewGuid().ToString("N"));
            SeedTool.Run(Root);
            // Runs before start so the program reads the loopback address for EmmServiceIP.
            ExamInfoSql("update Configuration set Value='127.0.0.1' where Key='EmmServiceIP'");
            if (beforeStart != null)
            {
                // Runs after seeding and before Program.Start, so changes made here are what the
                // program loads.
                beforeStart(this);
            }
            Core = Program.Start();
        }

        public string TaskDbFile
        {
            get { return Path.Combine(Root, "exam_data", SeedTool.ManagerCenterId, SeedTool.TaskId, "Task.db3"); }
        }

        /// <summary>Runs SQL on the task DB through the project's SQLiteHelper.</summary>
        public object TaskSql(string sql, params object[] p)
        {
            // Each call opens and disposes its own connection with the task DB password. It
            // returns ExecuteScalar's value, such as a long for an integer column.
            using (var helper = new SQLiteHelper(TaskDbFile, ConstVars.DefaultSqlitePassword))
            {
                return helper.ExecuteScalar(sql, p);
            }
        }

        public object ExamInfoSql(string sql, params object[] p)
        {
            // The ExamInfo DB uses a different password constant from the task DB.
            using (var helper = new SQLiteHelper(Path.Combine(Root, "Data", "ExamInfo.db3"), ConstVars.DefaultPassword))
            {
                return helper.ExecuteScalar(sql, p);
            }
        }

        /// <summary>Sends a notice to a plugin as the other plugins and the exam clients do.</summary>
        public NoticeResult Notify(string plugin, object key, object data = null)
        {
            // The key is converted to int, so enum members such as Notice4IdentifyCheck values can
            // be passed directly.
            return Core.FindPlugin(plugin).SyncNotify(null, new AppNoticeContent(Convert.ToInt32(key), data));
        }

        /// <summary>Sends one FTP request to the server an FtpInfo names, as an exam client does.</summary>
        public static byte[] Ftp(FtpInfo ftp, string path, string method, byte[] upload = null, string password = null)
        {
            var request = (FtpWebRequest)WebRequest.Create(string.Format("ftp://{0}:{1}/{2}", ftp.IP, ftp.Port, path));
            request.Method = method;
            // A password argument overrides the FtpInfo password, which lets a test send wrong
            // credentials.
            request.Credentials = new NetworkCredential(ftp.UserName, password ?? ftp.Password);
            if (upload != null)
            {
                // Upload bytes are written before GetResponse sends the request.
                using (Stream s = request.GetRequestStream())
                {
                    s.Write(upload, 0, upload.Length);
                }
            }
            using (var response = request.GetResponse())
            using (var body = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(body);
                return body.ToArray();
            }
        }

        public T Utility<T>(string name) where T : class
        {
            return Core.FindUtility(name) as T;
        }

        public void Dispose()
        {
            // The application exits before the core is disposed.
            Core.ExitApplication();
            Core.Dispose();
            try
            {
                // An IOException here is ignored, which can leave the temp root behind.
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
