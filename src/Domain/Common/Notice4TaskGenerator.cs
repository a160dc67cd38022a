namespace RALLAREN.Core.Domain.Common
{
    /// <summary>
    /// 考试任务生成器
    /// </summary>
    public enum Notice4TaskGenerator
    {
        /// <summary>
        /// 考试任务生成器
        /// </summary>
        GenerateTask = 130002
    }
}
