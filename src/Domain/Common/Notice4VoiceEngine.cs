/*
 * Voice-engine command code, numbered just above Notice4App.Notice4VoiceEngine (190001).
 */
namespace RALLAREN.Core.Domain.Common
{
    /// <summary>
    /// 考试声纹识别客户端请求命令
    /// </summary>
    public enum Notice4VoiceEngine
    {
        IVectorCompare = 190002
    }
}
