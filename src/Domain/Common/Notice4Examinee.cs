namespace RALLAREN.Core.Domain.Common
{
    /// <summary>
    /// 考生类消息
    /// </summary>
    public enum Notice4Examinee
    {
        /// <summary>
        /// Values run from 30002 through 30015 with no gaps, one above the
        /// Notice4App.Notice4Examinee base of 30001.
        /// </summary>
        Reset=30002,

        LoginRequest=30003,

        Login = 30004,

        Logout = 30005,//登出

        VerifyAnswer = 30006,

        ClearLogin = 30007,

        /// <summary>
        /// 获取考试异常原因列表
        /// </summary>
        GetCausationList=30008,

        /// <summary>
        /// 保存客户端行为
        /// </summary>
        SaveClientBehavior = 30009,

        /// <summary>
        /// 硬盘恢复后补做流程
        /// </summary>
        RestoreFlow = 30010,

        /// <summary>
        /// 获取当前批次考生信息列表
        /// </summary>
        GetCurBatchExamineeList = 30011,

        /// <summary>
        /// 修改禁考原因
        /// </summary>
        ChangeArrangeCode = 30012,

        /// <summary>
        /// 获取重考学生信息列表
        /// </summary>
        GetCurBatchRetakedStudents = 30013,

        /// <summary>
        /// 补考考试
        /// </summary>
        ResumeExam = 30014,

        /// <summary>
        /// Last member. A new one would take 30016 and must stay below 40001, the ExternalExe base.
        /// </summary>
        GetSuspendStuList = 30015
    }
}
