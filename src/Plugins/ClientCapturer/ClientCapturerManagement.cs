/*
 * A plugin that serves capture clients through three notice keys: it hands out FTP details for
 * uploading photos, syncs examinee records sent by a client, and imports a client's exported
 * archive. The config hook stores the directory settings, the task and exam data objects and the
 * archive extractor. The initialization hook then finds the Task and IndyFtp plugins. Each
 * operation asks the Task plugin for the current task and rejects data whose task id does not
 * match it. Every operation reports through the ref AppNoticeResult, and caught exceptions are
 * logged and turned into a failed result.
 */
using System;

using System.IO;
using System.Collections.Generic;

using UTBase;
using UTBase.Core;
using UTBase.Plugins;

using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Domain.Contracts;
using RALLAREN.Core.Domain.Model;
using RALLAREN.Core.Widgets.ZipLibrary;

namespace RALLAREN.Core.Plugins.ClientCapturer
{
    /// <summary>
    /// 采集端功能接口
    /// </summary>
    public class ClientCapturerManagement : ServicePluginBase
    {
        /// <summary>
        /// Holds the directory settings used for the photo, exam data and temp paths; taken from
        /// the config object.
        /// </summary>
        private IGlobalVars _globalVars;
        /// <summary>
        /// The task data object; its database connection is shared, and ImpCapturerInfo switches it
        /// to an imported file for a while and then back.
        /// </summary>
        private ITaskBiz _taskBiz;
        private IExamInfoBiz _examInfoBiz;

        /// <summary>
        /// Used here only to extract archives; the compress level matters only when packing.
        /// </summary>
        private SevenZaHelper _zipFile;

        /// <summary>
        /// Both handles stay null until OnInitiailized runs, so the notice handlers depend on that
        /// hook having run first.
        /// </summary>
        private PluginHandle _ftpHandle;
        private PluginHandle _taskHandle;

        #region Interface Ipluginbase

        /// <summary>
        /// 初始化配置对象
        /// 提供重写实现自有配置对象
        /// </summary>
        /// <param name="cfgObj"></param>
        protected override void OnInitConfigObject(AppConfigObject cfgObj)
        {
            // If the config object is not an IGlobalVars this is null, and the next lines that
            // read AppDirs throw.
            _globalVars = cfgObj as IGlobalVars;
            // Looked up by registered name; the `as` casts give null if the name is absent or the
            // object lacks the interface.
            _taskBiz = this.Core.FindUtility("TaskDAO") as ITaskBiz;
            _examInfoBiz = this.Core.FindUtility("ExamInfoDAO") as IExamInfoBiz;
            _zipFile = new SevenZaHelper(_globalVars.AppDirs.SevenZaPath, SevenZaHelper.CompressLevel.Level1);
        }

        /// <summary>
        /// 系统插件初始化后触发
        /// 插件完成相互查找依赖关系
        /// </summary>
        protected override void OnInitiailized()
        {
            _taskHandle = this.Core.FindPlugin("Task", "Task", 2001);
            _ftpHandle = this.Core.FindPlugin("IndyFtp", "IndyFtp", 2001);
        }

        /// <summary>
        /// 插件通讯接口
        /// 通过内容key区分
        /// </summary>
        protected override void OnProcessAppNotice(PluginHandle sender, AppNoticeContent content, ref AppNoticeResult result)
        {
            // The notice key picks the handler, and unknown keys fall through to the base plugin.
            switch (content.Key)
            {
                case (int)ClientCapturerApp.SyncCapturerInfo:
                    this.SyncCapturerInfo(content.Data as CapturerInfo, ref result);
                    break;
                case (int)ClientCapturerApp.GetCapturerFtp:
                    // For this key and the import key the payload is read as text: a task id here
                    // and an archive file path for the import.
                    this.GetCapturerFtp(content.Data.ToString(), ref result);
                    break;
                case (int)ClientCapturerApp.ImpCapturerInfo:
                    this.ImpCapturerInfo(content.Data.ToString(), ref result);
                    break;
                default: base.OnProcessAppNotice(sender, content, ref result); break;
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// 采集端获取FTP配置信息
        /// </summary>
        internal void GetCapturerFtp(string taskId, ref AppNoticeResult result)
        {
            this.Core.Log(LoggerType.Info, "[ClientCapturer]采集端获取FTP信息");
            try
            {
                // The current task comes from the Task plugin through a blocking call.
                NoticeResult nresult = this._taskHandle.SyncNotify(this, new AppNoticeContent((int)Notice4Task.GetCurrentTask, null));
                if (!nresult.Result || nresult.ResultObj == null)
                {
                    result.ResetResult(false, "获取任务信息失败!");
                    return;
                }
                else
                {
                    var currtask = (ExamInfo.TaskInfo)nresult.ResultObj;
                    // Exact, case-sensitive string match on the task id.
                    if(taskId != currtask.TaskId){
                        result.ResetResult(false, "非当前任务，获取Ftp信息失败!");
                        return;
                    }
                }

                nresult = this._ftpHandle.SyncNotify(this, new AppNoticeContent((int)Notice4IndyFtp.GetExamDataFtp, null));
                if (nresult.Result && nresult.ResultObj != null)
                {
                    var ftpinfo = nresult.ResultObj as FtpInfo;

                    // Creates the local photo folder under ExamDataPath before the client uploads
                    // to it.
                    var savepath = Path.Combine(_globalVars.AppDirs.ExamDataPath, this._globalVars.AppDirs.GetCapturerPhotoPath());
                    if (!Directory.Exists(savepath))
                    {
                        Directory.CreateDirectory(savepath);
                    }
                    // Replaces the path with the relative subfolder only, so the client sees it
                    // relative to the FTP root.
                    ftpinfo.Path = this._globalVars.AppDirs.GetCapturerPhotoPath();//传下级目录，全路径去掉学号

                    result.ResetResult(true, "采集端获取FTP信息成功!", ftpinfo);
                }
                else  result.ResetResult(false, "采集端获取FTP信息失败!");                
            }
            catch (Exception ex)
            {
                this.Core.Log(LoggerType.Error, "[ClientCapturer]采集端获取FTP信息失败!{0}\r\n{1}", ex.Message, ex.StackTrace);
                result.ResetResult(false, "采集端获取FTP信息失败");
            } 
        }

        /// <summary>
        /// 同步考生采集的考生信息
        /// </summary>
        internal void SyncCapturerInfo(CapturerInfo infos, ref AppNoticeResult result)
        {
            this.Core.Log(LoggerType.Info, "[ClientCapturer]同步更新采集端考生数据taskcode{0},人数{1}"
                , infos.TaskId, infos.Students == null ? 0 : infos.Students.Count );
            try
            {
                // A null or empty list skips the task check and still reports success without
                // writing anything.
                if (infos.Students != null && infos.Students.Count > 0)
                {
                    NoticeResult nresult = this._taskHandle.SyncNotify(this, new AppNoticeContent((int)Notice4Task.GetCurrentTask, null));
                    if (!nresult.Result || nresult.ResultObj == null)
                    {
                        result.ResetResult(false, "获取任务信息失败!");
                        return;
                    }
                    else
                    {
                        var currtask = (ExamInfo.TaskInfo)nresult.ResultObj;
                        if (infos.TaskId != currtask.TaskId)
                        {
                            result.ResetResult(false, "非当前任务数据，同步失败");
                            return;
                        }
                    }

                    // Examinee records are written through the task data object's current
                    // connection.
                    _taskBiz.SyncCapturerInfo(infos.Students);
                }

                this.Core.Log(LoggerType.Info, "[ClientCapturer]同步更新采集端考生数据成功");
                result.ResetResult(true, "同步更新采集端考生数据成功");
            }
            catch (Exception ex)
            {
                this.Core.Log(LoggerType.Error, "[ClientCapturer]同步更新采集端考生数据失败!{0}\r\n{1}", ex.Message, ex.StackTrace);
                result.ResetResult(false, "同步更新采集端考生数据失败");
            }
        }

        /// <summary>
        /// 导入采集端数据
        /// </summary>
        internal void ImpCapturerInfo(string filePath, ref AppNoticeResult result)
        {
            this.Core.Log(LoggerType.Info, "[ClientCapturer]导入采集端数据{0}", filePath);

            // This whole folder is deleted in the finally block, whatever the outcome.
            string tempPath = this._globalVars.AppDirs.TempDataPath;

            try
            {
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }
                // The millisecond timestamp gives a 17-digit name for both the zip copy and its
                // extraction folder.
                var newname = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                var zipfile = Path.Combine(tempPath, newname + ".zip");
                // Without overwrite, this throws if the name already exists; the source file is
                // left untouched.
                File.Copy(filePath, zipfile);

                var unzipPath = Path.Combine(tempPath, newname);//解压存放的路径，而压缩文件放在临时文件里

                string outmsg = string.Empty;
                int exitcode = -1;
                // Extracts with an empty password; the exit code and output message are not read
                // afterwards.
                if (!this._zipFile.UnCompress(zipfile, unzipPath, "", out exitcode, out outmsg))//解压
                {
                    throw new Exception("解压采集端数据文件失败!");
                }

                var dirinfo = new DirectoryInfo(unzipPath);
                // Searches every subfolder. If several .db3 files exist, only the first one
                // returned is read.
                var fileinfos = dirinfo.GetFiles("*.db3", SearchOption.AllDirectories);
                if (fileinfos.Length == 0)
                { throw new Exception("未找到db3数据!"); }


                var dbpath = fileinfos[0].FullName;
                // Photos are expected in a "Photos" folder beside the .db3 file.
                var photospath = fileinfos[0].DirectoryName;

                var taskDbFile = this._globalVars.AppDirs.GetTaskDbFile();//导入前要把本机数据库关闭后导入，最后再切回本机数据库

                var old_cfg = new Dictionary<string, string>();
                var need_cap_syncs = new List<CapturerStudentInfo>();
                try
                {
                    // Order matters: close the local database, open the imported one, read its
                    // config and pending examinees, close it, then reopen the local database. All
                    // later calls depend on the local connection being back.
                    this._taskBiz.CloseConnection();
                    this._taskBiz.SetTaskConnection(dbpath);
                    old_cfg = this._taskBiz.GetTaskConfig();
                    need_cap_syncs = this._taskBiz.GetNeedSyncExaminee();
                    this._taskBiz.CloseConnection();
                    this._taskBiz.SetTaskConnection(taskDbFile);
                }
                catch (Exception ex)
                {
                    // Restores the local database before rethrowing, so the outer catch logs and
                    // reports failure with the connection back on the local file.
                    this._taskBiz.CloseConnection();
                    this._taskBiz.SetTaskConnection(taskDbFile);
                    throw ex;
                }

                #region 进一步验证

                NoticeResult nresult = this._taskHandle.SyncNotify(this, new AppNoticeContent((int)Notice4Task.GetCurrentTask, null));
                if (!nresult.Result || nresult.ResultObj == null)
                {
                    throw new Exception("获取任务信息失败!");
                }
                else
                {
                    var currtask = (ExamInfo.TaskInfo)nresult.ResultObj;
                    // Both the task id and the exam room must match. A missing key throws
                    // KeyNotFoundException, which ends in the generic failure result.
                    if (old_cfg["TaskID"] != currtask.TaskId || old_cfg["ExamRoom"] != currtask.ExamRoom)
                    {
                        result.ResetResult(false, "非本考场任务采集数据，导入失败!");
                        return;
                    }
                }

                // Maps each photo name to its verified source path inside the extraction folder.
                var capturerphotos = new Dictionary<string, string>();//名称和路径
                var hasphotomissed = false;
                var photosrcroot = Path.Combine(photospath, "Photos");
                var photodestroot = Path.Combine(_globalVars.AppDirs.ExamDataPath, this._globalVars.AppDirs.GetCapturerPhotoPath());
                foreach(var item in need_cap_syncs){
                    if(!string.IsNullOrEmpty(item.Photo)){
                        var tocheckcphoto = Path.Combine(photospath, "Photos", item.Photo);//由于db3中有保留似目录
                        // Both the source and the destination must resolve under their roots. For
                        // example, a Photo value of "..\x.jpg" resolves outside Photos and rejects
                        // the whole import.
                        if (!IsUnderFolder(photosrcroot, tocheckcphoto) || !IsUnderFolder(photodestroot, Path.Combine(photodestroot, item.Photo)))
                        {
                            result.ResetResult(false, "考生照片路径无效，导入失败!");
                            return;
                        }
                        // The first missing photo stops the loop and fails the import; nothing has
                        // been copied yet, because copying only starts after validation.
                        if(File.Exists(tocheckcphoto)){
                            // A duplicate Photo name makes Add throw, which ends in the outer
                            // catch.
                            capturerphotos.Add(item.Photo, tocheckcphoto);
                        }
                        else {
                            hasphotomissed = true;
                            break;
                        }
                    }
                }
                if(hasphotomissed){
                    result.ResetResult(false, "考生照片有缺失，导入失败!");
                    return;
                }
                #endregion

                if (need_cap_syncs.Count > 0)
                {
                    #region 先导入照片

                    var savepath = Path.Combine(_globalVars.AppDirs.ExamDataPath, this._globalVars.AppDirs.GetCapturerPhotoPath());//基于exam_data中的进一步查找
                    if (!Directory.Exists(savepath))
                    {
                        Directory.CreateDirectory(savepath);
                    }

                    foreach (var item in capturerphotos.Keys)//这些照片验证有效性了
                    {
                        var copypath = Path.Combine(savepath, item);
                        // Overwrites any existing photo of the same name in the exam data folder.
                        File.Copy(capturerphotos[item], copypath, true);
                    }

                    #endregion

                    // Photos are placed before the examinee rows are written.
                    this._taskBiz.SyncCapturerInfo(need_cap_syncs);//考生信息
                }
                
                result.ResetResult(true, "导入采集端数据成功!");
            }
            catch (Exception ex)
            {
                this.Core.Log(LoggerType.Error, "[ClientCapturer]导入采集端数据失败!{0}\r\n{1}", ex.Message, ex.StackTrace);
                result.ResetResult(false, "导入采集端数据失败");
            } 
            finally
            {
                try
                {
                    // Removes the entire TempDataPath tree, not only this import's zip and
                    // extraction folder; errors here are ignored.
                    if (Directory.Exists(tempPath))
                    { Directory.Delete(tempPath, true); }
                }
                catch { }
            }
        }

        /// <summary>
        /// 判断路径是否位于指定目录之内
        /// </summary>
        private static bool IsUnderFolder(string folder, string path)
        {
            // Ends the root with exactly one separator, so a root ".../Photos" becomes
            // ".../Photos/" and ".../Photos2/a.jpg" does not count as inside it.
            var root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(path);
            // The check resolves the path fully and compares prefixes case-insensitively, so
            // segments like ".." are removed before the comparison.
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

    }
}
