/*
 * Picture-engine command codes, numbered just above Notice4App.Notice4PictureEngine (180001).
 */
namespace RALLAREN.Core.Domain.Common
{
    /// <summary>
    /// 考试人脸识别客户端请求命令
    /// </summary>
    public enum Notice4PictureEngine
    {
        InitPictureEngine = 180002,
        FaceRecognition = 180003
    }
}
