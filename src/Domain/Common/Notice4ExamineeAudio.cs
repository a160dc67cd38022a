namespace RALLAREN.Core.Domain.Common
{
    /// <summary>
    /// 考生类消息
    /// </summary>
    public enum Notice4ExamineeAudio
    {
        /// <summary>
        /// Starts one above the 140001 base, and values continue without gaps to GetAnswerReport at
        /// 140008.
        /// </summary>
        Reset =140002,

        GetAudioReport = 140003,

        /// <summary>
        /// 开始播放音频
        /// </summary>
        StartPlayAudio = 140004,

        /// <summary>
        /// 停止播放考试音频
        /// </summary>
        StopPlayAudio = 140005,

        /// <summary>
        /// 暂停播放考试音频
        /// </summary>
        PausePlayAudio = 140006,

        /// <summary>
        /// 继续播放考试音频
        /// </summary>
        ResumePlayAudio = 140007,

        /// <summary>
        /// 获取答卷报告
        /// </summary>
        GetAnswerReport = 140008
    }
}
