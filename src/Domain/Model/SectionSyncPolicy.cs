namespace RALLAREN.Core.Domain.Model
{
    /// <summary>
    /// 小节同步策略
    /// </summary>
    public enum SectionSyncPolicy
    {
        /// <summary>
        /// Starts at 1, so a zero value matches no member.
        /// </summary>
        NONE = 1,       //无须同步
        MAXDURATION = 2,  //等待最大持续时间
        TIMELY = 3      //等待全部完成
    }
}
