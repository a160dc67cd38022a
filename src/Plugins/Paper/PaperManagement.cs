/*
 * Answers two notices from other plugins: choosing a paper for an exam machine from the current
 * batch's paper group, and building a password-protected package file for a paper. The current
 * batch is fetched from the Task plugin through a synchronous notice, and its PaperGroupID selects
 * the group in the resource database opened in OnInitiailized. Building writes the structure XML
 * and question resources to a fresh temporary folder, compresses it with the group password into
 * the task's Papers folder, then removes the folder whatever the outcome. Errors are caught,
 * logged and returned as a failed result instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UTBase;
using UTBase.Core;
using UTBase.Plugins;
using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Domain.Contracts;
using RALLAREN.Core.Domain.Model;
using RALLAREN.Core.Domain.Model.Resource;
using RALLAREN.Core.Widgets.ZipLibrary;

namespace RALLAREN.Core.Plugins.Paper
{
    /// <summary>
    /// 试卷管理：为考生分配试卷并生成试卷包
    /// </summary>
    public class PaperManagement : ServicePluginBase
    {
        /// <summary>
        /// Static, so one lock serializes package file writing and compression across all
        /// instances; the group and path lookups run before it is taken.
        /// </summary>
        private static object _syncPaper = new object();
        private IGlobalVars _globalVars;
        private IResourceBiz _resourceBiz;
        private SevenZaHelper _zipFile;
        private PluginHandle _taskHandle;

        protected override void OnInitConfigObject(AppConfigObject cfgObj)
        {
            _globalVars = cfgObj as IGlobalVars;
            _resourceBiz = Core.FindUtility("ResourceDAO") as IResourceBiz;
            // Compression uses the SevenZaPath program at level 5.
            _zipFile = new SevenZaHelper(_globalVars.AppDirs.SevenZaPath, SevenZaHelper.CompressLevel.Level5);
        }

        /// <summary>
        /// 打开当前任务的资源库（任务插件已设置当前任务）
        /// </summary>
        protected override void OnInitiailized()
        {
            // The Task plugin handle is what GetCurrentPaperGroup queries for the current batch.
            _taskHandle = Core.FindPlugin("Task", "Task");
            try
            {
                // The path depends on the task already set in AppDirs; a failure here is only
                // logged, and later requests report their own errors.
                _resourceBiz.SetResourceConnection(_globalVars.AppDirs.GetResourceDbFile());
            }
            catch (Exception ex)
            {
                Core.Log(LoggerType.Error, "[Paper] :: 打开资源库失败。Msg:{0}/StackTrace:{1}", ex.Message, ex.StackTrace);
            }
        }

        protected override void OnProcessAppNotice(PluginHandle sender, AppNoticeContent content, ref AppNoticeResult result)
        {
            switch (content.Key)
            {
                case (int)Notice4Paper.AssignPaper:
                    // A payload of another type becomes null; the handler then throws inside its
                    // own try block and returns a failed result.
                    AssignPaper(content.Data as AssignPaperParams, ref result);
                    break;
                case (int)Notice4Paper.GeneratePaper:
                    GeneratePaper(content.Data as PaperInfo, ref result);
                    break;
                default:
                    base.OnProcessAppNotice(sender, content, ref result);
                    break;
            }
        }

        /// <summary>
        /// 当前批次的试卷组合
        /// </summary>
        private PaperGroupInfo GetCurrentPaperGroup()
        {
            // Every call asks the Task plugin again, so a change of batch takes effect on the next
            // request.
            NoticeResult nr = _taskHandle.SyncNotify(this, new AppNoticeContent((int)Notice4Task.GetCurrentBatch, null));
            var batch = nr.ResultObj as ExamBatchInfo;
            if (batch == null)
            {
                throw new Exception("获取场次信息失败!");
            }
            var group = _resourceBiz.GetPaperGroup(batch.PaperGroupID);
            // A missing group or one with no papers throws, naming the batch number and group id
            // in the message.
            if (group == null || group.PaperInfoList.Count == 0)
            {
                throw new Exception(string.Format("场次{0}的试卷组合{1}不存在!", batch.BatchNum, batch.PaperGroupID));
            }
            return group;
        }

        /// <summary>
        /// 分配试卷：续考时取原试卷，否则按考试机号轮换
        /// </summary>
        internal void AssignPaper(AssignPaperParams args, ref AppNoticeResult result)
        {
            try
            {
                List<PaperInfo> papers = GetCurrentPaperGroup().PaperInfoList;
                PaperInfo paper = null;
                // An empty code, or a code not in the group, falls through to the number-based
                // choice.
                if (!string.IsNullOrEmpty(args.PaperCode))
                {
                    paper = papers.Find(p => p.Code == args.PaperCode);
                }
                if (paper == null)
                {
                    // Example: EcpID 7 with 3 papers picks index 1, and -7 also picks index 1;
                    // int.MinValue makes Math.Abs throw, which ends in the failure result.
                    paper = papers[Math.Abs(args.EcpID) % papers.Count];
                }
                Core.Log(LoggerType.Info, "[Paper] :: 考生{0}分配试卷{1}", args.ExamineeID, paper.Code);
                result.ResetResult(true, "", paper);
            }
            catch (Exception ex)
            {
                Core.Log(LoggerType.Error, "[Paper] :: 分配试卷失败。Msg:{0}/StackTrace:{1}", ex.Message, ex.StackTrace);
                result.ResetResult(false, "分配试卷失败:" + ex.Message, null);
            }
        }

        /// <summary>
        /// 生成试卷包：试卷结构XML及其题目资源，以试卷组合密码压缩
        /// </summary>
        internal void GeneratePaper(PaperInfo paper, ref AppNoticeResult result)
        {
            // A new GUID in "N" form gives each call its own work folder, so concurrent calls do
            // not share files.
            string workPath = Path.Combine(_globalVars.AppDirs.TempDataPath, "Paper_" + Guid.NewGuid().ToString("N"));
            try
            {
                if (paper.PaperStructure == null)
                {
                    throw new Exception(string.Format("试卷{0}没有试卷结构!", paper.Code));
                }
                // The group password of the current batch encrypts the package.
                string password = GetCurrentPaperGroup().Password;
                // For example ExamDataPath/MC1/T9/Papers/P01.oee.
                string oeeFile = Path.Combine(_globalVars.AppDirs.ExamDataPath, _globalVars.AppDirs.GetOeeRelativeFile(paper.Code));
                lock (_syncPaper)
                {
                    Directory.CreateDirectory(workPath);
                    string structureFile = Path.Combine(workPath, paper.Code + ".xml");
                    // The structure is written to disk, then parsed back to collect question ids
                    // from every section.
                    File.WriteAllBytes(structureFile, paper.PaperStructure);

                    var questionIds = new List<string>();
                    foreach (SectionInfo section in PaperXmlInfo.CreateInstance(structureFile).Sections.Values)
                    {
                        questionIds.AddRange(section.Questions.Keys);
                    }
                    // Fetches resources for all collected ids and skips rows without data.
                    foreach (QuestionResInfo res in _resourceBiz.GetQuestionResourceList(questionIds))
                    {
                        if (res.Data != null)
                        {
                            // Path.GetFileName drops any folder part, so every resource lands
                            // directly in the work folder; entries with the same name overwrite
                            // each other.
                            File.WriteAllBytes(Path.Combine(workPath, Path.GetFileName(string.IsNullOrEmpty(res.ResourceName) ? res.ResourceId : res.ResourceName)), res.Data);
                        }
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(oeeFile));
                    // An old package is removed first, so the File.Exists check below can only see
                    // the new one.
                    if (File.Exists(oeeFile))
                    {
                        File.Delete(oeeFile);
                    }
                    string outMsg;
                    // Success needs both the helper's result and the file on disk; the helper's
                    // message is appended to the error.
                    if (!_zipFile.CompressFiles(workPath, oeeFile, password, out outMsg) || !File.Exists(oeeFile))
                    {
                        throw new Exception("压缩试卷包失败!" + outMsg);
                    }
                }
                Core.Log(LoggerType.Info, "[Paper] :: 生成试卷包{0}", oeeFile);
                result.ResetResult(true, "", oeeFile);
            }
            catch (Exception ex)
            {
                Core.Log(LoggerType.Error, "[Paper] :: 生成试卷包失败。Msg:{0}/StackTrace:{1}", ex.Message, ex.StackTrace);
                result.ResetResult(false, "生成试卷包失败:" + ex.Message, null);
            }
            finally
            {
                // Runs on success and failure alike and removes the work folder with all its
                // contents.
                if (Directory.Exists(workPath))
                {
                    Directory.Delete(workPath, true);
                }
            }
        }
    }
}
