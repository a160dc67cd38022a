namespace RALLAREN.Core.Domain.Common
{
    /// <summary>
    /// 考试任务类消息
    /// </summary>
    public enum Notice4Task
    {
        /// <summary>
        /// 重置
        /// </summary>
        Reset = 70002,

        /// <summary>
        /// 获取考试任务列表
        /// </summary>
        GetTaskList = 70003,

        /// <summary>
        /// 获取考试批次列表
        /// </summary>
        GetBatchList = 70004,

        /// <summary>
        /// 获取考试批次考生列表
        /// </summary>
        GetExamineeList = 70005,

        /// <summary>
        /// 获取批次非听力试卷列表
        /// </summary>
        GetPagedExamineeAllPaper = 70006,

        /// <summary>
        /// 获取当前考试任务
        /// </summary>
        GetCurrentTask = 70007,

        /// <summary>
        /// 获取当前考试批次
        /// </summary>
        GetCurrentBatch = 70008,

        /// <summary>
        /// 设置当前考试任务
        /// </summary>
        SetCurrentTask,

        /// <summary>
        /// 设置当前考试批次
        /// </summary>
        SetCurrentBatch = 70010,

        /// <summary>
        /// 获取下一批的批次号
        /// </summary>
        GetNextBatchNum = 70011,

        /// <summary>
        /// 获取批次启动方式列表
        /// </summary>
        GetStartModeList = 70012,

        /// <summary>
        /// 设置启动模式
        /// </summary>
        SetStartMode = 70013,

        /// <summary>
        /// 修改考试结果状态
        /// </summary>
        ChangeExamineeResultFlag = 70014,

        /// <summary>
        /// 修改考生批次
        /// </summary>
        ChangeExamineeBatch = 70015,

        /// <summary>
        /// 保存考生信息
        /// </summary>
        SaveExamineeInfo = 70016,

        /// <summary>
        /// 获取任务配置
        /// </summary>
        GetConfiguration = 70017,

        /// <summary>
        /// 获取已登录扫描机
        /// </summary>
        GetLoginedExaminees = 70018,

        /// <summary>
        /// 获取最后一次任务（已发布的）
        /// </summary>
        GetLastTask = 70019,

        /// <summary>
        /// 获取批次考生总数
        /// </summary>
        GetBatchExamineeCount = 70020,

        /// <summary>
        /// 获取所有考生信息
        /// </summary>
        GetAllExaminee=70021,

        /// <summary>
        /// 获取考生总数
        /// </summary>
        GetExamineeCount=70022,

         /// <summary>
        /// 获取班级类别
        /// </summary>
        GetClassNameCategroy=70023,

        /// <summary>
        /// 查看考生详细信息
        /// </summary>
        ViewAllStudentDetail = 70024,
        /// <summary>
        /// 获取考生照片数目
        /// </summary>
        GetExamineePhotos = 70025,

        /// <summary>
        /// Every value from 70002 to 70045 is used. SetCurrentTask has no explicit number, so it
        /// takes 70009, one above GetCurrentBatch. A member added between them without a number
        /// would take 70009 and push SetCurrentTask to 70010, the value of SetCurrentBatch.
        /// </summary>
        GetPhotosDir = 70026,

        /// <summary>
        /// 获取已授权考生列表
        /// </summary>
        GetAuthExamineeList = 70027,

        /// <summary>
        /// 获取未登录考生列表
        /// </summary>
        GetNoLoginExaminees = 70028,

        /// <summary>
        /// 保存考试结果统计报告
        /// </summary>
        SaveExamResultReport = 70029,

        /// <summary>
        /// 获取批次信息条目
        /// </summary>
        GetBatchInfo=70030,

        /// <summary>
        /// 获取批次统计报告
        /// </summary>
        GetBatchReport=70031,
        /// <summary>
        /// 打印批次统计报告
        /// </summary>
        PrintBatchReport=70032,
        /// <summary>
        /// 导出批次统计报告
        /// </summary>
        ExportBatchReport = 70033,

        /// <summary>
        /// 获完整任务配置
        /// </summary>
        GetTaskConfig = 70034,

        /// <summary>
        /// 验证重考暗号
        /// </summary>
        ValidRetakeCode=70035,

        /// <summary>
        /// 修改考生结果状态
        /// </summary>
        ChangeStuResultFlag=70036,

        /// <summary>
        /// 检查考生是否可修改成绩状态
        /// </summary>
        CheckCouldChangeResult=70037,

        /// <summary>
        /// The environment-check members run from 70038 to 70045. Anything added after
        /// SaveEcpCheckData continues at 70046 and must stay below 80001, where the Phase range
        /// begins.
        /// </summary>
        EnvironmentBatchInfo = 70038,

        EnvironmentCheckReport = 70039,

        GetEnvironServiceAddress = 70040,

        ExpEnvironmentReport = 70041,

        GetWebApiOrgnizations = 70042,

        UploadEnviroData = 70043,

        ClearEnviroData = 70044,

        /// <summary>
        /// Last member with no trailing comma, so adding a member means putting a comma here first.
        /// </summary>
        SaveEcpCheckData = 70045
    }
}
