namespace RALLAREN.Core.Domain.Model.Task
{
    /// <summary>
    /// 用于存储两层内容：
    /// 第一层，未考 正常 不正常；
    /// 第二层，补考，作弊
    /// </summary>
    public enum ExamResultFlag
    {
        /// <summary>
        /// Numbered 0 to 6 like ResultFlag, but members 1 and 3 carry different names there (Miss,
        /// Discard).
        /// </summary>
        None=0,//无
        UnExam=1,//未考
        Retake=2,//补考
        Cheat=3,//作弊
        Normal = 4,//正常
        Suspend = 5,
        ResumeExam = 6,
    }
}
