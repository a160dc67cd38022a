/*
 * Handles examinee notices for an exam service plugin. These cover login pre-checks and full
 * logins (by typed ID, fingerprint or face match), logout, answer-package CRC checks, restoring a
 * reconnecting client, seat changes, resume-exam arrangements and several list queries.
 * OnProcessAppNotice maps each notice key to one handler, and handlers report through the ref
 * AppNoticeResult rather than a return value. Handlers get batch, task, phase and configuration
 * from sibling plugins resolved in OnInitiailized, and read or write stored state through the
 * ITaskBiz utility bound in OnInitConfigObject. GetCurBatchExamineeList fills the in-memory face
 * and fingerprint lists that biometric logins search, so it must run before those logins can match
 * anyone. A login is a Request call, which returns examinee details and stops, followed by a
 * Verify call that assigns a paper, records the login and returns FTP locations and the answer
 * password.
 */
namespace RALLAREN.Core.Plugins.Examinee
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using UTBase;
    using UTBase.Core;
    using UTBase.Plugins;
    using RALLAREN.Core.Domain.Common;
    using RALLAREN.Core.Domain.Contracts;
    using RALLAREN.Core.Domain.Model;
    using RALLAREN.Core.Domain.Model.Resource;
    using RALLAREN.Core.Domain.Model.Task;
    using RALLAREN.Core.Widgets.ZipLibrary;

    public class ExamineeManagement : ServicePluginBase
    {
        /// <summary>
        /// Configuration cast from the object passed to OnInitConfigObject; it supplies the
        /// application directories used for photo, answer-package and causation-file paths.
        /// </summary>
        private IGlobalVars _globalVars = null;
        /// <summary>
        /// Label inserted into several rejection messages built in Login, so changing it changes
        /// the text clients see.
        /// </summary>
        private string identityName = "准考证号";
        private static object _syncFtp = new object();
        private static object _syncExaminee = new object();
        /// <summary>
        /// Static, so it serializes the final duplicate-login check and login-set write in Login
        /// across every instance of this plugin in the process.
        /// </summary>
        private static object _synLogin = new object();
        /// <summary>
        /// Handles to sibling plugins resolved by name in OnInitiailized; handlers talk to them
        /// only through SyncNotify and check Result and ResultObj before using a reply.
        /// </summary>
        private PluginHandle _taskHandle = null;
        private PluginHandle _paperHandle = null;
        private PluginHandle _phaseHandle = null;
        private PluginHandle _cmdHandle;
        private PluginHandle _ftpHandle = null;
        private PluginHandle _identifyHandle = null;
        /// <summary>
        /// Per-batch feature lists replaced wholesale by GetCurBatchExamineeList: the face list
        /// when LoginVerify is "2", the fingerprint list when it is "3". OnLoginRequest searches
        /// them and ChangeArrangeCode edits entries in place; until a load runs they are empty.
        /// </summary>
        private List<ExamineeFeaInfo> _faceFeaList = new List<ExamineeFeaInfo>();
        private List<ExamineeFeaInfo> _fingerFeaList = new List<ExamineeFeaInfo>();
        private SevenZaHelper _zipFile;
        /// <summary>
        /// Persistence and lookup service found under the name TaskDAO; nearly every handler reads
        /// or writes examinee and login-set data through it.
        /// </summary>
        private ITaskBiz _taskBiz = null;
        /// <summary>
        /// Exam-data FTP endpoint fetched once at initialization. Its address and credentials are
        /// copied into every FtpInfo that Login hands to clients, and RestoreFlow returns it as is;
        /// it stays null if the IndyFtp request fails.
        /// </summary>
        private FtpInfo _examdataFtp = null;

        protected override void OnInitConfigObject(AppConfigObject cfgObj)
        {
            // The as-cast yields null for a config object of another type, and the next line reads
            // AppDirs from it, so the host must pass an IGlobalVars.
            this._globalVars = cfgObj as IGlobalVars;
            this._zipFile = new SevenZaHelper(_globalVars.AppDirs.SevenZaPath, SevenZaHelper.CompressLevel.Level5);
            // The as-cast leaves _taskBiz null if the utility registered under this name is not an
            // ITaskBiz.
            this._taskBiz = Core.FindUtility("TaskDAO") as ITaskBiz;
        }

        protected override void OnInitiailized()
        {
            // The exam-data FTP settings are requested synchronously here, once; nothing else in
            // this class refreshes _examdataFtp afterwards.
            this._ftpHandle = this.Core.FindPlugin("IndyFtp", "IndyFtp");

            NoticeResult result = this._ftpHandle.SyncNotify(this, new AppNoticeContent((int)Notice4IndyFtp.GetExamDataFtp, null));
            if (result.Result && result.ResultObj != null)
            {
                _examdataFtp = result.ResultObj as FtpInfo;
            }
            this._taskHandle = this.Core.FindPlugin("Task", "Task");
            this._paperHandle = this.Core.FindPlugin("Paper", "Paper");
            this._phaseHandle = this.Core.FindPlugin("Phase", "Phase");
            this._cmdHandle = this.Core.FindPlugin("Command", "Command");
            this._identifyHandle = this.Core.FindPlugin("IdentifyCheck","IdentifyCheck");
        }

        /// <summary>
        /// Routes a notice by its integer key to one handler. Payload shapes differ by key: a typed
        /// object, a plain string, a string dictionary, a JSON string or an integer. Keys not
        /// listed fall through to the base class.
        /// </summary>
        protected override void OnProcessAppNotice(PluginHandle sender, AppNoticeContent content, ref AppNoticeResult result)
        {
            string examineeId = null;
            switch (content.Key)
            {
                case (int)Notice4Examinee.LoginRequest:
                    this.OnLoginRequest(content.Data as LoginRequestParams, ref result);
                    break;
                case (int)Notice4Examinee.Login:
                    this.OnLogon(content.Data as LoginParams, ref result);
                    break;
                case (int)Notice4Examinee.Logout:
                    // The logout payload is the examinee ID string itself; a non-string payload
                    // becomes null through the as-cast.
                    examineeId = content.Data as string;
                    this.OnLogout(examineeId, ref result);
                    break;
                case (int)Notice4Examinee.VerifyAnswer:
                    // The dictionary must hold TaskID, BatchNum, ExamineeID and CrcCode; a missing
                    // key throws KeyNotFoundException, and BatchNum must parse as a decimal
                    // integer. Both happen here, before OnVerifyAnswer's own try block.
                    Dictionary<string, string> p = content.Data as Dictionary<string, string>;
                    string taskId = p["TaskID"];
                    string batchNum = p["BatchNum"];
                    examineeId = p["ExamineeID"];
                    string crc = p["CrcCode"];
                    this.OnVerifyAnswer(taskId, int.Parse(batchNum), examineeId, crc, ref result);
                    break;
                case (int)Notice4Examinee.ClearLogin:
                    ClearLogin(ref result);
                    break;
                case (int)Notice4Examinee.SaveClientBehavior:
                    // Data is turned back into text with ToString and parsed as JSON, so the
                    // payload must be a JSON string or an object whose ToString yields that JSON.
                    SaveClientBehavior(JsonConvert.DeserializeObject<ClientBehaviorInfo>(content.Data.ToString()), ref result);
                    break;
                case (int)Notice4Examinee.GetCausationList:
                    GetCausationList(ref result);
                    break;
                case (int)Notice4Examinee.RestoreFlow:
                    Dictionary<string, string> p1 = content.Data as Dictionary<string, string>;
                    examineeId = p1["ExamineeID"];
                    this.RestoreFlow(examineeId,ref result);
                    break;
                case (int)Notice4Examinee.ChangeArrangeCode:
                    ChangeArrangeCode(content.Data as SeatChangeInfo, ref result);
                    break;
                case (int)Notice4Examinee.GetCurBatchRetakedStudents:
                    // Convert.ToInt32 accepts a boxed integer or a numeric string as the batch
                    // number.
                    GetCurBatchRetakedStudents(Convert.ToInt32(content.Data), ref result);
                    break;
                case (int)Notice4Examinee.ResumeExam:
                    ResumeExam(content.Data as List<ExamineeInfo>, ref result);
                    break;
                case (int)Notice4Examinee.GetSuspendStuList:
                    GetSuspendStuList(ref result);
                    break;
                case (int)Notice4Examinee.GetCurBatchExamineeList:
                    // Only ExamBatchNum is read from this dictionary; it is passed on as a string
                    // because GetCurBatchExamineeList decides whether to parse it.
                    Dictionary<string, string> p2 = content.Data as Dictionary<string, string>;
                    string examBatchNum = p2["ExamBatchNum"];
                    GetCurBatchExamineeList(examBatchNum, ref result);
                    break;
                default:
                    base.OnProcessAppNotice(sender, content, ref result);
                    break;
            }
        }
        /// <summary>
        /// Rebuilds what a reconnecting exam client needs: the examinee record for the current
        /// batch plus the exam-data FTP endpoint. SeatCode is overwritten from the login set, so a
        /// logged-in examinee reports the machine (EcpId) it logged in on and one without an entry
        /// reports an empty seat.
        /// </summary>
        internal void RestoreFlow(string examineeId, ref AppNoticeResult result)
        {
            try
            {
                // The current batch is fetched from the task plugin on every call, so the lookup
                // targets whichever batch that plugin reports at that moment.
                NoticeResult nr = this._taskHandle.SyncNotify(this, new AppNoticeContent((int)Notice4Task.GetCurrentBatch, null));
                if (!nr.Result || nr.ResultObj == null)
                {
                    result.ResetResult(false, "获取场次信息失败!", null);
                    return;
                }
                ExamBatchInfo batchInfo = nr.ResultObj as ExamBatchInfo;
                ExamineeInfo examInfo = this._taskBiz.FindExaminee(batchInfo.BatchNum, examineeId) as ExamineeInfo;
                if (examInfo == null)
                {
                    result.ResetResult(false, "获取考生信息失败!", null);
                    return;
                }
                LoginedSetInfo loginSet = _taskBiz.GetLoginedSetInfo(examineeId);
                if (loginSet != null)
                    examInfo.SeatCode = loginSet.EcpId;
                else
                    examInfo.SeatCode = "";
                result.ResetResult(true, "", new ClientRestoreInfo { Ftp = this._examdataFtp, Examinee = examInfo });
            }
            catch (System.Exception ex)
            {
                this.Core.Log(LoggerType.Error, "考试机恢复连接!{0}\r\n{1}", new object[] { ex.Message, ex.StackTrace });
                result.ResetResult(false, "考试机恢复连接!", null);
            }
        }

        /// <summary>
        /// Passes the deserialized client behaviour record straight to ClientLog; any exception
        /// there is logged and turned into a failed result.
        /// </summary>
        internal void SaveClientBehavior(ClientBehaviorInfo content, ref AppNoticeResult result)
        {
            try
            {
                this._taskBiz.ClientLog(content);
                result.ResetResult(true, "保存考试机状态成功!", null);
            }
            catch (System.Exception x)
            {
                this.Core.Log(LoggerType.Error, "保存考试机状态失败!{0}\r\n{1}", new object[] { x.Message, x.StackTrace });
                result.ResetResult(false, "保存考试机状态失败!", null);
            }
        }
        /// <summary>
        /// Reads the causation list from the XML file at CausationXmlPath on every call and returns
        /// it as a JSON string. An empty list is reported as failure, the same as a read error.
        /// </summary>
        internal void GetCausationList(ref AppNoticeResult result)
        {
            try
            {
                this.Core.Log(LoggerType.Trace, "获取资格原因列表",new object[0]);
                CausationXmlInfo causationXml = CausationXmlInfo.CreateInstance(this._globalVars.AppDirs.CausationXmlPath);
                if (causationXml.Causations.Count > 0)
                {
                    result.ResetResult(true, "获取资格原因列表成功!", JsonConvert.SerializeObject(causationXml.Causations));
                }
                else
                {
                    this.Core.Log(LoggerType.Trace, "取消资格原因列表为空", new object[0]);
                    result.ResetResult(false, "获取资格原因列表失败!", null);
                }
            }
            catch (System.Exception x)
            {
                this.Core.Log(LoggerType.Error, "获取资格原因列表失败!{0}\r\n{1}", new object[] { x.Message, x.StackTrace });
                result.ResetResult(false, "获取资格原因列表失败!", null);
            }
        }
        /// <summary>
        /// Loads biometric data for a batch so later logins can be matched. The configuration
        /// decides both the batch number and the kind of data. With ExamCategory "1" the argument
        /// is ignored and 0 is passed; otherwise it is parsed, so "5" gives 5 and a non-numeric
        /// string throws into the catch below.
        /// </summary>
        internal void GetCurBatchExamineeList(string batchNum, ref AppNoticeResult result)
        {
            try
            {
                NoticeResult nr= _taskHandle.SyncNotify(this,new AppNoticeContent((int)Notice4Task.GetConfiguration, null));
                if (!nr.Result || nr.ResultObj == null)
                {
                    result.ResetResult(false, "获取任务考试模式失败!", null);
                    return;
                }
                var examPatternDic = nr.ResultObj as Dictionary<string, string>;
                var bNum = 0;
                //随到随考
                if (!examPatternDic.ContainsKey("ExamCategory") || examPatternDic["ExamCategory"] != "1")
                    bNum = int.Parse(batchNum);
                // LoginVerify "2" reloads the face list and "3" reloads the fingerprint list; any
                // other value loads nothing and still reports success, leaving both lists as they
                // were.
                if (examPatternDic.ContainsKey("LoginVerify") && examPatternDic["LoginVerify"] == "2")
                {
                    _faceFeaList = _taskBiz.GetCurBatchExamineeFaceFeaList(bNum);
                }
                else if (examPatternDic.ContainsKey("LoginVerify") && examPatternDic["LoginVerify"] == "3")
                {
                    // Fingerprint templates are also registered with the identify plugin.
                    // Fingerprint login asks that plugin for a match ID and then looks the ID up
                    // in this list. An empty list skips registration.
                    _fingerFeaList = _taskBiz.GetCurBatchExamineeFingerFeaList(bNum);
                    if (_fingerFeaList.Count > 0)
                    {
                        nr = _identifyHandle.SyncNotify(this, new AppNoticeContent((int)Notice4IdentifyCheck.AddFingerTmp, _fingerFeaList, null));
                        if (!nr.Result)
                        {
                            result.ResetResult(false, "设置指纹特征模板数据失败!", null);
                            return;
                        }
                    }
                }
                result.ResetResult(true, "获取考生认证信息成功!", null);
            }
            catch (System.Exception ex)
            {
                this.Core.Log(LoggerType.Error, "获取考生列表失败!{0}\r\n{1}", new object[] { ex.Message, ex.StackTrace });
                result.ResetResult(false, "获取考生列表失败!", null);
            }
        }
        /// <summary>
        /// Empties the whole login set, so the duplicate-login check in Login finds no entry for
        /// anyone until they log in again.
        /// </summary>
        internal void ClearLogin(ref AppNoticeResult result)
        {
            try
            {
                this.Core.Log(LoggerType.Trace, "清空登录列表",new object[0]);
                this._taskBiz.ClearLoginedSet();
                result.ResetResult(true, "清空登录列表失败!", null);
            }
            catch (System.Exception ex)
            {
                this.Core.Log(LoggerType.Error, "清空登录列表时失败!{0}\r\n{1}", new object[] { ex.Message, ex.StackTrace });
                result.ResetResult(false, "清空登录列表失败!", null);
            }
        }
        /// <summary>
        /// A client's confirming login: runs Login in Verify mode, which assigns a paper and
        /// records the login.
        /// </summary>
        internal void OnLogon(LoginParams args, ref AppNoticeResult result)
        {
            Login(LoginAction.Verify, args.ExamineeID, args.EcpID,args.EcpKey,ref result);
        }
        /// <summary>
        /// Resolves which examinee is asking to log in, then runs Login in Request mode. Any type
        /// other than fingerprint or face uses the typed-in ID directly. The two biometric types
        /// first turn a captured feature into an ExamLoginId using the lists loaded by
        /// GetCurBatchExamineeList.
        /// </summary>
        internal void OnLoginRequest(LoginRequestParams args, ref AppNoticeResult result)
        {
            //准考证号登录
            if (args.LoginType != LoginVerify.FingerFea && args.LoginType != LoginVerify.FaceFea)
            {
                Login(LoginAction.Request, args.ExamineeID, args.EcpID, args.EcpKey, ref result);
            }
            //指纹登录
            if (args.LoginType == LoginVerify.FingerFea)
            {
                
                // The identify plugin matches the captured fingerprint against the templates
                // registered by GetCurBatchExamineeList; its ResultObj is unboxed as an int ID.
                NoticeResult nr = _identifyHandle.SyncNotify(this, new AppNoticeContent((int)Notice4IdentifyCheck.IdentifyFingerTmp, args.FingerFea));
                if (!nr.Result || nr.ResultObj == null)
                {
                    result.ResetResult(false, "获取指纹识别数据失败!", null);
                    return;
                }
                int fingerId = (int)nr.ResultObj;
                // The ID is mapped back to an examinee through the same list; the login uses
                // ExamLoginId, while the log line shows ExamineeId.
                ExamineeFeaInfo examineeInfo = _fingerFeaList.Find(ef => ef.Id == fingerId);
                if (examineeInfo == null)
                {
                    result.ResetResult(false, "未找到合法的考生信息!", null);
                    return;
                }
                this.Core.Log(LoggerType.Info, "获取指纹识别数据成功:{0}。", examineeInfo.ExamineeId);
                Login(LoginAction.Request, examineeInfo.ExamLoginId, args.EcpID, args.EcpKey, ref result);
            }
            //人脸识别登录
            if (args.LoginType == LoginVerify.FaceFea)
            {
                // Declared outside the try so the finally block frees the unmanaged copy of the
                // captured feature on every exit path, including the early returns.
                IntPtr loginFaceFea = IntPtr.Zero;
                try
                {
                    string examineeId = "";
                    IntPtr matchFaceFea = IntPtr.Zero;
                    // The buffer size is four bytes per element, so a 512-element feature needs
                    // 2048 bytes.
                    int loginFaceFeaLen = 4 * args.FaceFea.Length;
                    loginFaceFea = Marshal.AllocHGlobal(loginFaceFeaLen);
                    Marshal.Copy(args.FaceFea, 0, loginFaceFea, args.FaceFea.Length);
                    float finalScore = 0.0f;
                    NoticeResult noticeResult = _taskHandle.SyncNotify(this, new AppNoticeContent((int)Notice4Task.GetConfiguration, null));
                    if (!noticeResult.Result || noticeResult.ResultObj == null)
                    {
                        result.ResetResult(false, "获取任务配置失败!", null);
                        return;
                    }
                    var examPatternDic = noticeResult.ResultObj as Dictionary<string, string>;
                    // Every loaded candidate is compared in turn, each through its own unmanaged
                    // buffer. The best score and its ExamLoginId are kept. The test is strict, so
                    // on equal scores the earlier candidate wins: with scores 0.6, 0.8, 0.8 the
                    // second candidate is kept.
                    foreach (var item in _faceFeaList)
                    {
                        int matchFaceFeaLen = 4 * item.FaceFea.Length;
                        matchFaceFea = Marshal.AllocHGlobal(matchFaceFeaLen);
                        Marshal.Copy(item.FaceFea, 0, matchFaceFea, item.FaceFea.Length);
                        float score = 0.0f;
                        CmpFaceFeaParams cmpFaceFeatParams = new CmpFaceFeaParams();
                        cmpFaceFeatParams.LoginFaceFea = loginFaceFea;
                        cmpFaceFeatParams.MatchFaceFea = matchFaceFea;
                        noticeResult = _identifyHandle.SyncNotify(this, new AppNoticeContent((int)Notice4IdentifyCheck.CmpFaceFea, cmpFaceFeatParams));
                        // Freed before the result check, so the early return on a failed
                        // comparison does not keep this buffer.
                        Marshal.FreeHGlobal(matchFaceFea);
                        if (!noticeResult.Result || noticeResult.ResultObj == null)
                        {
                            result.ResetResult(false, "获取人脸对比分数失败!", null);
                            return;
                        }
                        score = (float)noticeResult.ResultObj;
                        if (score > finalScore)
                        {
                            finalScore = score;
                            examineeId = item.ExamLoginId;
                        }
                    }
                    // The pass line defaults to 1.0 unless the configuration supplies
                    // PhotoCheckPassLine, and the best score must be strictly above it: with 0.7,
                    // a score of 0.8 logs in and 0.7 is refused. An empty face list leaves the
                    // best score at 0 and the ID empty, so it is refused for any pass line of 0 or
                    // more.
                    double passLine = 1.0;
                    if(examPatternDic.ContainsKey("PhotoCheckPassLine"))
                        passLine = Convert.ToDouble(examPatternDic["PhotoCheckPassLine"]);
                    if (finalScore > passLine)
                    {
                        this.Core.Log(LoggerType.Info, "人脸特征对比通过,最大对比分数为:{0}。", finalScore);
                        Login(LoginAction.Request, examineeId, args.EcpID, args.EcpKey, ref result);
                    }
                    else
                    {
                        this.Core.Log(LoggerType.Info, "人脸特征对比未通过,最大对比分数为:{0}。", finalScore);
                        result.ResetResult(false, "人脸特征对比未通过", null);
                    }
                }
                catch (Exception ex)
                {
                    this.Core.Log(LoggerType.Error, "[OnLoginRequest] :<人脸识别登录>人脸识别登录处理异常msg:{0}{1}", new object[] { ex.Message, ex.StackTrace });
                    result.ResetResult(false, "人脸特征对比出现异常", null);
                }
                finally
                {
                    Marshal.FreeHGlobal(loginFaceFea);
                }
            }
        }
        /// <summary>
        /// Shared core of both login steps. It gathers phase, current batch, task and
        /// configuration, checks the examinee may log in under the active exam pattern, and rejects
        /// a login held under another machine key. Request mode then returns examinee and photo
        /// details and stops. Verify mode assigns and generates a paper, records the login under a
        /// lock, and backs up or sets aside old answer files. It then returns FTP locations and the
        /// answer password. Exceptions become a generic failure, and the finally block logs elapsed
        /// time.
        /// </summary>
        private void Login(LoginAction action, string examineeId,int ecpId,string ecpKey, ref AppNoticeResult result)
        {
            this.Core.Log(LoggerType.Trace, "[Examinee] :: 【{0}】<请求登录>开始...", new object[] { examineeId });
            System.DateTime current = System.DateTime.Now;
            try
            {
                // 获取考试阶段
                ExamineeInfo examineeInfo = null;
                // The phase reply is cast directly to ExamPhase; it decides whether logins are
                // open (Begin) and whether a resuming examinee keeps the earlier paper.
                NoticeResult nr1 = this._phaseHandle.SyncNotify(this, new AppNoticeContent((int)Notice4Phase.GetPhase, null));
                var currentPhase = (ExamPhase)nr1.ResultObj;
                // 获取当前场次
                NoticeResult nr = this._taskHandle.SyncNotify(this, new AppNoticeContent((int)Notice4Task.GetCurrentBatch, null));
                if (!nr.Result || nr.ResultObj == null)
                {
                    result.ResetResult(false, "获取场次信息失败!", null);
                    return;
                }
                ExamBatchInfo batchInfo = nr.ResultObj as ExamBatchInfo;

                nr = this._taskHandle.SyncNotify(this, new AppNoticeContent((int)Notice4Task.GetCurrentTask, null));
                if (!nr.Result || nr.ResultObj == null)
                {
                    result.ResetResult(false, "获取任务信息失败!", null);
                    return;
                }
                RALLAREN.Core.Domain.Model.ExamInfo.TaskInfo task = nr.ResultObj as RALLAREN.Core.Domain.Model.ExamInfo.TaskInfo;


                nr = this._taskHandle.SyncNotify(this, new AppNoticeContent((int)Notice4Task.GetConfiguration, null));
                if (!nr.Result || nr.ResultObj == null)
                {
                    result.ResetResult(false, "获取任务考试模式失败!", null);
                    return;
                }
                // Configuration values are strings; flags such as ExamCategory, BindSeatCode and
                // LoginVerify are compared as the text "1", "2" or "3", not as numbers.
                var examPatternDic = nr.ResultObj as Dictionary<string, string>;
                #region 断点续考
                List<ExamineeInfo> examineeInfos;
                bool isRetake;
                //随到随考
                if (RALLAREN.Core.Domain.Common.ConstVars.AppSettings.ExamPattern == ExamPattern.Randpattern)
                {
                    // Under the global Randpattern setting the examinee must be in the current
                    // batch and logins are open only in the Begin phase. Anyone already in the
                    // Success state is refused. A resume-exam flag only adds a log line here.
                    examineeInfo = _taskBiz.FindExamineeForLogin(batchInfo.BatchNum, examineeId);
                    if (examineeInfo == null)
                    {
                        this.Core.Log(LoggerType.Warn, "[Examinee] :: 【{0}】<请求登录>考生{0}不在当前场次{1}中", new object[] { examineeId, batchInfo.BatchNum });
                        result.ResetResult(false, "该" + this.identityName + "不存在", "");
                        return;
                    }
                    if (currentPhase == ExamPhase.Begin && examineeInfo.ResultFlag == (int)ResultFlag.ResumeExam)
                    {
                        this.Core.Log(LoggerType.Warn, "[Examinee] :: 【{0}】<请求登录>考生{0}为断点续考", new object[] { examineeId });
                    }
                    else if (currentPhase != ExamPhase.Begin)
                    {
                        result.ResetResult(false, "禁止登陆,请等待监考机指令", null);
                        return;
                    }
                    if (examineeInfo.ExamState == (int)ExamState.Success)
                    {
                        this.Core.Log(LoggerType.Warn, "[Examinee] :: 【{0}】<请求登录>考生{0}已经考试成功状态", new object[] { examineeId });
                        result.ResetResult(false, "该考生已经完成考试", "");
                        return;
                    }
                }
                else
                {
                    // Category "1" looks the ID up across batches and takes the first enabled
                    // record, which may belong to another batch; Verify later moves it into the
                    // current one. Outside Begin the login is refused. In Begin, a record that is
                    // not resuming, not UnLogin and not flagged Retake is refused as finished.
                    if (examPatternDic.ContainsKey("ExamCategory") && examPatternDic["ExamCategory"] == "1")
                    {
                        examineeInfos = _taskBiz.FindExaminees(examineeId);
                        if (examineeInfos.Count == 0)
                        {
                            this.Core.Log(LoggerType.Warn, "[Examinee] :: 【{0}】<请求登录>考生{0}不符合随到随考模式要求，当前场次：{1}", new object[] { examineeId, batchInfo.BatchNum });
                            result.ResetResult(false, "该" + this.identityName + "不存在", "");
                            return;
                        }
                        examineeInfo = examineeInfos.Find(e => e.Enabled);
                        if (examineeInfo == null)
                        {
                            this.Core.Log(LoggerType.Warn, "[Examinee] :: 【{0}】<请求登录>考生{0}处于禁用状态", new object[] { examineeId });
                            result.ResetResult(false, "该" + this.identityName + "已被更换到其他场次", "");
                            return;
                        }
                        var any = _taskBiz.FindExaminee(batchInfo.BatchNum, examineeId);
                        if (currentPhase == ExamPhase.Begin && examineeInfo.ResultFlag == (int)ResultFlag.ResumeExam)
                        {
                            this.Core.Log(LoggerType.Warn, "[Examinee] :: 【{0}】<请求登录>考生{0}为断点续考", new object[] { examineeId });
                        }
                        else
                        {
                            if (currentPhase != ExamPhase.Begin)
                            {
                                result.ResetResult(false, "禁止登陆,请等待监考机指令", null);
                                return;
                            }
                            if (examineeInfo.ExamState != (int)ExamState.UnLogin && examineeInfo.ResultFlag != (int)ResultFlag.Retake)
                            {
                                this.Core.Log(LoggerType.Warn, "[Examinee] :: 【{0}】<请求登录>考生{0}已经考试成功状态", new object[] { examineeId });
                                result.ResetResult(false, "该考生已经完成考试", "");
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Other categories need a record in the current batch that is still
                        // enabled; a disabled record is refused with the moved-to-another-batch
                        // message.
                        examineeInfo = _taskBiz.FindExamineeForLogin(batchInfo.BatchNum, examineeId) ;
                        if (examineeInfo == null)
                        {
                            this.Core.Log(LoggerType.Warn, "[Examinee] :: 【{0}】<请求登录>考生{0}不在当前场次{1}中", new object[] { examineeId, batchInfo.BatchNum });
                            result.ResetResult(false, "该" + this.identityName + "不存在", "");
                            return;
                        }
                        if(!examineeInfo.Enabled)
                        { 
                            this.Core.Log(LoggerType.Warn, "[Examinee] :: 【{0}】<请求登录>考生{0}处于禁用状态", new object[] { examineeId });
                            result.ResetResult(false, "该" + this.identityName + "已被更换到其他场次", "");
                            return;
                        }
                    }
                    //按机位入座
                    if (examPatternDic.ContainsKey("BindSeatCode") && examPatternDic["BindSeatCode"] == "1")
                    {
                        // With BindSeatCode "1", a current-batch examinee who is neither retaking
                        // nor resuming must sit at the arranged machine. ArrangedCode is converted
                        // to an integer and compared with ecpId, so "07" matches machine 7.
                        // Records from other batches skip this check.
                        isRetake = _taskBiz.IsRetake(batchInfo.BatchNum, examineeId);
                        if (examineeInfo.BatchNum == batchInfo.BatchNum && !isRetake && examineeInfo.ResultFlag != (int)RALLAREN.Core.Domain.Model.Task.ResultFlag.ResumeExam && Convert.ToInt32(examineeInfo.ArrangedCode) != ecpId)
                        {
                            this.Core.Log(LoggerType.Warn, "[Examinee] :: 【{0}】<请求登录>考生{0}未按指定机器号入座", new object[] { examineeId });
                            result.ResetResult(false, "该考生未按指定机器号入座", "");
                            return;
                        }
                    }
                }
                #endregion

                // A login-set entry with a different EcpKey blocks the login unless the examinee
                // is resuming; the same key may log in again. This check is repeated under the
                // lock in Verify mode.
                LoginedSetInfo loginSet = this._taskBiz.GetLoginedSetInfo(examineeId);

                if (loginSet != null && examineeInfo.ResultFlag != (int)ResultFlag.ResumeExam && loginSet.EcpKey != ecpKey)
                {
                    this.Core.Log(LoggerType.Warn, "[Examinee] :: 【{0}】<请求登录>考生{0}已经登录过了。EcpKey：{1}", new object[] { examineeId, loginSet.EcpKey });
                    result = new AppNoticeResult(false, "该" + this.identityName + "已经被登录", null);
                    return;
                }
                // Feature data is blanked before the record leaves this method: the Request result
                // and the LooseLogin command both carry it.
                examineeInfo.PhotoFea = "";
                examineeInfo.FingerFea = "";
                // Request mode ends here, before any paper is assigned or any login is recorded.
                if (action == LoginAction.Request)
                {
                    // 肖像
                    FtpInfo ftpInfo = new FtpInfo();
                    // The photo location is a fresh FtpInfo with the exam-data credentials and the
                    // photo's relative path; when the photo is not on local disk under
                    // ExamDataPath the path is set empty.
                    ftpInfo.IP = _examdataFtp.IP;
                    ftpInfo.Port = _examdataFtp.Port;
                    ftpInfo.UserName = _examdataFtp.UserName;
                    ftpInfo.Password = _examdataFtp.Password;
                    ftpInfo.Path = Path.Combine(this._globalVars.AppDirs.GetPhotosRelativePath(), examineeInfo.Photograph);
                    if (!File.Exists(Path.Combine(_globalVars.AppDirs.ExamDataPath, ftpInfo.Path)))
                    {
                        ftpInfo.Path = "";
                    }


                    ExamineeDetail ed = new ExamineeDetail();
                    PhotoConfigInfo photoConfig = new PhotoConfigInfo();
                    // VenueCode and ExamRoomId are read with the indexer, so configuration without
                    // them throws and the outer catch returns a generic failure.
                    photoConfig.VenueCode = examPatternDic["VenueCode"];
                    photoConfig.ExamRoomId = examPatternDic["ExamRoomId"];
                    photoConfig.BatchNum = batchInfo.BatchNum.ToString();
                    ed.ExamineeInfo = examineeInfo;
                    ed.PhotoFtpInfo = ftpInfo;
                    ed.PhotoConfigInfo = photoConfig;
                    result.ResetResult(true, "允许登录", ed);
                    return;
                }

                // Resuming in the Begin phase reuses the examinee's previous PaperCode; otherwise
                // an empty code is sent and the paper plugin picks one. The assigned PaperInfo is
                // then passed to GeneratePaper.
                nr1 = this._paperHandle.SyncNotify(this, new AppNoticeContent((int)Notice4Paper.AssignPaper, new AssignPaperParams(){ExamineeID = examineeId, EcpID = ecpId, PaperCode = (currentPhase == ExamPhase.Begin && examineeInfo.ResultFlag == (int)ResultFlag.ResumeExam) ? examineeInfo.PaperCode : "" }));
                if (!nr1.Result)
                {
                    result.ResetResult(false, "分配试卷失败", null);
                    return;
                }
                PaperInfo paperInfo = (PaperInfo)nr1.ResultObj;
                nr1 = this._paperHandle.SyncNotify(this, new AppNoticeContent((int)Notice4Paper.GeneratePaper, paperInfo));
                if (!nr1.Result)
                {
                    result.ResetResult(false, "组卷失败", null);
                    return;
                }

                // Paper assignment above runs unlocked, so two requests for one examinee can both
                // pass the first duplicate check. Repeating it inside the static lock means a
                // request with a different key is refused once another has added its entry.
                lock (_synLogin)
                {
                    loginSet = this._taskBiz.GetLoginedSetInfo(examineeId);


                    if (loginSet != null && examineeInfo.ResultFlag != (int)ResultFlag.ResumeExam && loginSet.EcpKey != ecpKey)
                    {
                        this.Core.Log(LoggerType.Warn, "[Examinee] :: 【{0}】<请求登录>考生{0}已经登录过了。EcpKey：{1}", new object[] { examineeId, loginSet.EcpKey });
                        result = new AppNoticeResult(false, "该" + this.identityName + "已经被登录", null);
                        return;
                    }
                    // A record found in another batch (the category "1" path) is moved to the
                    // current batch through the task plugin, and its local BatchNum is updated to
                    // match. The record is then broadcast as a LooseLogin command on the
                    // ShellCmdList channel; the command's result is not checked.
                    if (examineeInfo.BatchNum != batchInfo.BatchNum)
                    {
                        //将随到随考考生设置为当前场次考生
                        List<BatchChangeInfo> batchChangeInfos = new List<BatchChangeInfo>();
                        batchChangeInfos.Add(new BatchChangeInfo { ExamineeId = examineeInfo.ExamineeId, OldBatchNum = examineeInfo.BatchNum, NewBatchNum = batchInfo.BatchNum });

                        nr = this._taskHandle.SyncNotify(this, new AppNoticeContent((int)Notice4Task.ChangeExamineeBatch, batchChangeInfos));
                        if (!nr.Result)
                        {
                            result.ResetResult(false, "调整随到随考考生场次失败!", null);
                            return;
                        }
                        examineeInfo.BatchNum = batchInfo.BatchNum;
                        //同步考生到其他考试机
                        NetCommandParams ncp = new NetCommandParams();
                        ncp.Channel = "ShellCmdList";
                        ncp.Name = "LooseLogin";
                        ncp.Data = JsonConvert.SerializeObject(examineeInfo);
                        nr = _cmdHandle.SyncNotify(this, new AppNoticeContent((int)Notice4Command.SendCommand, ncp));
                    }
                    // A resuming examinee's old entry is removed first so the new one carries this
                    // machine's ID and key.
                    if (examineeInfo.ResultFlag == (int)ResultFlag.ResumeExam)
                    {
                        this._taskBiz.DeleteLoginedSet(examineeId);
                    }
                    this._taskBiz.AddLoginedSet(examineeId, ecpId.ToString(), ecpKey);
                }
                // 备份数据
                try
                {
                    // Copies any existing answer package into the same folder, named
                    // {ExamineeId}.oef_ plus a yyyyMMddHHmmss timestamp. A failure here is only
                    // logged and does not stop the login.
                    var examineeAnswerPackage = _globalVars.AppDirs.GetOefFile(examineeInfo.ExamineeId);
                    if (File.Exists(examineeAnswerPackage))
                    {
                        var backPackage = Path.Combine(examineeAnswerPackage.Substring(0, examineeAnswerPackage.LastIndexOf(Path.DirectorySeparatorChar)), string.Format("{0}.oef_{1}", examineeInfo.ExamineeId, DateTime.Now.ToString("yyyyMMddHHmmss")));
                        File.Copy(examineeAnswerPackage, backPackage);
                    }
                }
                catch (Exception e)
                {
                    this.Core.Log(LoggerType.Warn, "[Examinee] :: 【{0}】<确认登录>备份考生数据时发生异常！{1}", new object[] { examineeId, e.Message});
                }

                // Paths handed to the client are relative to the exam-data FTP root. The
                // face-photo path is built with backslashes: ManagerCenterId 3, TaskId T1,
                // BatchNum 2 and ExamineeId E9 give 3\T1\Photos\Exam\2\E9.
                string examineeRelativeRootPath = _globalVars.AppDirs.GetExamineeRelativeRootPath(examineeInfo.ExamineeId);
                string examineeRelativeLogPath = _globalVars.AppDirs.GetExamineeRelativeLogPath();
                string paperRelativePath = _globalVars.AppDirs.GetOeeRelativeFile(paperInfo.Code);
                string facePhotoPath = string.Format(@"{0}\{1}\{2}\{3}\{4}", task.ManagerCenterId,task.TaskId,"Photos\\Exam", batchInfo.BatchNum, examineeInfo.ExamineeId);
                // Five FtpInfo objects share the exam-data address and credentials and differ only
                // by path: the paper file, the answer root, the log folder, a cache folder under
                // the answer root and the face-photo folder.
                LoginResponseDetail lrd = new LoginResponseDetail();
                lrd.PaperCode = paperInfo.Code;
                lrd.TaskInfo = task;
                lrd.BatchCode = batchInfo.BatchCode;
                lrd.PaperFtpInfo = new FtpInfo();
                lrd.PaperFtpInfo.IP = _examdataFtp.IP;
                lrd.PaperFtpInfo.Port = _examdataFtp.Port;
                lrd.PaperFtpInfo.UserName = _examdataFtp.UserName;
                lrd.PaperFtpInfo.Password = _examdataFtp.Password;
                lrd.PaperFtpInfo.Path = paperRelativePath;
                
                lrd.AnswerFtpInfo = new FtpInfo();
                lrd.AnswerFtpInfo.IP = _examdataFtp.IP;
                lrd.AnswerFtpInfo.Port = _examdataFtp.Port;
                lrd.AnswerFtpInfo.UserName = _examdataFtp.UserName;
                lrd.AnswerFtpInfo.Password = _examdataFtp.Password;
                lrd.AnswerFtpInfo.Path = examineeRelativeRootPath;
                lrd.LogFtpInfo = new FtpInfo();
                lrd.LogFtpInfo.IP = _examdataFtp.IP;
                lrd.LogFtpInfo.Port = _examdataFtp.Port;
                lrd.LogFtpInfo.UserName = _examdataFtp.UserName;
                lrd.LogFtpInfo.Password = _examdataFtp.Password;
                lrd.LogFtpInfo.Path = examineeRelativeLogPath;
                
                lrd.TempAnswerFtpInfo = new FtpInfo();
                lrd.TempAnswerFtpInfo.IP = _examdataFtp.IP;
                lrd.TempAnswerFtpInfo.Port = _examdataFtp.Port;
                lrd.TempAnswerFtpInfo.UserName = _examdataFtp.UserName;
                lrd.TempAnswerFtpInfo.Password = _examdataFtp.Password;
                lrd.TempAnswerFtpInfo.Path = Path.Combine(examineeRelativeRootPath, "cache");
                
                lrd.FacePhotoFtpInfo = new FtpInfo();
                lrd.FacePhotoFtpInfo.IP = _examdataFtp.IP;
                lrd.FacePhotoFtpInfo.Port = _examdataFtp.Port;
                lrd.FacePhotoFtpInfo.UserName = _examdataFtp.UserName;
                lrd.FacePhotoFtpInfo.Password = _examdataFtp.Password;
                lrd.FacePhotoFtpInfo.Path = facePhotoPath;
                // A resuming examinee is told to continue from {ExamineeId}.oef. A fresh start
                // moves cached .jpg face photos into a new subfolder named by a yyyyMMddHHmmssff
                // timestamp. It also renames the existing answer package by appending a timestamp
                // and deletes the cached package, so no earlier answers remain at the expected
                // paths.
                lrd.ResumeExam = (examineeInfo.ResultFlag == (int)ResultFlag.ResumeExam);
                if (lrd.ResumeExam)
                {
                    lrd.AnswerZip = examineeInfo.ExamineeId + ".oef";
                }
                else
                {
                    //转存考试机考生照片缓存
                    string facePhotoCachePath = Path.Combine(_globalVars.AppDirs.ExamDataPath, facePhotoPath);
                    if (Directory.Exists(facePhotoCachePath))
                    {
                        var cachefiles = Directory.GetFiles(facePhotoCachePath, "*.jpg");
                        if (cachefiles.Length > 0)
                        {
                            var picDir = Path.Combine(facePhotoCachePath, DateTime.Now.ToString("yyyyMMddHHmmssff"));
                            if (!Directory.Exists(picDir))
                            {
                                Directory.CreateDirectory(picDir);
                            }
                            for (int i = 0; i < cachefiles.Length; i++)
                            {
                                File.Move(cachefiles[i], Path.Combine(picDir,Path.GetFileName(cachefiles[i])));
                            }
                        }
                    }
                    //移动原包
                    if (File.Exists(this._globalVars.AppDirs.GetOefFile(examineeInfo.ExamineeId)))
                    {
                        File.Move(this._globalVars.AppDirs.GetOefFile(examineeInfo.ExamineeId), this._globalVars.AppDirs.GetOefFile(examineeInfo.ExamineeId)+ DateTime.Now.ToString("yyyyMMddHHmmssff"));
                    }
                    if (File.Exists(this._globalVars.AppDirs.GetCacheOefFile(examineeInfo.ExamineeId)))
                    {
                        File.Delete(this._globalVars.AppDirs.GetCacheOefFile(examineeInfo.ExamineeId));
                    }
                }
                // The answer-package password is the default constant under Randpattern, otherwise
                // the current password from the phase plugin; if that request fails the login is
                // reported as failed.
                string pwd = string.Empty;
                //读取答卷包加密方式
                if (RALLAREN.Core.Domain.Common.ConstVars.AppSettings.ExamPattern == ExamPattern.Randpattern)
                {
                    pwd = ConstVars.DefaultPassword;
                }
                else
                {
                    nr = this._phaseHandle.SyncNotify(this, new AppNoticeContent((int)Notice4Phase.GetCurrentPassword, ""));
                    if (!nr.Result)
                    {
                        this.Core.Log(LoggerType.Trace, "【加密方式】 获取答卷包密码失败！");
                        result.ResetResult(false, "获取答卷包密码失败！", "");
                        return;
                    }
                    pwd = nr.ResultObj.ToString();
                }

                lrd.AnswerPassWord = pwd;
                lrd.ExamBatchNum = batchInfo.BatchNum;

                // The result flag is reset to Default either way; Randpattern also carries the
                // current ExamState and records the login time. The login info saved next stores
                // the machine (ecpId) and paper for this batch, which OnLogout later blanks.
                if (RALLAREN.Core.Domain.Common.ConstVars.AppSettings.ExamPattern == ExamPattern.Randpattern)
                {
                    // 随到随考
                    _taskBiz.ChangeExamineeResultFlag(new List<ChangeExamineeResultFlagInfo>() { 
                    new ChangeExamineeResultFlagInfo { ExamState = examineeInfo.ExamState, BatchNum = batchInfo.BatchNum, Flag = RALLAREN.Core.Domain.Model.Task.ResultFlag.Default, FlagMessage = string.Empty, ExamineeID = examineeInfo.ExamineeId } });
                    _taskBiz.SetExamineeLoginTime(examineeInfo.ExamineeId, batchInfo.BatchNum);
                }
                else
                {
                    _taskBiz.ChangeExamineeResultFlag(new List<ChangeExamineeResultFlagInfo>() { 
                    new ChangeExamineeResultFlagInfo { BatchNum = batchInfo.BatchNum, Flag = RALLAREN.Core.Domain.Model.Task.ResultFlag.Default, FlagMessage = string.Empty, ExamineeID = examineeInfo.ExamineeId } });
                }
                //保存考生登录席位信息
                _taskBiz.SaveExamineeLoginInfo(new ExamineeInfo
                {
                    SeatCode = ecpId.ToString(),
                    PaperCode = paperInfo.Code,
                    BatchNum = batchInfo.BatchNum,
                    ExamineeId = examineeInfo.ExamineeId
                });
                result.ResetResult(true, "登录成功", lrd);
            }
            catch (Exception ex)
            {
                this.Core.Log(LoggerType.Error, "[Examinee] :: 【{0}】<请求登录>登录请求处理异常msg:{1},{2}", new object[] { examineeId, ex.Message, ex.StackTrace });
                result = new AppNoticeResult(false, "登录请求过程发生异常", null);
            }
            finally
            {
                this.Core.Log(LoggerType.Trace, "[Examinee] :: 【{0}】<请求登录>【耗时:{1}ms】", new object[] { examineeId, (DateTime.Now - current).TotalMilliseconds });
            }
        }

        /// <summary>
        /// Removes the login-set entry first, then blanks the stored seat and paper for the current
        /// batch. If the batch cannot be fetched the entry is already gone but seat and paper stay
        /// as they were.
        /// </summary>
        internal void OnLogout(string examineeId, ref AppNoticeResult result)
        {
            this.Core.Log(LoggerType.Trace, "[Examinee] :: 考生{0}注销登录",new object[]{examineeId});
            try
            {
                this._taskBiz.DeleteLoginedSet(examineeId);
                NoticeResult nr0 = _taskHandle.SyncNotify(this, new AppNoticeContent((int)Notice4Task.GetCurrentBatch, null));
                if (!nr0.Result || nr0.ResultObj == null)
                {
                    result.ResetResult(false, "注销登录：获取场次信息失败!", null);
                    return;
                }
                ExamBatchInfo batchInfo = nr0.ResultObj as ExamBatchInfo;
                _taskBiz.SaveExamineeLoginInfo(new ExamineeInfo
                {
                    SeatCode = "",
                    PaperCode = "",
                    BatchNum = batchInfo.BatchNum,
                    ExamineeId = examineeId
                });
                result = new AppNoticeResult(true, "注销登录成功", null);
            }
            catch (Exception ex)
            {
                this.Core.Log(LoggerType.Error, "[Examinee] :: 注销请求处理异常,examineeId:{0},msg:{1}", new object[] { examineeId, ex.Message });
                result = new AppNoticeResult(false, "注销请求过程发生异常", null);
            }
        }

        /// <summary>
        /// Checks a client's answer package against the local copy for that examinee and batch. The
        /// client CRC is parsed as hexadecimal, so "1A2B" is 6699, and compared with the CRC
        /// computed over the local file. The result object mirrors the outcome as a bool; a missing
        /// file, a mismatch and a parse error all give false.
        /// </summary>
        internal void OnVerifyAnswer(string taskId,int batchNum, string examineeId,string crc, ref AppNoticeResult result)
        {
            try
            {
                this.Core.Log(LoggerType.Trace, "[Examinee] :: 考生{0}验证CRC",new object[]{examineeId});
                var filePath = _globalVars.AppDirs.GetOefFile(examineeId, batchNum);
                if (!System.IO.File.Exists(filePath))
                {
                    result.ResetResult(false, "oef不存在", false);
                    this.Core.Log(LoggerType.Error, "[Examinee] 文件:{0}不存在。", new object[] { filePath });
                    return;
                }
                UInt32 clientCrc = Convert.ToUInt32(crc, 16);
                UInt32 ocrc = RALLAREN.Core.Widgets.ZipLibrary.CRCStream.GetFileCRC(filePath);
                if (clientCrc != ocrc)
                {
                    result.ResetResult(false, "oef文件CRC校验失败", false);
                    this.Core.Log(LoggerType.Error, "[Examinee] 文件:{0}CRC校验[client:{1},core:{2}]失败。", new object[] { 
                        filePath,
                        clientCrc,
                        ocrc
                    });
                    return;
                }
                this.Core.Log(LoggerType.Trace, "[Examinee] :: 考生{0}的oef验证通过.", new object[] { examineeId });
                result.ResetResult(true, "验证成功", true);
            }
            catch (Exception e)
            {
                this.Core.Log(LoggerType.Error, "[Examinee] :: 验证答题包出现异常,msg:{0}", new object[] { e.Message });
                result.ResetResult(false, "验证异常", false);
            }
        }
        /// <summary>
        /// Stores the new arranged seat code, then patches the first matching entry in each cached
        /// feature list, so biometric data already loaded for the batch carries the same code
        /// without a reload.
        /// </summary>
        internal void ChangeArrangeCode(SeatChangeInfo args, ref AppNoticeResult result)
        {
            try
            {
                this.Core.Log(LoggerType.Trace, "更改考生:{0}的编排座位号",new object[]{args.ExamineeId});
                _taskBiz.ChangeArrangeCode(args.ExamineeId, args.BatchNum, args.NewSeatCode);
                ExamineeFeaInfo examineeFeaInfo = _faceFeaList.Find(efi => efi.BatchNum == args.BatchNum && efi.ExamineeId == args.ExamineeId);
                if (examineeFeaInfo != null)
                {
                    examineeFeaInfo.ArrangedCode = args.NewSeatCode;
                }
                examineeFeaInfo = _fingerFeaList.Find(efi => efi.BatchNum == args.BatchNum && efi.ExamineeId == args.ExamineeId);
                if (examineeFeaInfo != null)
                {
                    examineeFeaInfo.ArrangedCode = args.NewSeatCode;
                }
                result.ResetResult(true, "更改考生的编排座位号成功",  "");
            }
            catch (Exception ex)
            {
                this.Core.Log(LoggerType.Trace, "更改考生:{0}的编排座位号!{1}\r\n{2}", new object[] { args.ExamineeId, ex.Message, ex.StackTrace });
                result.ResetResult(false, "更改考生的编排座位号失败", null);
            }
        }
        /// <summary>
        /// Returns the retake list for the given batch as the task service provides it.
        /// </summary>
        internal void GetCurBatchRetakedStudents(int batchNum, ref AppNoticeResult result)
        {
            try
            {
                this.Core.Log(LoggerType.Trace, "获取本场次考试过程安排重考的考生信息");
                List<ExamineeInfo> examineeInfos = _taskBiz.GetCurBatchRetakedStudents(batchNum);
                result.ResetResult(true, "获取本场次考试过程安排重考的考生信息成功",examineeInfos);
            }
            catch (Exception ex)
            {
                this.Core.Log(LoggerType.Trace, "获取本场次考试过程安排重考的考生信息!{0}\r\n{1}", new object[] { ex.Message, ex.StackTrace });
                result.ResetResult(false, "获取本场次考试过程安排重考的考生信息失败", null);
            }
        }
        /// <summary>
        /// Updates the stored records first, then deletes each examinee's login-set entry, so their
        /// next Login finds no entry and is not blocked by a machine key used before. An exception
        /// partway through keeps the deletions already made.
        /// </summary>
        internal void ResumeExam(List<ExamineeInfo> examineeList, ref AppNoticeResult result)
        {
            try
            {
                _taskBiz.UpdateResumeExamineeInfos(examineeList);
                for (int i = 0; i < examineeList.Count; i++)
                {
                    this.Core.Log(LoggerType.Trace, "安排考生:{0}断点续考", examineeList[i].ExamineeId);
                    _taskBiz.DeleteLoginedSet(examineeList[i].ExamineeId);
                } 
                
                result.ResetResult(true, "安排考生断点续考成功", "");
            }
            catch (Exception ex)
            {
                this.Core.Log(LoggerType.Trace, "安排考生:断点续考失败!{0}\r\n{1}", new object[] { ex.Message, ex.StackTrace });
                result.ResetResult(false, "安排考生断点续考失败", null);
            }
        }
        /// <summary>
        /// A null list counts as failure; an empty list is a successful answer.
        /// </summary>
        internal void GetSuspendStuList(ref AppNoticeResult result)
        {
            try
            {
                List<ExamineeInfo> examineeInfos = _taskBiz.GetSuspendExaminee();
                if (examineeInfos == null)
                {
                    result.ResetResult(false, "获取待处理考生信息失败!", null);
                    return;
                }
                result.ResetResult(true, "获取待处理考生信息成功", examineeInfos);
            }
            catch (Exception ex)
            {
                this.Core.Log(LoggerType.Trace, "获取待处理考生信息失败!{0}\r\n{1}", new object[] { ex.Message, ex.StackTrace });
                result.ResetResult(false, "获取待处理考生信息失败", null);
            }
        }

        /// <summary>
        /// Request checks eligibility and returns examinee and photo details without assigning a
        /// paper; Verify performs the full login.
        /// </summary>
        internal enum LoginAction
        {
            Request,
            Verify
        }
    }
}
