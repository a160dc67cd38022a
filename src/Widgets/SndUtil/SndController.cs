/*
 * Drives audio playback of a sequence of files: a WPPlayList holds the queue and its cursor, and a
 * SndPlayComponent plays one file at a time. Public calls such as StartPlay, Pause, ResumePlay and
 * Stop check the private status before calling the component, and callbacks from the component
 * feed back into the same status. Every status change goes through ChangePlayStatus, which records
 * the new value and raises the matching UCPlayEvent property. When the component reports that a
 * file finished, the controller marks the status Ended and at once plays the next queued item, so
 * a list plays through with no outside calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using RALLAREN.Core.Widgets.SndUtil;

namespace RALLAREN.Core.Widgets.SndUtil
{
    /// <summary>
    /// 播放器的控制进行封装的类
    /// </summary>
    public class SndController
    {
        #region 变量定义
        /// <summary>
        /// Queue of files; its cursor decides which file Play starts next.
        /// </summary>
        private WPPlayList _currentPlayList;
        /// <summary>
        /// Starts as the enum default and changes only in ChangePlayStatus; Stop, Pause and
        /// ResumePlay read it to skip calls that do not fit the current state.
        /// </summary>
        private PlayStatus _currentStatus;
        private SndPlayComponent _sndPlayComponent;
        #endregion

        #region 自定义事件

        public UCPlayEvent BeginPlayEvent { get; set; }

        /// <summary>
        /// 暂停回放时触发的事件
        /// </summary>
        public UCPlayEvent PauseEvent { get; set; }

        /// <summary>
        /// 停止回放时触发的事件
        /// </summary>
        public UCPlayEvent StopPlayEvent { get; set; }

        /// <summary>
        /// 回放完成时触发的事件
        /// </summary>
        public UCPlayEvent PlayEndedEvent { get; set; }

        #endregion

        #region 属性定义

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public SndController()
        {
            // 初始化当前播放列表
            _currentPlayList = new WPPlayList();
            _sndPlayComponent = new SndPlayComponent();
            // 注册相关的事件
            _sndPlayComponent.PlayEnded += new SndPlayComponent.SndDelegate(SndPlayComponent_PlayEnded);
            // The component's Playing callback, not Play itself, is what moves the status to
            // Playing and raises BeginPlayEvent.
            _sndPlayComponent.Playing += new SndPlayComponent.SndDelegate(SndPlayComponent_Playing);

            // PlayStop drives the Ended and Stop transitions and the advance through the list;
            // PlayEnded is subscribed, but its handler does nothing.
            _sndPlayComponent.PlayStop += new SndPlayComponent.PlayStopDelegate(SndPlayComponent_PlayStop);
        }

        #endregion

        /// <summary>
        /// 当前播放列表
        /// </summary>
        public WPPlayList CurrentPlayList
        {
            get { return _currentPlayList; }
        }

        [DesignOnly(true)]
        public int Volumn
        {
            get
            {
                // Reads as 0, and ignores writes, when there is no component.
                return _sndPlayComponent != null ? _sndPlayComponent.OutputVolume : 0;
            }
            set
            {
                if (_sndPlayComponent != null) _sndPlayComponent.OutputVolume = value;
            }
        }
        #endregion

        #region 方法定义

        public void Clear()
        {
            // The component is stopped directly rather than through Stop, so _currentStatus is not
            // changed and StopPlayEvent is not raised here.
            _sndPlayComponent.Stop();
            _sndPlayComponent.Zoom(0);
            _currentPlayList.Clear();
        }

        #region 播放方法
        /// <summary>
        /// 刷新播放列表
        /// </summary>
        public void Refresh()
        {
            // Stopping first and then rewinding the cursor to 0 makes the following Play start
            // again at the first item.
            Stop();
            _currentPlayList.Refresh();
            Play();
        }

        /// <summary>
        /// 播放列表中的下一个音频文件
        /// </summary>
        public int Play()
        {
            // Stop returns early for None, Ended and Stop, so a queue that has just finished is
            // not stopped a second time.
            Stop();
            // GetNextItem advances the cursor even when the file later turns out to be missing, so
            // the next Play moves on past that entry.
            WPMedia item = _currentPlayList.GetNextItem();
            if (item != null)
            {
                string fileUrl = item.Url;
                if (File.Exists(fileUrl))
                {
                    return _sndPlayComponent.Play(fileUrl);
                }
            }
            // A return of 0 covers an exhausted or empty list and a path that does not exist on
            // disk; in every other case the component's own return value is passed back.
            return 0;
        }

        public int StartPlay(List<string> fileList)
        {
            // Clear empties the queue, so the new files replace the old ones rather than being
            // added to them; a null list leaves the queue empty, and Play then returns 0.
            Clear();
            if (fileList != null)
            {
                foreach (string tmpFile in fileList)
                {
                    _currentPlayList.AppendItem(tmpFile);
                }
            }
            return Play();
        }

        /// <summary>
        /// 继续播放
        /// </summary>
        public void ResumePlay()
        {
            // From Stop or Ended there is nothing to resume, so the next queued item is started;
            // for any other status except Pause the call does nothing.
            if (_currentStatus == PlayStatus.Stop || _currentStatus == PlayStatus.Ended)
            {
                Play();
            }
            else if (_currentStatus == PlayStatus.Pause)
            {
                ResumePlay(null);
            }
        }
        /// <summary>
        /// Resumes only from Pause, and changes the status to Playing only when the component
        /// returns 1, so a failed resume leaves the status at Pause.
        /// </summary>
        private void ResumePlay(object status = null)
        {
            if (_currentStatus == PlayStatus.Pause)
            {
                if (_sndPlayComponent.ResumePlay() == 1)
                {
                    ChangePlayStatus(PlayStatus.Playing);
                }
            }
        }
        /// <summary>
        /// 暂停播放
        /// </summary>
        public void Pause()
        {
            if (_currentStatus == PlayStatus.Playing)
            {
                int ret = _sndPlayComponent.Pause();
                // Any return value other than 1 leaves the status at Playing and raises no
                // PauseEvent.
                if (ret == 1)
                {
                    ChangePlayStatus(PlayStatus.Pause);
                }
            }
        }

        /// <summary>
        /// 停止播放
        /// </summary>
        public void Stop()
        {
            if (_currentStatus == PlayStatus.None || _currentStatus == PlayStatus.Ended || _currentStatus == PlayStatus.Stop)
            {
                return;
            }
            else
            {
                _sndPlayComponent.Stop();
                ChangePlayStatus(PlayStatus.Stop);
            }
        }

        public void Convert(string sourceFile, string destFile)
        {
            int res = 0;

            // Any result other than 1 from SndUtilImport is treated as a failure and thrown as an
            // exception.
            res = SndUtilImport.Converter(sourceFile, destFile);
            if (res != 1)
            {
                throw new Exception("SndUtilImport,Stop Failed");
            }
        }

        #endregion

        #region 录音方法

        /// <summary>
        /// 校验指定地点的录音文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileLen"></param>
        public void CheckRec(string fileName, out int fileLen)
        {
            // The component is stopped and the queue is emptied before the file is checked;
            // fileLen is set to -1 when there is no component to do the check.
            Clear();
            _currentPlayList.Clear();
            if (_sndPlayComponent != null)
            {
                _sndPlayComponent.CheckRec(fileName, out fileLen);
            }
            else
            {
                fileLen = -1;
            }
        }

        #endregion
        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            if (_sndPlayComponent != null)
            {
                // Stop raises StopPlayEvent only if the status was active; the direct component
                // Stop that follows runs whatever the status is.
                Stop();
                _sndPlayComponent.Stop();
            }
        }

        private void ChangePlayStatus(PlayStatus status)
        {
            // The status is stored before any handler runs, so a handler that calls back into
            // Pause, Stop or ResumePlay sees the new state.
            _currentStatus = status;
            switch (status)
            {
                case PlayStatus.Stop:
                    if (StopPlayEvent != null) StopPlayEvent(this, new UCPlayEventArgs());
                    break;
                case PlayStatus.Pause:
                    if (PauseEvent != null) PauseEvent(this, new UCPlayEventArgs());
                    break;
                case PlayStatus.Playing:
                    if (BeginPlayEvent != null) BeginPlayEvent(this, new UCPlayEventArgs());
                    break;
                case PlayStatus.Ended:
                    if (PlayEndedEvent != null) PlayEndedEvent(this, new UCPlayEventArgs());
                    break;
                // Other statuses, such as None, are recorded without raising an event.
                default:
                    break;
            }
        }
        #endregion

        #region 事件处理
        /// <summary>
        /// 播放状态
        /// </summary>
        /// <param name="pUserData"></param>
        private void SndPlayComponent_Playing(IntPtr pUserData)
        {
            ChangePlayStatus(PlayStatus.Playing);
        }

        private void SndPlayComponent_PlayEnded(IntPtr fileName)
        {
        }

        /// <summary>
        /// 播放状体监听
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="isFinish"></param>
        private void SndPlayComponent_PlayStop(IntPtr fileName, bool isFinish)
        {
            // Example: with files A and B queued, A finishing sets Ended and raises
            // PlayEndedEvent, and then Play starts B, because its Stop returns early on Ended;
            // after B the list is exhausted, so Play returns 0 and the status stays Ended.
            if (isFinish)
            {
                ChangePlayStatus(PlayStatus.Ended);
                Play();
            }
            else
            {
                // A stop that the component reports as unfinished becomes Stop and raises
                // StopPlayEvent.
                ChangePlayStatus(PlayStatus.Stop);
            }
        }
        #endregion
    }
}
