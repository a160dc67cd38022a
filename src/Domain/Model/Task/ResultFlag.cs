namespace RALLAREN.Core.Domain.Model.Task
{
    /// <summary>
    /// 考生最终成绩状态
    /// </summary>
    public enum ResultFlag
    {
        /// <summary>
        /// 默认状态
        /// </summary>
        Default = 0,
        /// <summary>
        /// 缺考
        /// </summary>
        Miss = 1,
        /// <summary>
        /// 补考
        /// </summary>
        Retake = 2,
        /// <summary>
        /// 作废
        /// </summary>
        Discard = 3,
        /// <summary>
        /// 正常
        /// </summary>
        Normal = 4,
        /// <summary>
        /// Suspend and ResumeExam use 5 and 6, the same numbers as in ExamResultFlag.
        /// </summary>
        Suspend = 5,
        ResumeExam = 6
    }
}
