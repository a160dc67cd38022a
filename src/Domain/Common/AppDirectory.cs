/*
 * Builds every folder and file path the program uses from the static RootPath. Each property is
 * computed on every read, so a later change to RootPath moves all of them, while the constructor
 * creates the fixed folders only once. Task-scoped paths are built from the manager center id,
 * task id and current batch set through SetCurrentTask and SetCurBatchNum. Until those are set the
 * ids are empty strings, so TaskPath equals ExamDataPath and the relative paths start directly
 * with their own folder names. Getters named Relative return paths relative to ExamDataPath; the
 * others return full paths.
 */
using System;
using System.IO;

namespace RALLAREN.Core.Domain.Common
{
    /// <summary>
    /// 应用目录：全部位于 RootPath 之下
    /// </summary>
    public class AppDirectory
    {
        /// <summary>
        /// 根目录设置（默认程序目录）
        /// </summary>
        public static string RootPath = Environment.GetEnvironmentVariable("RALLAREN_ROOT") ?? AppContext.BaseDirectory;

        private string _managerCenterId = string.Empty;
        private string _taskId = string.Empty;
        /// <summary>
        /// Defaults to 0 until SetCurBatchNum is called.
        /// </summary>
        private int _curBatchNum;

        public AppDirectory()
        {
            // Directory.CreateDirectory leaves existing folders unchanged, so constructing more
            // than once does no harm; for the two file paths only their Data and Config parent
            // folders are created.
            foreach (var dir in new[] { KernelPath, UTInstallerPath, Path.GetDirectoryName(ExamInfoDb3Path), Path.GetDirectoryName(ExamClientMapPath), DeployPath, SitePath, TempDataPath, ExamDataPath })
            {
                Directory.CreateDirectory(dir);
            }
        }

        public string ExamMonitorPath { get { return RootPath; } }
        public string CorePath { get { return RootPath; } }
        public string ToolsPath { get { return Path.Combine(RootPath, "Tools"); } }
        public string KernelPath { get { return Path.Combine(ToolsPath, "Kernel"); } }
        public string ShellExePath { get { return Path.Combine(ToolsPath, "Shell", "Shell"); } }
        /// <summary>
        /// A bare program name with no folder, unlike the other tool paths under ToolsPath.
        /// </summary>
        public string SevenZaPath { get { return "7za"; } }
        public string SevenzSsfxPath { get { return Path.Combine(ToolsPath, "7zS.sfx"); } }
        public string UTInstallerPath { get { return Path.Combine(ToolsPath, "UTInstaller"); } }
        public string UTInstallerIniPath { get { return Path.Combine(UTInstallerPath, "UTInstaller.ini"); } }
        public string UTInstallerCfgPath { get { return Path.Combine(ToolsPath, "UTInstaller.cfg"); } }
        public string UTInstallerExeWebSitePath { get { return Path.Combine(SitePath, "UTInstaller.exe"); } }
        public string SitePath { get { return Path.Combine(RootPath, "Site"); } }
        public string DeployPath { get { return Path.Combine(RootPath, "Deploy"); } }
        public string ExamInfoDb3Path { get { return Path.Combine(RootPath, "Data", "ExamInfo.db3"); } }
        public string LocaleResourceFile { get { return Path.Combine(RootPath, "Data", "Locales.db3"); } }
        public string ExamClientMapPath { get { return Path.Combine(RootPath, "Config", "ExamClientMap.txt"); } }
        public string CausationXmlPath { get { return Path.Combine(RootPath, "Config", "Causation.xml"); } }
        public string TempDataPath { get { return Path.Combine(RootPath, "Temp"); } }
        public string ExamDataPath { get { return Path.Combine(RootPath, "exam_data"); } }

        /// <summary>
        /// 设置当前任务
        /// </summary>
        public void SetCurrentTask(string managerCenterId, string taskId)
        {
            _managerCenterId = managerCenterId;
            _taskId = taskId;
        }

        /// <summary>
        /// 设置当前批次
        /// </summary>
        public void SetCurBatchNum(int batchNum)
        {
            _curBatchNum = batchNum;
        }

        public int GetCurBatchNum()
        {
            return _curBatchNum;
        }

        /// <summary>
        /// Form "&lt;managerCenterId&gt;/&lt;taskId&gt;", for example "MC1/T9".
        /// </summary>
        private string TaskRelativePath { get { return Path.Combine(_managerCenterId, _taskId); } }

        private string TaskPath { get { return Path.Combine(ExamDataPath, TaskRelativePath); } }

        public string GetTaskDbFile()
        {
            return Path.Combine(TaskPath, "Task.db3");
        }

        public string GetResourceDbFile()
        {
            return Path.Combine(TaskPath, "Resource.db3");
        }

        public string GetPhotosRelativePath()
        {
            return Path.Combine(TaskRelativePath, "Photos", "Baoming");
        }

        public string GetCapturerPhotoPath()
        {
            return Path.Combine(TaskRelativePath, "Photos", "Capturer");
        }

        public string GetOeeRelativeFile(string paperCode)
        {
            return Path.Combine(TaskRelativePath, "Papers", paperCode + ".oee");
        }

        public string GetPaperSchemaFile(string paperCode)
        {
            // A null or empty code yields Papers/Paper.xml; "P01" yields Papers/P01.xml under the
            // task folder.
            return Path.Combine(TaskPath, "Papers", string.IsNullOrEmpty(paperCode) ? "Paper.xml" : paperCode + ".xml");
        }

        public string GetTTPFileRelativePath()
        {
            // The file is named after the task id, for example "MC1/T9/T9.ttp".
            return Path.Combine(TaskRelativePath, _taskId + ".ttp");
        }

        public string GetExamineeRelativeLogPath()
        {
            return Path.Combine(TaskRelativePath, "Logs");
        }

        public string GetExamineeRelativeRootPath(string examineeId, int batchNum = -1)
        {
            // Any negative batch falls back to the current batch; with current batch 2, examinee
            // "E7" maps to "MC1/T9/Answers/2/E7", while an explicit 0 stays 0.
            return Path.Combine(TaskRelativePath, "Answers", (batchNum < 0 ? _curBatchNum : batchNum).ToString(), examineeId);
        }

        public string GetOefFile(string examineeId, int batchNum = -1)
        {
            return Path.Combine(ExamDataPath, GetExamineeRelativeRootPath(examineeId, batchNum), examineeId + ".oef");
        }

        public string GetCacheOefFile(string examineeId, int batchNum = -1)
        {
            // Same folder as GetOefFile plus a "cache" subfolder, holding a file of the same name.
            return Path.Combine(ExamDataPath, GetExamineeRelativeRootPath(examineeId, batchNum), "cache", examineeId + ".oef");
        }

        public string GetUerTemplatePath()
        {
            // Creates Temp/Audio on every call if missing and returns its full path.
            return Directory.CreateDirectory(Path.Combine(TempDataPath, "Audio")).FullName;
        }
    }
}
