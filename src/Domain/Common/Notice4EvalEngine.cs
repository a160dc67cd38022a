namespace RALLAREN.Core.Domain.Common
{
    /// <summary>
    /// 考试评分客户端请求命令
    /// </summary>
    public enum Notice4EvalEngine
    {
        /// <summary>
        /// 初始化评分引擎
        /// </summary>
        InitEngine = 120002,

        /// <summary>
        /// 评分引擎读取授权时间
        /// </summary>
        CheckEngineAuthorization = 120003,

        /// <summary>
        /// 评分引擎读取HASP时间
        /// </summary>
        CheckHASPPassword = 120004,

        /// <summary>
        /// 考生评分
        /// </summary>
        EvalExamineeData = 120005,

        /// <summary>
        /// 反初始化UTP评分服务
        /// </summary>
        UninitEngine = 120006,

        /// <summary>
        /// 将口语语音转换为文字
        /// </summary>
        SpeechEvaluate = 120007,

        /// <summary>
        /// 是否初始化过
        /// </summary>
        CheckExist = 120008,

        /// <summary>
        /// 初始化验证数据
        /// </summary>
        InitVerifyData = 120009,

        /// <summary>
        /// 验证加密锁口令
        /// </summary>
        VerifyDonglePsw = 120010,

        /// <summary>
        /// 从加密锁获取时间
        /// </summary>
        GetDongleTime = 120011,

        /// <summary>
        /// Notice4Phase also has GetVerifyPassword, VerifyDonglePsw and GetDongleTime, but in the
        /// 8000x range. These names repeat across enums, so only the numbers, 120010 to 120012
        /// here, keep them apart.
        /// </summary>
        GetVerifyPassword = 120012
    }
}
