/*
 * Plain containers for examinees, their face and finger features, exam batches, paged query
 * results, result-flag and batch changes, logins, scores, logs and capture data. None holds logic.
 * ExamBatchInfo is what the Task plugin returns as the current batch, and its PaperGroupID is the
 * key PaperManagement uses to find the papers. Collections are initialized only in ExamBatchInfo;
 * the others stay null until assigned.
 */
using System.Collections.Generic;

namespace RALLAREN.Core.Domain.Model
{
    /// <summary>
    /// 考生信息
    /// </summary>
    public class ExamineeInfo
    {
        public int ID { get; set; }
        public string ExamineeId { get; set; }
        public string ExamineeName { get; set; }
        public string CardId { get; set; }
        public string ExamLoginId { get; set; }
        public int BatchNum { get; set; }
        /// <summary>
        /// A bool here, while ChangeExamineeResultFlagInfo.Enabled is an int.
        /// </summary>
        public bool Enabled { get; set; }
        public int Activated { get; set; }
        public string Birthday { get; set; }
        public string Gender { get; set; }
        public string SchoolName { get; set; }
        public string ClassName { get; set; }
        public int ExamState { get; set; }
        public int FlowState { get; set; }
        /// <summary>
        /// Stored as an int here; ChangeExamineeResultFlagInfo carries the same value as the
        /// ResultFlag enum.
        /// </summary>
        public int ResultFlag { get; set; }
        public string FlagMessage { get; set; }
        public string LoginIP { get; set; }
        public string PaperCode { get; set; }
        public string Photograph { get; set; }
        /// <summary>
        /// Stored as a string here, while ExamineeFeaInfo and LoginRequestParams hold the face
        /// feature as a float array.
        /// </summary>
        public string PhotoFea { get; set; }
        public string FingerFea { get; set; }
        public string SeatCode { get; set; }
        public string ArrangedCode { get; set; }
        public int Origin { get; set; }
        public string CRCCode { get; set; }
        public int ChangedBatch { get; set; }
        public int SpeechLevel { get; set; }
        public int CheckResult { get; set; }
        public int AuthStatus { get; set; }
        public string Headphone { get; set; }
        public int IsResumeExam { get; set; }
    }

    /// <summary>
    /// 考生特征信息（人脸、指纹）
    /// </summary>
    public class ExamineeFeaInfo
    {
        public int Id { get; set; }
        public string ExamineeId { get; set; }
        public string ExamLoginId { get; set; }
        public int BatchNum { get; set; }
        /// <summary>
        /// A string, unlike the integer BatchNum beside it.
        /// </summary>
        public string OldBatch { get; set; }
        public string ArrangedCode { get; set; }
        public float[] FaceFea { get; set; }
        public string FingerFea { get; set; }
    }

    /// <summary>
    /// 考试批次
    /// </summary>
    public class ExamBatchInfo
    {
        public ExamBatchInfo()
        {
            // Starts empty so callers can add examinees directly; ExamineeCount is a separate
            // value and nothing here keeps it equal to Examinees.Count.
            Examinees = new List<ExamineeInfo>();
        }

        public int ID { get; set; }
        public int BatchNum { get; set; }
        public string BatchName { get; set; }
        public string BatchCode { get; set; }
        public int BatchState { get; set; }
        public int BatchType { get; set; }
        public int BatchPeriod { get; set; }
        /// <summary>
        /// 试卷组合Code
        /// </summary>
        public string PaperGroupID { get; set; }
        public string PaperGroupPwd { get; set; }
        /// <summary>
        /// Times are kept as strings, so any parsing or comparison happens in the caller.
        /// </summary>
        public string BeginTime { get; set; }
        public string EndTime { get; set; }
        public string CreateTime { get; set; }
        public int ExamineeCount { get; set; }
        public List<ExamineeInfo> Examinees { get; set; }
    }

    /// <summary>
    /// 分页数据
    /// </summary>
    public class PagingDataInfo<T> : IPageable
    {
        public int PageSize { get; set; }
        public int PageIndex { get; set; }
        public int PageCount { get; set; }
        public int RowCount { get; set; }
        public List<T> Rows { get; set; }
    }

    /// <summary>
    /// 考生结果状态修改
    /// </summary>
    public class ChangeExamineeResultFlagInfo
    {
        public int ExamState { get; set; }
        /// <summary>
        /// Uses the ResultFlag enum from the Task model namespace.
        /// </summary>
        public RALLAREN.Core.Domain.Model.Task.ResultFlag Flag { get; set; }
        public string FlagMessage { get; set; }
        public int BatchNum { get; set; }
        public string ExamineeID { get; set; }
        public int FlowState { get; set; }
        public string CrcCode { get; set; }
        public int Enabled { get; set; }
    }

    /// <summary>
    /// 考生批次变更
    /// </summary>
    public class BatchChangeInfo
    {
        public string ExamineeId { get; set; }
        public int OldBatchNum { get; set; }
        public int NewBatchNum { get; set; }
    }

    /// <summary>
    /// 已登录考试机
    /// </summary>
    public class LoginedSetInfo
    {
        public string ExamineeId { get; set; }
        public string EcpId { get; set; }
        public string EcpKey { get; set; }
    }

    public class OralScoreInfo
    {
        public string ID { get; set; }
        public float TotalScore { get; set; }
        public string Detail { get; set; }
        public string ReturnCode { get; set; }
        public int Type { get; set; }
    }

    public class ListenScoreInfo
    {
        public string ID { get; set; }
        public string Answer { get; set; }
        public int Type { get; set; }
    }

    /// <summary>
    /// 试场日志
    /// </summary>
    public class ExamBehaviorInfo
    {
        public string BehaviorTime { get; set; }
        public string BehaviorName { get; set; }
        public string BehaviorMemo { get; set; }
    }

    /// <summary>
    /// 客户端日志
    /// </summary>
    public class ClientBehaviorInfo
    {
        public string BehaviorTime { get; set; }
        public string BehaviorName { get; set; }
        public string BehaviorMemo { get; set; }
    }

    /// <summary>
    /// 采集端数据
    /// </summary>
    public class CapturerInfo
    {
        public string TaskId { get; set; }
        /// <summary>
        /// Null until assigned.
        /// </summary>
        public List<CapturerStudentInfo> Students { get; set; }
    }

    public class CapturerStudentInfo
    {
        public string ExamineeId { get; set; }
        public int BatchNum { get; set; }
        public string Finger { get; set; }
        public string Photo { get; set; }
        public string PhotoFea { get; set; }
    }

    /// <summary>
    /// 机器类型
    /// </summary>
    public enum MachineType
    {
        /// <summary>
        /// The only member is 1, so default(MachineType), which is 0, has no named value.
        /// </summary>
        ClientComputer = 1
    }
}
