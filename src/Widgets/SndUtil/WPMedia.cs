/*
 * Holds one playlist entry: a location string and an optional caller-supplied object, both set
 * once by the constructor and readable only afterwards.
 */
namespace RALLAREN.Core.Widgets.SndUtil
{
    public class WPMedia
    {
        string _url;
        object _userStatus;

        /// <summary>
        /// 播放地址
        /// </summary>
        public string Url
        {
            get { return _url; }
        }

        /// <summary>
        /// 自定义参数
        /// </summary>
        public object UserStatus
        {
            get { return _userStatus; }
        }

        public WPMedia(string url, object userStatus)
        {
            _url = url;
            _userStatus = userStatus;
        }
    }
}
