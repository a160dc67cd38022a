/*
 * P/Invoke declarations for a native face engine with three modules, each with its own init and
 * uninit entry. Detection and verification instances are created as handles written back through
 * ref parameters and are destroyed by passing the handle by value. Feature extraction takes both a
 * detection and a verification instance plus an image file path and returns a pointer to
 * engine-owned feature memory with its size; comparison takes a verification instance and two such
 * feature pointers and writes a similarity score. Results arrive as int codes matching the
 * ErrorCode constants.
 */
using System;
using System.Runtime.InteropServices;

namespace RALLAREN.Core.Widgets.IflyFaceEngine
{
    /// <summary>
    /// IflyFaceEngine.dll 人脸识别引擎的 P/Invoke 封装
    /// (RD = detection, RV = verification, RA = attributes; every function returns an ErrorCode)
    /// </summary>
    public static class IflyFaceEngineImport
    {
        /// <summary>
        /// The library is loaded by the runtime on the first call to any of these functions, using
        /// the normal DLL search order.
        /// </summary>
        private const string DLL_NAME = "IflyFaceEngine.dll";

        #region Init / UnInit

        /// <summary>
        /// CharSet.Ansi marshals resPath in the system's ANSI code page, so path characters outside
        /// that code page may not reach the native side intact.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int IIFRDInit(string resPath, IntPtr reserved);

        /// <summary>
        /// Same signature as detection init, for the verification module.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int IIFRVInit(string resPath, IntPtr reserved);

        /// <summary>
        /// The attribute module has only init and uninit entries in this class.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int IIFRAInit(string resPath, IntPtr reserved);

        /// <summary>
        /// Takes no handle, so it acts on the detection module as a whole rather than on one
        /// instance.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int IIFRDUnInit();

        [DllImport(DLL_NAME, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int IIFRVUnInit();

        [DllImport(DLL_NAME, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int IIFRAUnInit();

        #endregion

        #region Instances

        /// <summary>
        /// The native side writes the new instance handle into the caller's variable.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int IIFRDCreateInst(ref IntPtr rdInst);

        /// <summary>
        /// Verification instances are created separately; feature extraction needs one of these
        /// plus a detection instance.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int IIFRVCreateInst(ref IntPtr rvInst);

        /// <summary>
        /// The handle is passed by value, so the caller's variable still holds the old value
        /// afterwards.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int IIFRDDestroyInst(IntPtr rdInst);

        /// <summary>
        /// Counterpart of IIFRVCreateInst for verification instances.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int IIFRVDestroyInst(IntPtr rvInst);

        #endregion

        #region Features

        /// <summary>
        /// 获取图片的人脸特征; fea receives a pointer to engine-owned memory, feaSize its size in bytes.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int IIFRVGetFea(IntPtr rdInst, IntPtr rvInst, string imageFile, ref IntPtr fea, ref int feaSize);

        /// <summary>
        /// 比较两个人脸特征, score receives the similarity.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int IIFRComp(IntPtr rvInst, IntPtr fea1, IntPtr fea2, ref float score);

        #endregion
    }

    /// <summary>
    /// 引擎返回码
    /// </summary>
    public static class ErrorCode
    {
        /// <summary>成功</summary>
        public const int MOK = 0;
        /// <summary>参数无效</summary>
        public const int MERR_INVALID_PARAM = 2;
        /// <summary>图片文件无法读取</summary>
        public const int MERR_FILE_READ = 3;
    }
}
