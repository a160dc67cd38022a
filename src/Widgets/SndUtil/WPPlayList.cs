/*
 * Keeps an ordered list of WPMedia items and a cursor that marks the next item to hand out.
 * GetNextItem returns the item at the cursor and moves past it, IsEnded reports whether the cursor
 * has reached the end, and Refresh and Clear set the cursor back to 0. RemoveItem shifts the
 * cursor so that the next item returned stays the same.
 */
using System;
using System.Collections.Generic;

namespace RALLAREN.Core.Widgets.SndUtil
{
    public class WPPlayList
    {
        List<WPMedia> _playList;
        /// <summary>
        /// Index of the next item GetNextItem returns; starts at 0.
        /// </summary>
        int _currentIndex;
        public WPPlayList()
        {
            _playList = new List<WPMedia>();
        }

        public void Refresh()
        {
            _currentIndex = 0;
        }

        /// <summary>
        /// 取下一个播放项
        /// </summary>
        /// <returns></returns>
        public WPMedia GetNextItem()
        {
            WPMedia tmpMedia = null;
            if (_currentIndex < _playList.Count)
            {
                // The post-increment returns the current item and then advances, so with three
                // items the calls return items 0, 1 and 2, and then null.
                tmpMedia = _playList[_currentIndex++];
            }
            return tmpMedia;
        }

        /// <summary>
        /// 新加播放项
        /// </summary>
        /// <param name="url"></param>
        /// <param name="userStatus"></param>
        public void AppendItem(string url, object userStatus=null)
        {
            _playList.Add(new WPMedia(url,userStatus));
        }

        public void AppendItem(WPMedia item)
        {
            _playList.Add(item);
        }

        /// <summary>
        /// 是否播放完成
        /// </summary>
        /// <returns></returns>
        public bool IsEnded()
        {
            bool r = true;
            if (_currentIndex < _playList.Count)
            {
                r = false;
            }
            return r;
        }

        /// <summary>
        /// 插入播放项
        /// </summary>
        /// <param name="item"></param>
        /// <param name="index"></param>
        public void InsertItem(WPMedia item, int index)
        {
            _playList.Insert(index, item);
        }

        /// <summary>
        /// 删除指定项播放
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool RemoveItem(WPMedia item)
        {
            int index = _playList.IndexOf(item);
            // Example: with items A, B and C and the cursor at 2, removing A at index 0 lowers the
            // cursor to 1, which still points at C. Only the first equal entry is found and
            // removed.
            if (index >= 0 && index < _currentIndex) _currentIndex--;
            return _playList.Remove(item);
        }

        /// <summary>
        /// 清除播放项
        /// </summary>
        public void Clear()
        {
            _currentIndex = 0;
            _playList.Clear();
        }
    }
}
