namespace RALLAREN.Core.Domain.Model.Task
{
    /// <summary>
    /// 声音比对状态
    /// </summary>
    public enum SpeechRecongnitionState
    {
        /// <summary>
        /// 未处理
        /// </summary>
        None = 0,
        /// <summary>
        /// 人声正常
        /// </summary>
        Normal = 1,
        /// <summary>
        /// 人声异常
        /// </summary>
        Abnormal = 2
    }
}
