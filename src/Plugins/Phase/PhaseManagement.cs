/*
 * Answers application notices about the exam phase and the answer-package password. The phase is
 * held in memory and changes only when a BeginExam notice arrives. Password requests first read
 * the task configuration from the Task plugin, then, depending on its VerifyPattern, take the
 * current batch's paper-group password, ask the EvalEngine plugin, or fall back to a fixed
 * default. Both plugin handles are resolved in OnInitiailized, which must run before any password
 * request.
 */
using System;
using System.Collections.Generic;
using UTBase;
using UTBase.Core;
using UTBase.Plugins;
using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Domain.Model;
using RALLAREN.Core.Domain.Model.Task;

namespace RALLAREN.Core.Plugins.Phase
{
    /// <summary>
    /// 考试阶段管理：当前阶段、开考、答卷包密码
    /// </summary>
    public class PhaseManagement : ServicePluginBase
    {
        /// <summary>
        /// Starts in Prepare; the only transition in this class is to Begin, and nothing here moves
        /// it back.
        /// </summary>
        private ExamPhase _phase = ExamPhase.Prepare;
        private PluginHandle _taskHandle;
        private PluginHandle _evalHandle;

        /// <summary>
        /// Resolved once and reused by GetCurrentPassword for every password request.
        /// </summary>
        protected override void OnInitiailized()
        {
            _taskHandle = Core.FindPlugin("Task", "Task");
            _evalHandle = Core.FindPlugin("EvalEngine", "EvalEngine");
        }

        protected override void OnProcessAppNotice(PluginHandle sender, AppNoticeContent content, ref AppNoticeResult result)
        {
            switch (content.Key)
            {
                case (int)Notice4Phase.GetPhase:
                    result.ResetResult(true, "", _phase);
                    break;
                // Sending BeginExam again just re-logs and re-reports Begin; it is not rejected.
                case (int)Notice4Phase.BeginExam:
                    _phase = ExamPhase.Begin;
                    Core.Log(LoggerType.Info, "[Phase] :: 开始考试。");
                    result.ResetResult(true, "", _phase);
                    break;
                case (int)Notice4Phase.GetCurrentPassword:
                    GetCurrentPassword(ref result);
                    break;
                // Keys not handled here go to the base plugin's handling.
                default:
                    base.OnProcessAppNotice(sender, content, ref result);
                    break;
            }
        }

        /// <summary>
        /// 按任务的加密方式获取答卷包密码
        /// </summary>
        private void GetCurrentPassword(ref AppNoticeResult result)
        {
            try
            {
                // If the reply is not a Dictionary<string, string> or lacks a "VerifyPattern"
                // entry, the default-password branch is chosen.
                NoticeResult nr = _taskHandle.SyncNotify(this, new AppNoticeContent((int)Notice4Task.GetConfiguration, null));
                var configs = nr.ResultObj as Dictionary<string, string>;
                string pattern;
                // The stored value is a number cast to the enum; a non-numeric string makes
                // Convert.ToInt32 throw FormatException, which ends in the catch below.
                VerifyPattern verifyPattern = configs != null && configs.TryGetValue("VerifyPattern", out pattern)
                    ? (VerifyPattern)Convert.ToInt32(pattern) : VerifyPattern.DefaultPassWord;
                switch (verifyPattern)
                {
                    case VerifyPattern.Password:
                        nr = _taskHandle.SyncNotify(this, new AppNoticeContent((int)Notice4Task.GetCurrentBatch, null));
                        var batch = nr.ResultObj as ExamBatchInfo;
                        // Without a current batch the result fails with a message and a null
                        // password; otherwise the batch's PaperGroupPwd is returned.
                        result.ResetResult(batch != null, batch != null ? "" : "获取场次信息失败!", batch != null ? batch.PaperGroupPwd : null);
                        break;
                    case VerifyPattern.Dongle:
                        nr = _evalHandle.SyncNotify(this, new AppNoticeContent((int)Notice4EvalEngine.GetVerifyPassword, null));
                        // The EvalEngine reply's success flag, message and object are passed
                        // through unchanged.
                        result.ResetResult(nr.Result, nr.Message, nr.ResultObj);
                        break;
                    // Covers DefaultPassWord and any other enum value, including numbers that
                    // match no named member.
                    default:
                        result.ResetResult(true, "", ConstVars.DefaultPassword);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure from either plugin call or the parsing is logged and turned into a
                // failed result instead of propagating.
                Core.Log(LoggerType.Error, "[Phase] :: 获取答卷包密码失败。Msg:{0}/StackTrace:{1}", ex.Message, ex.StackTrace);
                result.ResetResult(false, "获取答卷包密码失败!", null);
            }
        }
    }
}
