namespace RALLAREN.Core.Domain.Common
{
    /// <summary>
    /// 考试模式
    /// </summary>
    public enum ExamPattern
    {
        /// <summary>
        /// The ExamPattern app setting stores these as integers, so the numbers must stay fixed.
        /// </summary>
        Official=0,
        Simulative=1,
        Randpattern=2//随到随考
    }
}
