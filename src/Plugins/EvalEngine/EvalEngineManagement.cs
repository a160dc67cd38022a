/*
 * Answers application notices about the dongle. OnProcessAppNotice maps each known notice key to a
 * handler, and each handler except OnInitEngine calls one KernelImpl method and writes the outcome
 * into the caller's AppNoticeResult. Handlers share one shape: log start, call, ResetResult on the
 * existing result, log end. On an exception they log the message and replace result through the
 * ref parameter with a new failed instance. The config and initialization hooks set up the global
 * settings, a SevenZaHelper, the task service and the Task and Paper plugin handles.
 */
using System;
using UTBase;
using RALLAREN.Core.Domain;
using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Domain.Contracts;
using RALLAREN.Core.Widgets.ZipLibrary;
using UTBase.Plugins;

namespace RALLAREN.Core.Plugins.EvalEngine
{
    public class EvalEngineManagement : ServicePluginBase
    {
        private IGlobalVars _globalVars;
        /// <summary>
        /// Filled in OnInitiailized from the core's plugin lookup.
        /// </summary>
        private PluginHandle _taskHandle;
        private PluginHandle _paperHandle;
        /// <summary>
        /// Static, so one instance of this lock object is shared by every instance of the plugin.
        /// </summary>
        private static object _syncTask = new object();
        private static object _evalLock = new object();
        private ITaskBiz _taskBiz;
        private SevenZaHelper _zipFile;

        protected override void OnInitConfigObject(AppConfigObject cfgObj)
        {
            _globalVars = cfgObj as IGlobalVars;
            // The helper gets its executable path from _globalVars.AppDirs.SevenZaPath and is
            // built with CompressLevel.Level9.
            _zipFile = new SevenZaHelper(_globalVars.AppDirs.SevenZaPath, SevenZaHelper.CompressLevel.Level9);
        }

        protected override void OnInitiailized()
        {
            // The as-cast gives null if the utility registered as "TaskDAO" does not implement
            // ITaskBiz.
            _taskBiz = Core.FindUtility("TaskDAO") as ITaskBiz;
            _taskHandle = Core.FindPlugin("Task", "Task", 2001);
            _paperHandle = Core.FindPlugin("Paper", "Paper", 2001);
        }

        protected override void OnProcessAppNotice(PluginHandle sender, UTBase.Core.AppNoticeContent content, ref UTBase.Core.AppNoticeResult result)
        {
            switch (content.Key)
            {
                // Each case runs one handler, and unknown keys fall through to the base class.
                case 120002:
                    //初始化
                    OnInitEngine(ref result);
                    break;
                case 120004:
                    //读取加密锁密码
                    ReadHASPPassword(ref result);
                    break;
                case 120008:
                    //检查加密狗是否存在
                    CheckDongleExist(ref result);
                    break;
                case 120009:
                    // Because of the as-cast, non-string Data reaches the handler as null rather
                    // than throwing here.
                    var initVerifyData = content.Data as string;
                    //验证数据
                    InitVerifyData(initVerifyData, ref result);
                    break;
                case 120010:
                    var verifyDonglePwd = content.Data as string;
                    //检查加密狗密码正确性
                    VerifyDonglePwd(verifyDonglePwd, ref result);
                    break;
                case 120011:
                    //获取加密狗时间
                    GetDongleTime(ref result);
                    break;
                case 120012:
                    //获取加密狗密码
                    GetVerifyPassword(ref result);
                    break;
                default:
                    // Unrecognised keys are passed on so the base plugin can still answer them.
                    base.OnProcessAppNotice(sender, content, ref result);
                    break;
            }
        }

        internal void ReadHASPPassword(ref UTBase.Core.AppNoticeResult result)
        {
            try
            {
                Core.Log(LoggerType.Log, "[EvalEngine] 开始读取加密锁密码");
                var pwd = KernelImpl.ReadPassword();
                // On success the password string is the result payload.
                result.ResetResult(true, "", pwd);
                Core.Log(LoggerType.Log, "[EvalEngine] 结束读取加密锁密码");
            }
            catch (Exception err)
            {
                Core.Log(LoggerType.Error, "[EvalEngine] :: 检测加密锁信息异常msg:{0}", err.Message);
                // Assigning a new object through ref replaces the caller's result; the caller sees
                // only this fixed text, and the inner message goes only to the log.
                result = new UTBase.Core.AppNoticeResult(false, "读取加密锁密码失败", null);
            }
        }

        internal void CheckDongleExist(ref UTBase.Core.AppNoticeResult result)
        {
            try
            {
                Core.Log(LoggerType.Log, "[EvalEngine] :: 检查加密狗存在开始。");
                // Presence is itself the success flag, so an absent dongle gives false with an
                // empty message, while an exception gives false with the text below.
                var exist = Convert.ToBoolean(KernelImpl.CheckDongleExist());
                result.ResetResult(exist, "", null);
                Core.Log(LoggerType.Log, "[EvalEngine]  :: 检查加密狗存在结束。");
            }
            catch (Exception err)
            {
                Core.Log(LoggerType.Error, "[EvalEngine] :: 检查加密狗存在失败msg：{0}。", err.Message);
                result = new UTBase.Core.AppNoticeResult(false, "检查加密狗存在失败", null);
            }
        }

        internal void InitVerifyData(string verifyData, ref UTBase.Core.AppNoticeResult result)
        {
            try
            {
                Core.Log(LoggerType.Log, "[EvalEngine] :: 初始化验证数据开始。");
                // True only when the native Init returned 1; verifyData may be null if the notice
                // Data was not a string.
                var exist = Convert.ToBoolean(KernelImpl.InitVerifyData(verifyData));
                result.ResetResult(exist, "", null);
                Core.Log(LoggerType.Log, "[EvalEngine]  :: 初始化验证数据结束。");
            }
            catch (Exception err)
            {
                Core.Log(LoggerType.Error, "[EvalEngine] :: 初始化验证数据失败msg：{0}。", err.Message);
                result = new UTBase.Core.AppNoticeResult(false, "初始化验证数据失败", null);
            }
        }

        internal void VerifyDonglePwd(string password, ref UTBase.Core.AppNoticeResult result)
        {
            try
            {
                Core.Log(LoggerType.Log, "[EvalEngine] :: 验证加密狗与试卷组密码匹配开始。");
                // The flag is the native comparison result, so a mismatch gives false without
                // raising an exception.
                var exist = KernelImpl.CheckAllPassword(password);
                result.ResetResult(exist, "", null);
                Core.Log(LoggerType.Log, "[EvalEngine]  :: 验证加密狗与试卷组密码匹配结束。");
            }
            catch (Exception err)
            {
                Core.Log(LoggerType.Error, "[EvalEngine] :: 验证加密狗与试卷组密码匹配失败msg：{0}。", err.Message);
                result = new UTBase.Core.AppNoticeResult(false, "验证加密狗与试卷组密码匹配失败", null);
            }
        }

        internal void GetDongleTime(ref UTBase.Core.AppNoticeResult result)
        {
            try
            {
                Core.Log(LoggerType.Log, "[EvalEngine] :: 获取加密狗时间开始。");
                // The payload is the DateTime computed in KernelImpl.GetCurTime, including its
                // fixed hour shift.
                var time = KernelImpl.GetCurTime();
                result.ResetResult(true, "", time);
                Core.Log(LoggerType.Log, "[EvalEngine]  :: 获取加密狗时间结束。");
            }
            catch (Exception err)
            {
                Core.Log(LoggerType.Error, "[EvalEngine] :: 验证加密狗与试卷组密码匹配失败msg：{0}。", err.Message);
                result = new UTBase.Core.AppNoticeResult(false, "验证加密狗与试卷组密码匹配失败", null);
            }
        }

        internal void GetVerifyPassword(ref UTBase.Core.AppNoticeResult result)
        {
            try
            {
                Core.Log(LoggerType.Log, "[EvalEngine] :: 读取加密狗验证密码开始。");
                var pwd = KernelImpl.GetVerifyPassword();
                // Reported as success even when KernelImpl returns its empty-string failure
                // sentinel, so callers must test the payload for "".
                result.ResetResult(true, "", pwd);
                Core.Log(LoggerType.Log, "[EvalEngine]  :: 读取加密狗验证密码结束。");
            }
            catch (Exception err)
            {
                Core.Log(LoggerType.Error, "[EvalEngine] :: 读取加密狗验证密码失败msg：{0}。", err.Message);
                result = new UTBase.Core.AppNoticeResult(false, "读取加密狗验证密码失败", null);
            }
        }

        internal void OnInitEngine(ref UTBase.Core.AppNoticeResult result)
        {
            try
            {
                Core.Log(LoggerType.Log, "[EvalEngine] :: 初始化评测引擎开始。");
                // The try block makes no dongle call, so notice 120002 succeeds whether or not
                // hardware is present; KernelImpl.InitEngine is the method that throws on absence.
                result.ResetResult(true, "", null);
                Core.Log(LoggerType.Log, "[EvalEngine]  :: 初始化评测引擎结束。");
            }
            catch (Exception err)
            {
                Core.Log(LoggerType.Error, "[EvalEngine] :: 初始化评测引擎失败msg：{0}。", err.Message);
                // Reached only if logging or ResetResult throws, since nothing else in the try
                // block can fail.
                result = new UTBase.Core.AppNoticeResult(false, "初始化评测引擎失败", null);
            }
        }
    }
}
