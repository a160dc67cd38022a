using System;
using System.Runtime.InteropServices;

namespace RALLAREN.Core.Widgets.SndUtil
{
    /// <summary>
    /// SndUtil.dll 声音引擎的 P/Invoke 封装
    /// (all strings are passed as UTF-16, functions use stdcall)
    /// </summary>
    public class SndUtilImport
    {
        /// <summary>
        /// Every import uses CharSet.Unicode, so strings cross as UTF-16. GetParam's byte buffer
        /// therefore needs two bytes per char: 256 chars take a 512-byte array, read back with
        /// Encoding.Unicode. GetParam signals success with 0 while every other call uses 1, so
        /// result checks can't be shared. A NotifyDel handed over as a pointer must stay referenced
        /// from managed code while it is registered, or the garbage collector can free it while the
        /// engine still calls it. Record counts 100 ms units, so 30 s is passed as 300.
        /// </summary>
        private const string DLL_NAME = "SndUtil.dll";

        #region Delegate defines

        /// <summary>
        /// 引擎通知回调; its pointer is registered with SetParam("notify", ptr.ToString()).
        /// value points to a UTF-16 string, pUserdata is the pointer given to the call that caused the notification.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void NotifyDel(SndUtilNotifyTypes key, IntPtr value, IntPtr pUserdata);

        #endregion

        #region DllImports

        /// <summary>
        /// 设置参数, returns 1 on success.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetParam(string key, string value);

        /// <summary>
        /// 获取参数, returns 0 on success. value receives UTF-16 text, len the number of chars.
        /// For key "play_param" value carries the JSON request in and the answer back.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetParam(string key, byte[] value, ref int len);

        /// <summary>
        /// 播放文件, returns 1 on success; fileLen receives the duration in milliseconds.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int Play(string file, ref int fileLen, IntPtr pUserData);

        /// <summary>
        /// 停止, returns 1 on success.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int Stop();

        /// <summary>
        /// 扫描文件波形, returns 1 on success.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int Scanfile(string file, ref int fileLen, IntPtr pUserData);

        /// <summary>
        /// 录音, length in units of 100 ms, returns 1 on success.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int Record(string file, int length, IntPtr pUserData);

        /// <summary>
        /// 自动增益(录音检测), returns 1 on success.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int Autogain(string file, ref int fileLen, IntPtr pUserData);

        /// <summary>
        /// 文件增益, returns 1 on success.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int Gainfile(string file, ref int fileLen, IntPtr pUserData);

        /// <summary>
        /// 音频检测, returns 1 on success.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int Audiocheck(string file, ref int fileLen, IntPtr pUserData);

        /// <summary>
        /// 格式转换, returns 1 on success.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int Converter(string sourceFile, string destFile);

        #endregion
    }
}
