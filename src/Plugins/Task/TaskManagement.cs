/*
 * Opens the database of the current exam task and answers notices about the current task, batch
 * and task configuration. Dependencies come from the configuration object and two named utilities
 * in OnInitConfigObject, which must run before OnInit and before any notice. OnInit records the
 * current task in the application directories, points the task data access at that task's database
 * file and stores the batch number read from that database. Notice handling reads through the same
 * objects and refreshes the stored batch number whenever a batch is found.
 */
using System;
using System.Collections.Generic;
using UTBase;
using UTBase.Core;
using UTBase.Plugins;
using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Domain.Contracts;
using RALLAREN.Core.Domain.Model;

namespace RALLAREN.Core.Plugins.Task
{
    /// <summary>
    /// 考试任务管理：当前任务、当前批次、任务配置
    /// </summary>
    public class TaskManagement : ServicePluginBase
    {
        private IGlobalVars _globalVars;
        private IExamInfoBiz _examInfoBiz;
        private ITaskBiz _taskBiz;

        protected override void OnInitConfigObject(AppConfigObject cfgObj)
        {
            // Each of these is an "as" cast, so a config object or utility of another type leaves
            // the field null.
            _globalVars = cfgObj as IGlobalVars;
            _examInfoBiz = Core.FindUtility("ExamInfoDAO") as IExamInfoBiz;
            _taskBiz = Core.FindUtility("TaskDAO") as ITaskBiz;
        }

        /// <summary>
        /// 打开当前任务的任务库
        /// </summary>
        protected override void OnInit(string data)
        {
            // A missing task only logs a warning and leaves the task connection unset; failures
            // are logged, not rethrown.
            try
            {
                var task = _examInfoBiz.GetCurrentTask();
                if (task == null)
                {
                    Core.Log(LoggerType.Warn, "[Task] :: 没有当前考试任务。");
                    return;
                }
                // The order matters: the task must be set on AppDirs before GetTaskDbFile, and the
                // connection must be open before GetCurrentBatchNum reads configuration from that
                // database.
                _globalVars.AppDirs.SetCurrentTask(task.ManagerCenterId, task.TaskId);
                _taskBiz.SetTaskConnection(_globalVars.AppDirs.GetTaskDbFile());
                _globalVars.AppDirs.SetCurBatchNum(GetCurrentBatchNum());
                Core.Log(LoggerType.Info, "[Task] :: 当前任务{0}，任务库已打开。", task.TaskId);
            }
            catch (Exception ex)
            {
                Core.Log(LoggerType.Error, "[Task] :: 打开任务库失败。Msg:{0}/StackTrace:{1}", ex.Message, ex.StackTrace);
            }
        }

        protected override void OnProcessAppNotice(PluginHandle sender, AppNoticeContent content, ref AppNoticeResult result)
        {
            try
            {
                switch (content.Key)
                {
                    case (int)Notice4Task.GetCurrentTask:
                        var task = _examInfoBiz.GetCurrentTask();
                        result.ResetResult(task != null, task != null ? "" : "没有当前考试任务", task);
                        break;
                    case (int)Notice4Task.GetCurrentBatch:
                        // The batch number comes from the "ExamBatchNum" config entry, so a
                        // missing or non-numeric entry looks up batch 0.
                        var batch = _taskBiz.GetTaskBatch(GetCurrentBatchNum());
                        if (batch != null)
                        {
                            // Keeps AppDirs in step with the batch actually found, so a config
                            // change made since OnInit is picked up here.
                            _globalVars.AppDirs.SetCurBatchNum(batch.BatchNum);
                        }
                        result.ResetResult(batch != null, batch != null ? "" : "没有当前考试批次", batch);
                        break;
                    case (int)Notice4Task.GetConfiguration:
                        // Always succeeds; PhaseManagement expects the result object to be a
                        // Dictionary<string, string>.
                        result.ResetResult(true, "", _taskBiz.GetTaskConfig());
                        break;
                    case (int)Notice4Task.ChangeExamineeBatch:
                        // Data that is not a List<BatchChangeInfo> is passed on as null; success
                        // is reported if the call does not throw.
                        _taskBiz.ChangeExamineeBatchInfos(content.Data as List<BatchChangeInfo>);
                        result.ResetResult(true, "", null);
                        break;
                    default:
                        base.OnProcessAppNotice(sender, content, ref result);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from these calls becomes a failed result whose message is the
                // exception message.
                Core.Log(LoggerType.Error, "[Task] :: 处理消息{0}失败。Msg:{1}/StackTrace:{2}", content.Key, ex.Message, ex.StackTrace);
                result.ResetResult(false, ex.Message, null);
            }
        }

        private int GetCurrentBatchNum()
        {
            int batchNum;
            // TryParse leaves 0 on failure: "3" gives 3, while a null, empty or non-numeric value
            // gives 0.
            int.TryParse(_taskBiz.GetTaskConfig("ExamBatchNum"), out batchNum);
            return batchNum;
        }
    }
}
