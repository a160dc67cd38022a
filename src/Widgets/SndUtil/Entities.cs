/*
 * Event-argument types that each carry one or two values: a play status, a list of file paths, a
 * recording file name with a length, a zoom type, a volume, a playback position or the current
 * file name. Each constructor copies its arguments straight into settable properties, so receivers
 * can also overwrite them.
 */
using System;
using System.Collections.Generic;

namespace RALLAREN.Core.Widgets.SndUtil
{
    public class PlayStatusEventArgs : EventArgs
    {
        public PlayStatus CurrentStatus { get; set; }

        public PlayStatusEventArgs(PlayStatus status)
        {
            CurrentStatus = status;
        }
    }

    public class AddPlayListEventArgs : EventArgs
    {
        public List<string> FileFullPathList
        {
            get;
            set;
        }

        /// <summary>
        /// The list reference is kept as given, so later changes the sender makes to that list are
        /// visible through FileFullPathList.
        /// </summary>
        public AddPlayListEventArgs(List<string> fileNameList)
        {
            FileFullPathList = fileNameList;
        }
    }

    public class BeginRecordEventArgs : EventArgs
    {
        public string FileName
        {
            get;
            set;
        }

        public int Length
        {
            get;
            set;
        }

        public BeginRecordEventArgs(string fileName, int length)
        {
            FileName = fileName;
            Length = length;
        }
    }

    public class ZoomChangedEventArgs : EventArgs
    {
        public ZoomType ZoomType
        {
            get;
            set;
        }

        public ZoomChangedEventArgs(ZoomType type)
        {
            this.ZoomType = type;
        }
    }

    /// <summary>
    /// 播放音量改变
    /// </summary>
    public class VolumeChangedEventArgs : EventArgs
    {
        public int Volumn
        {
            get;
            set;
        }

        public VolumeChangedEventArgs(int volumn)
        {
            Volumn = volumn;
        }
    }

    public class UCPlayEventArgs : EventArgs
    {
        public double CurrentPosition { get; set; }

        /// <summary>
        /// Leaves CurrentPosition at 0; SndController raises all of its playback events through
        /// this constructor.
        /// </summary>
        public UCPlayEventArgs() { }
        public UCPlayEventArgs(double position)
        {
            CurrentPosition = position;
        }
    }

    public class UCPlayFileChangedEventArgs : EventArgs
    {
        public string CurrentFileName { get; set; }

        public UCPlayFileChangedEventArgs(string fileName)
        {
            CurrentFileName = fileName;
        }
    }
}
