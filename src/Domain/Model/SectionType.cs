namespace RALLAREN.Core.Domain.Model
{
    /// <summary>
    /// 小节类型
    /// </summary>
    public enum SectionType
    {
        /// <summary>
        /// 听力类
        /// </summary>
        Listen,

        /// <summary>
        /// 口语类
        /// </summary>
        Oral,

        /// <summary>
        /// 音乐类
        /// </summary>
        Music
    }
}
