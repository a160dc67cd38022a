namespace RALLAREN.Core.Widgets.SndUtil
{
    /// <summary>
    /// SndUtil.dll 通知类型 (numeric values are shared with the native engine)
    /// </summary>
    public enum SndUtilNotifyTypes
    {
        /// <summary>
        /// These values are fixed by the native engine and arrive as the key of NotifyDel; don't
        /// renumber or reorder them.
        /// </summary>
        kNID_SndWaveform = 1,
        kNID_SndCurPlayPos = 2,
        kNID_SndPlayBegin = 3,
        kNID_SndPlayEnd = 4,
        kNID_SndRecordBegin = 5,
        kNID_SndRecordEnd = 6,
        kNID_SndScanfileBegin = 7,
        kNID_SndScanfileEnd = 8,
        kNID_SndAutogainEnd = 9,
        kNID_SndGainfileEnd = 10,
        kNID_SndAudiocheckBegin = 11,
        kNID_SndAudiocheckEnd = 12
    }

    /// <summary>
    /// 播放状态
    /// </summary>
    public enum PlayStatus
    {
        /// <summary>
        /// The later members number on from 0, so Ended is 4; inserting a member shifts the rest.
        /// </summary>
        None = 0,
        Playing,
        Pause,
        Stop,
        Ended
    }

    /// <summary>
    /// 缩放类型
    /// </summary>
    public enum ZoomType
    {
        Normal = 0,
        ZoomIn,
        ZoomOut
    }

    /// <summary>
    /// 播放器事件
    /// </summary>
    public delegate void UCPlayEvent(object sender, UCPlayEventArgs e);
}
