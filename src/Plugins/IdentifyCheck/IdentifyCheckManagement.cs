/*
 * Checks exam candidates' identity for the plugin host by comparing faces and matching
 * fingerprints. The host sends notices to OnProcessAppNotice, which casts the notice data and
 * hands it to one handler, and each handler writes its outcome into the shared result with
 * ResetResult. Face work runs on two native engine instances that InitFaceEngine creates once
 * during initialization and Dispose releases, so every comparison depends on that setup having
 * succeeded. AddFingerTmp stores the fingerprint templates and IdentifyFingerTmp scans them on a
 * later notice, so no match is possible until they are stored. An identity result combines a
 * pairwise check of the captured features with a comparison against the registration photo, and it
 * is saved through the task service.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using RALLAREN.Core.Domain.Contracts;
using UTBase;
using UTBase.Plugins;
using RALLAREN.Core.Domain.Model;
using RALLAREN.Core.Domain.Model.ExamInfo;
using RALLAREN.Core.Domain.Model.Task;
using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Widgets.IflyFaceEngine;
using Newtonsoft.Json;

namespace RALLAREN.Core.Plugins.IdentifyCheck
{
    /// <summary>
    /// Thin wrapper over a native template matcher, used for fingerprint verification.
    /// </summary>
    public class FingerImpl
    {
        /// <summary>
        /// Native comparison of a registered template against a captured one; both strings are
        /// marshalled as ANSI and the call uses the stdcall convention.
        /// </summary>
        [DllImport("Matchdll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int process(string regTemp, string verifyTemp);
        /// <summary>
        /// Only a native return value of exactly 1 counts as a match; 0, a negative code or any
        /// other value gives false.
        /// </summary>
        static public bool VerifyFinger(string reg, string verify)
        {
            int result = FingerImpl.process(reg, verify);
            if (result == 1)
                return true;
            return false;
        }
    }
    [PlugsDescription(
    Name = "身份检测,人脸及指纹",
    Guid = "90E1F8F9-D80B-4244-8F13-72F55AB44499",
    ProviderGuid = "4358EB8F-6BE8-47fb-821B-4EF063ED43F3",
    DllName = "RALLAREN.Core.Plugins.IdentifyCheck", Revision = 100,
    Discription = "集成UTP身份检测服务应用,人脸及指纹")]
    public class IdentifyCheckManagement : ServicePluginBase, IDisposable
    {
        private IntPtr _insEngine = IntPtr.Zero;
        /// <summary>
        /// Detection instance handle, filled by IIFRDCreateInst and passed with RV_Inst when
        /// features are extracted from a photo file.
        /// </summary>
        private IntPtr RD_Inst = IntPtr.Zero;
        /// <summary>
        /// Verification instance handle used by every IIFRComp call and by feature extraction; it
        /// stays zero if initialization stops before it is created.
        /// </summary>
        private IntPtr RV_Inst = IntPtr.Zero;
        private IntPtr mFingerDBHandle = IntPtr.Zero;
        private ITaskBiz _taskBiz;
        private IExamInfoBiz _examInfoBiz;
        private IGlobalVars _globalVars;
        /// <summary>
        /// Templates to search. AddFingerTmp replaces the whole list and IdentifyFingerTmp scans it
        /// in order, and because it starts empty, identification before any templates arrive finds
        /// no match.
        /// </summary>
        private List<ExamineeFeaInfo> _fingerFeaList = new List<ExamineeFeaInfo>();
        /// <summary>
        /// 配置对象初始化函数。
        /// </summary>
        /// <param name="cfgObj">应用程序配置对象。</param>
        protected override void OnInitConfigObject(AppConfigObject cfgObj)
        {
            // InitFaceEngine reads the kernel directory through this field, so it has to be set
            // before OnInitiailized runs; a config object that does not implement IGlobalVars
            // leaves it null.
            _globalVars = cfgObj as IGlobalVars;
        }

        /// <summary>
        ///  初始化函数。
        /// </summary>
        protected override void OnInitiailized()
        {
            // Both services are looked up by name, and the identity and photo checks later call
            // them on the assumption that the lookup found them.
            _taskBiz = Core.FindUtility("TaskDAO") as ITaskBiz;
            _examInfoBiz = Core.FindUtility("ExamInfoDAO") as IExamInfoBiz;
            // Any engine failure is rethrown from here, so the plugin's initialization fails along
            // with it.
            InitFaceEngine();
        }

        /// <summary>
        /// 事件回调函数。
        /// </summary>
        /// <param name="sender">事件发送者。</param>
        /// <param name="content">事件描述和参数。</param>
        /// <param name="result">事件处理结果。</param>
        protected override void OnProcessAppNotice(PluginHandle sender, UTBase.Core.AppNoticeContent content, ref UTBase.Core.AppNoticeResult result)
        {
            // Each case casts content.Data to the type its handler expects; a notice key not
            // listed here leaves result untouched.
            switch (content.Key)
            {
                case (int)Notice4IdentifyCheck.FaceRecognition:
                    FaceCheckParams faceCheckParams = (FaceCheckParams)content.Data;
                    this.GetFaceRecognitionResult(ref result, faceCheckParams);
                    break;
                case (int)Notice4IdentifyCheck.IdentifyCheck:
                    IdentityCheckParams identityCheckParams = (IdentityCheckParams)content.Data;
                    GetIdentityCheckResult(identityCheckParams, ref result);
                    break;
                case (int)Notice4IdentifyCheck.CmpFaceFea:
                    CmpFaceFeaParams cmpFaceFeaParams = (CmpFaceFeaParams)content.Data;
                    this.CmpFaceFea(cmpFaceFeaParams, ref result);
                    break;
                case (int)Notice4IdentifyCheck.AddFingerTmp:
                    List<ExamineeFeaInfo> fingerList = (List<ExamineeFeaInfo>)content.Data;
                    this.AddFingerTmp(fingerList, ref result);
                    break;
                case (int)Notice4IdentifyCheck.IdentifyFingerTmp:
                    // The captured fingerprint arrives as the string form of the data object and
                    // is compared directly against the stored template strings.
                    string finger = content.Data.ToString();
                    this.IdentifyFingerTmp(finger, ref result);
                    break;
            }
        }
        /// <summary>
        /// Brings up the face engine in a fixed order: three subsystems are initialised, then the
        /// detection and verification instances are created. A non-success code at any step stops
        /// the sequence, is logged and is rethrown to the caller.
        /// </summary>
        private void InitFaceEngine()
        {
            try
            {
                //初始化人脸识别引擎
                string resPath = Path.Combine(this._globalVars.AppDirs.KernelPath, string.Format("{0}\\", "IFRFace"));
                // The resource folder is IFRFace under the kernel path with a trailing separator;
                // all three subsystems are initialised from it.
                int retIIFRD = IflyFaceEngineImport.IIFRDInit(resPath, IntPtr.Zero);
                if (retIIFRD != ErrorCode.MOK)
                {
                    throw new Exception("人脸识别引擎retIIFRD初始化失败 !");
                }
                int retIIFRV = IflyFaceEngineImport.IIFRVInit(resPath, IntPtr.Zero);
                if (retIIFRV != ErrorCode.MOK)
                {
                    throw new Exception("人脸识别引擎.IIFRV初始化失败 !");
                }
                int retIIFRA = IflyFaceEngineImport.IIFRAInit(resPath, IntPtr.Zero);
                if (retIIFRA != ErrorCode.MOK)
                {
                    throw new Exception("人脸识别引擎初.IIFRA始化失败 !");
                }
                //创建实例
                int retIIFRDCreate = IflyFaceEngineImport.IIFRDCreateInst(ref RD_Inst);
                if (retIIFRDCreate != ErrorCode.MOK)
                {
                    throw new Exception("人脸识别引擎RD实例创建失败 !");
                }
                // The verification instance is created only after the detection instance; Dispose
                // destroys both instances before uninitialising the subsystems.
                int retIIFRCreate = IflyFaceEngineImport.IIFRVCreateInst(ref RV_Inst);
                if (retIIFRCreate != ErrorCode.MOK)
                {
                    throw new Exception("人脸识别引擎RV实例创建失败 !");
                }

                this.Core.Log(LoggerType.Info, "人脸识别引擎初始化成功！");
            }
            catch (Exception ex)
            {
                this.Core.Log(LoggerType.Error, "人脸识别引擎初始化失败！Message:{0}/r/nStackTrace:{1}", ex.Message, ex.StackTrace);
                throw ex;
            }
        }
        private void InitFingerEngine()
        {
        }
        /// <summary>
        /// 添加指纹仪模板数据
        /// </summary>
        /// <param name="fingerList"></param>
        internal void AddFingerTmp(List<ExamineeFeaInfo> fingerList, ref UTBase.Core.AppNoticeResult result)
        {
            // The list is replaced rather than appended to. The field keeps the caller's list
            // reference, so earlier templates are dropped and later changes to that list are seen
            // by identification. A null list throws on Count and is reported as a failure.
            try
            {
                this.Core.Log(LoggerType.Info, "[AddFingerTmp]添加指纹仪模板数据{0}", fingerList.Count);
                this._fingerFeaList = fingerList;
                result.ResetResult(true, "添加指纹模板成功！", null);
            }
            catch (Exception ex)
            {
                this.Core.Log(LoggerType.Error, "添加指纹模板数据失败！Message:{0}/r/nStackTrace:{1}", ex.Message, ex.StackTrace);
                result.ResetResult(false, "添加指纹模板失败！", null);
            }
        }

        internal void IdentifyFingerTmp(string finger, ref UTBase.Core.AppNoticeResult result)
        {
            this.Core.Log(LoggerType.Info, "指纹识别验证");
            try
            {
                // Stays -1, and is logged as -1, when no template matches.
                int mIdentifyID=-1;
                bool flag = false;
                // Linear search in list order, where the first template the native matcher accepts
                // wins, so with duplicate templates the earliest entry's Id is returned. With
                // three templates where only the second matches, two native calls are made and
                // that entry's Id is reported.
                for (int i = 0; i < this._fingerFeaList.Count; i++)
                {
                    string InTmp = this._fingerFeaList[i].FingerFea;
                    if (FingerImpl.VerifyFinger(InTmp, finger))
                    {
                        mIdentifyID = this._fingerFeaList[i].Id;
                        flag = true;
                        break;
                    }
                }
                if (flag)
                {
                    // On success, the matched examinee Id is passed back as the result data.
                    result.ResetResult(true, "指纹识别验证成功！", mIdentifyID);
                }
                else
                {
                    result.ResetResult(false, "指纹识别验证失败！", null);
                }
                this.Core.Log(LoggerType.Info, "指纹识别验证结束,结果为{0}", mIdentifyID);
            }
            catch (Exception ex)
            {
                this.Core.Log(LoggerType.Error, "指纹识别验证失败！Message:{0}/r/nStackTrace:{1}", ex.Message, ex.StackTrace);
                result.ResetResult(false, "指纹识别验证失败！", null);
            }
        }

        /// <summary>
        /// 获取人脸识别的结果
        /// </summary>
        private void GetFaceRecognitionResult(ref UTBase.Core.AppNoticeResult result, FaceCheckParams faceCheckParams)
        {
            try
            {
                // The score is 1 for pass and 0 for fail and is wrapped in a dictionary under
                // PhotoCheckResult; failures such as a missing photo are caught and turned into a
                // failed result.
                int checkResult = GetCheckResultWithLoginPhoto(faceCheckParams);
                Dictionary<string, int> faceCheckResult = new Dictionary<string, int>();
                faceCheckResult.Add("PhotoCheckResult", checkResult);
                result.ResetResult(true, "人脸识别成功", faceCheckResult);
            }
            catch (Exception ex)
            {
                this.Core.Log(LoggerType.Error, "人脸识别时出错！Message：{0}   StackTrace：{1}", ex.Message, ex.StackTrace);
                result.ResetResult(false, "人脸识别时出错", null);
            }
        }

        #region 私有函数
        /// <summary>
        /// 对比考生面部特征分和报名照片
        /// </summary>
        /// <param name="faceCheckParams">考生身份证及面部特征</param>
        /// <returns>1为通过，0为不通过</returns>
        private int GetCheckResultWithLoginPhoto(FaceCheckParams faceCheckParams)
        {
            // LoginFaceFea receives the photo's features from the engine; MatchFaceFea holds an
            // unmanaged copy of one captured feature at a time.
            IntPtr LoginFaceFea = IntPtr.Zero;
            IntPtr MatchFaceFea = IntPtr.Zero;
            try
            { 
                // Default pass line, replaced by the PassLine of the IdentityCheckLine2 config
                // when that key exists.
                float CMP_LINE = 0.7F;
                Dictionary<string, string> configs = _taskBiz.GetTaskConfig();
                if (configs.ContainsKey("IdentityCheckLine2"))
                {
                    IdentityCheckLineCfg checkLine2 = JsonConvert.DeserializeObject<IdentityCheckLineCfg>(configs["IdentityCheckLine2"]);
                    CMP_LINE = float.Parse(checkLine2.PassLine.ToString());
                }
                
                List<Feature> faceFeatureArr = faceCheckParams.FeatureArr;
                int featureCount = faceCheckParams.FeatureArr.Count;
                float[] resultCmp = new float[featureCount];
                string examineeId = faceCheckParams.ExamineeID;
                //根据身份证号查考生ID
                List<ExamineeInfo> examinees = _taskBiz.FindExaminees(examineeId);
                // The first enabled examinee record for this ID supplies the batch number used to
                // find the photo.
                ExamineeInfo myExaminee = examinees.Find(e => e.Enabled);

                int batchNum = myExaminee.BatchNum;

                string examineePhotoPath = this.GetExamineePhoto(batchNum, examineeId);
                // GetExamineePhoto returns an empty string when the folder or the file is missing,
                // and that case also fails this check.
                if (!File.Exists(examineePhotoPath))
                {
                    this.Core.Log(LoggerType.Error, "人脸识别时出错，考生报名图片不存在！ExamineeId:{0}", examineeId);
                    throw new Exception("人脸识别时出错，考生报名图片不存在");
                }
                int retSize = 0;

                // Features are extracted from the registration photo once and reused for every
                // captured feature below.
                int retGetFea = IflyFaceEngineImport.IIFRVGetFea(RD_Inst, RV_Inst, examineePhotoPath, ref LoginFaceFea, ref retSize);
                if (retGetFea != ErrorCode.MOK)
                {
                    this.Core.Log(LoggerType.Error, "获取人脸特征值失败！ExamineeId:{0},retGetFea:{1}", examineeId, retGetFea);
                    throw new Exception("获取人脸特征值失败！");
                }
                for (int i = 0; i < featureCount; i++)
                {
                    float[] faceFea = faceFeatureArr[i].Data;
                    float cmpResult = 0;
                    // Four bytes per float: a 512-element feature needs 2048 bytes of unmanaged
                    // memory.
                    int matchFaceFeaLen = 4 * faceFea.Length;
                    MatchFaceFea = Marshal.AllocHGlobal(matchFaceFeaLen);
                    Marshal.Copy(faceFea, 0,MatchFaceFea , faceFea.Length);
                    int retComp = IflyFaceEngineImport.IIFRComp(RV_Inst,LoginFaceFea, MatchFaceFea, ref cmpResult);
                    if (retComp != ErrorCode.MOK)
                    {
                        this.Core.Log(LoggerType.Error, "获取人脸比较失败！ExamineeId:{0},retGetFea:{1}", examineeId, retComp);
                        throw new Exception("获取人脸比较失败！");
                    }
                    resultCmp[i] = cmpResult;
                    // The buffer is freed and zeroed inside the loop, so the finally block only
                    // frees one left behind when a comparison throws.
                    Marshal.FreeHGlobal(MatchFaceFea);
                    MatchFaceFea = IntPtr.Zero;
                    this.Core.Log(LoggerType.Info, "考生{0}人脸识别分数{1}", examineeId,cmpResult);
                }

                // A pass needs every score at or above the line. With a line of 0.7, scores 0.82
                // and 0.71 give 1, while 0.82 and 0.65 give 0 at the second score. An empty
                // feature list leaves the result at 1.
                int result = 1;
                foreach (float score in resultCmp)
                {
                    if (score < CMP_LINE)
                    {
                        result = 0;
                        break;
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if(MatchFaceFea != IntPtr.Zero)
                {
                     Marshal.FreeHGlobal(MatchFaceFea);
                     MatchFaceFea = IntPtr.Zero;
                 }
            }
        }
        /// <summary>
        /// 对比考生面部特征分信息  
        /// </summary>
        private void CmpFaceFea(CmpFaceFeaParams cmpFaceFeaParams, ref UTBase.Core.AppNoticeResult result)
        {
            // Compares two feature buffers that the caller has already placed in native memory,
            // and the caller keeps ownership of both pointers. The score is returned as data
            // whether or not the comparison succeeds, and engine errors are reported through
            // result rather than thrown.
            float cmpResult = 0;
          
          
            int retComp = IflyFaceEngineImport.IIFRComp(RV_Inst, cmpFaceFeaParams.LoginFaceFea, cmpFaceFeaParams.MatchFaceFea, ref cmpResult);
            if (retComp != ErrorCode.MOK)
            {
                this.Core.Log(LoggerType.Error, "获取人脸比较失败！retComp:{0}",retComp);
                result.ResetResult(false, "获取人脸对比分数失败", cmpResult);
                return;
            }
            result.ResetResult(true, "获取人脸对比分数成功", cmpResult);
        }
        private void GetIdentityCheckResult(IdentityCheckParams identityCheckParams,ref UTBase.Core.AppNoticeResult result)
        {   
            try
            {
                this.Core.Log(LoggerType.Info, "身份识别开始，examineeId：{0}", identityCheckParams.ExamineeID);
                string examineeId = identityCheckParams.ExamineeID;
                //根据身份证号查考生ID
                List<ExamineeInfo> examinees = _taskBiz.FindExaminees(examineeId);
                ExamineeInfo myExaminee = examinees.Find(e => e.Enabled);

                int batchNum = myExaminee.BatchNum;
                Dictionary<string, string> configs = _taskBiz.GetTaskConfig();
                // Both rule configs must exist before any comparison; otherwise the call ends with
                // a failed result and nothing is stored.
                if (!configs.ContainsKey("IdentityCheckLine1") || !configs.ContainsKey("IdentityCheckLine2"))
                {
                    result.ResetResult(false, "数据库中没有身份检测规则配置", null);
                    return;
                }
                List<Feature> featureList = identityCheckParams.FeatureArr;
                List<Ivector> vectorList = identityCheckParams.IVector;
                IdentityCheckLineCfg checkLine1 = JsonConvert.DeserializeObject<IdentityCheckLineCfg>(configs["IdentityCheckLine1"]);
                IdentityCheckLineCfg checkLine2 = JsonConvert.DeserializeObject<IdentityCheckLineCfg>(configs["IdentityCheckLine2"]);
                int checkResult = 1;
                // Only the PassLine of checkLine2 decides the pairwise check, which gives 1 when
                // all captured features agree and 2 as soon as one pair falls below the line.
                checkResult = this.GetCheckResult(featureList, vectorList, checkLine1, checkLine2, examineeId);
                this.Core.Log(LoggerType.Info, "身份识别，GetCheckResult：{0}",checkResult);
                // The photo comparison runs only when the captured features agree with each other,
                // and its 0 is mapped to 2, so the stored code is 1 or 2.
                if (checkResult == 1)
                {
                    FaceCheckParams faceCheckParams = new FaceCheckParams();
                    faceCheckParams.ExamineeID = identityCheckParams.ExamineeID;
                    faceCheckParams.FeatureArr = identityCheckParams.FeatureArr;
                    checkResult = GetCheckResultWithLoginPhoto(faceCheckParams);
                    if(checkResult == 0)
                    {
                        checkResult = 2;
                    }
                }
                this.Core.Log(LoggerType.Info, "身份识别，GetCheckResultWithLoginPhoto：{0}", checkResult);
                // The outcome is saved per batch and examinee, then returned as a string under
                // IdentityCheckResult.
                _taskBiz.UpdateExamineeIdentityCheckResult(batchNum, examineeId, checkResult);
                Dictionary<string, string> identityCheckResult = new Dictionary<string, string>();
                identityCheckResult.Add("IdentityCheckResult", checkResult.ToString());
                result.ResetResult(true, "身份识别成功", identityCheckResult);
            }
            catch (Exception ex)
            {
                // Any exception, including a missing examinee record or photo, is logged with the
                // examinee ID and reported as a failed result.
                this.Core.Log(LoggerType.Error, "身份识别出错，examineeId：{2}！Message：{0}   StackTrace：{1}", ex.Message, ex.StackTrace,identityCheckParams.ExamineeID);
                result.ResetResult(false, "身份识别出错", null);
            }
        }
        private int GetCheckResult(List<Feature> featureList,List<Ivector> vectorList, IdentityCheckLineCfg checkLine1, IdentityCheckLineCfg checkLine2, string examineeId)
        {
            int checkResult = 1;
            // With fewer than two features there is nothing to compare, so the check passes.
            if (featureList.Count < 2)
            {
                return checkResult;
            }
            // Each unordered pair is compared once: three features give the pairs (0,1), (0,2) and
            // (1,2), three engine calls in all.
            for (int i = 0; i < featureList.Count - 1; i++)
            { 
                for (int j = i + 1; j < featureList.Count; j++)
                {
                    float[] dataFea1 = featureList[i].Data;
                    float[] dataFea2 = featureList[j].Data;
                    // The matching vectors are looked up, but only the face score feeds the
                    // decision below; the voice score is logged as 0.
                    Ivector vector1 = this.GetIvectorByID(featureList[i].ID,vectorList);
                    Ivector vector2 =this.GetIvectorByID(featureList[j].ID,vectorList);
                    float faceCheckResult = 0;
                    float voiceCheckResult = 0;

                    faceCheckResult = this.GetFaceCheckResult(dataFea1, dataFea2);
                    this.Core.Log(LoggerType.Info, "身份识别只有人脸的结果，examineeId：{2}！faceCheckResult：{0}   voiceCheckResult：{1} ID1:{3} ID2:{4}", faceCheckResult, voiceCheckResult, examineeId,featureList[i].ID,featureList[j].ID);

                    // The first pair below the pass line ends the search with 2.
                    if (faceCheckResult < checkLine2.PassLine)
                    {
                        checkResult = 2;
                        return checkResult;
                    }
                    else
                    {
                        checkResult = 1;
                    }
                }
            }
            return checkResult;
        }
        private Ivector GetIvectorByID(string Id,List<Ivector> vecList)
        {
            // Returns the first vector whose ID contains Id as a substring, so an entry with ID
            // A12 matches Id 12; returns null when no entry contains it.
            Ivector vector = null;
            int i = vecList.Count;
            for (int j = 0; j < i; j++)
            {
                if (vecList[j].ID.Contains(Id))
                {
                    vector = vecList[j];
                    break;
                }
            }
            return vector;
        }
        private float GetFaceCheckResult(float[] dataFea1, float[] dataFea2)
        {
                      
            IntPtr pSrcFaceFea1 = IntPtr.Zero;
            IntPtr pSrcFaceFea2 = IntPtr.Zero;
            try
            {
                float faceCheckResult = 0;
               
                // Each float array is copied into its own unmanaged block of four bytes per
                // element, because the engine compares native buffers.
                int consize = 4 * dataFea1.Length;
                pSrcFaceFea1 = Marshal.AllocHGlobal(consize);
                Marshal.Copy(dataFea1, 0, pSrcFaceFea1, dataFea1.Length);

                consize = 4 * dataFea2.Length;
                pSrcFaceFea2 = Marshal.AllocHGlobal(consize);
                Marshal.Copy(dataFea2, 0, pSrcFaceFea2, dataFea2.Length);
                int retComp = IflyFaceEngineImport.IIFRComp(RV_Inst,pSrcFaceFea1, pSrcFaceFea2, ref faceCheckResult);
                if (retComp != ErrorCode.MOK)
                {
                    throw new Exception("获取人脸比较值失败!");
                }

                return faceCheckResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Both blocks are freed whether the comparison returns or throws, and each pointer
                // is checked because the second may not have been allocated yet.
                if(pSrcFaceFea1 != IntPtr.Zero)
                {
                     Marshal.FreeHGlobal(pSrcFaceFea1);
                     pSrcFaceFea1 = IntPtr.Zero;
                 }
                if(pSrcFaceFea2 != IntPtr.Zero)
                {
                     Marshal.FreeHGlobal(pSrcFaceFea2);
                     pSrcFaceFea2 = IntPtr.Zero;
                 }
            }
        }

   

        //<summary>
        //获取考生报名时的照片，batchNum考试批次号，examineeId考生表的id
        //</summary>
        private string GetExamineePhoto(int batchNum, string examineeId)
        {
            string examineePhotoPath = string.Empty;
            // The photo folder is ExamDataPath, then the current task's ManagerCenterId and
            // TaskId, then Photos and Baoming.
            TaskInfo currentTask = _examInfoBiz.GetCurrentTask();
            ExamineeInfo examineeInfo = _taskBiz.FindExaminee(batchNum, examineeId);
            var examineePhotoDir = Path.Combine(this._globalVars.AppDirs.ExamDataPath, currentTask.ManagerCenterId, currentTask.TaskId, @"Photos", @"Baoming");
            if (!Directory.Exists(examineePhotoDir))
            {
                return string.Empty;
            }
            examineePhotoPath = string.Empty;
            DirectoryInfo folder = new DirectoryInfo(examineePhotoDir);
            // The stored Photograph value is used as a GetFiles search pattern in the top folder
            // only, so any wildcard characters in it act as wildcards, and the first match is
            // returned.
            var photoFiles = folder.GetFiles(examineeInfo.Photograph, SearchOption.TopDirectoryOnly);
            if (photoFiles.Length > 0)
            {
                return photoFiles[0].FullName;
            }
            return string.Empty;
        }
        #endregion

        /// <summary>
        /// Copies the bytes into a new unmanaged block; the caller must free the returned pointer
        /// with FreeHGlobal.
        /// </summary>
        private IntPtr byte2IntPtr(byte[] byteArr)
        {
            IntPtr ptr = Marshal.AllocHGlobal(byteArr.Length);
            Marshal.Copy(byteArr, 0, ptr, byteArr.Length);
            return ptr;

        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Instances are destroyed before the subsystems are uninitialised. Any exception
                // here, including one from base.Dispose, is swallowed, so neither disposal nor the
                // finalizer throws.
                IflyFaceEngineImport.IIFRDDestroyInst(RD_Inst);
                IflyFaceEngineImport.IIFRVDestroyInst(RV_Inst);
                IflyFaceEngineImport.IIFRDUnInit();
                IflyFaceEngineImport.IIFRVUnInit();
                IflyFaceEngineImport.IIFRAUnInit();
            // Finalization is suppressed only on an explicit dispose; a finalizer run passes false
            // and still releases the native engine.
            if (disposing)
                GC.SuppressFinalize(this);
                base.Dispose(disposing);
            }
            catch
            { }
        }
        /// <summary>
        /// Releases the native engine resources even if the plugin is never disposed explicitly.
        /// </summary>
        ~IdentifyCheckManagement()
        {
            this.Dispose(false);
        }
    }
}
