namespace RALLAREN.Core.Domain.Model.Task
{
   /// <summary>
   /// DOWNLOAD is the only negative value. A zeroed field reads as NONE.
   /// </summary>
   public enum ExamStatus
    {
        DOWNLOAD = -1,//等待下载
        NONE = 0,//未登录
        NONTEST = 1,//正在考试中
        TESTING = 2,//完成考试
        FINISHTEST = 3,//完成上传答案
        FINISHUPLOAD = 4,//完成上传录音（不含听力）
        FINISHUPLOADWAV = 5,//完成上传录音（含听力）
        FINISHCHECKWAV = 6,//完成校验录音
        HISTORY = 7,//导入考生
    }
}
