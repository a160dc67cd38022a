using System;
using System.Collections.Generic;
using System.Data;
using RALLAREN.Core.Domain.Model.Task;
using RALLAREN.Core.Domain.Model;
using RALLAREN.Core.Domain.Model.Resource;

namespace RALLAREN.Core.Domain.Contracts
{
    /// <summary>
    /// 任务管理
    /// </summary>
    public interface ITaskBiz
    {
        /// <summary>
        /// The other members take no database path. They act on the task database opened here, such
        /// as the file from AppDirectory.GetTaskDbFile.
        /// </summary>
        void SetTaskConnection(String taskDbPath);
        /// <summary>
        /// This pairs with SetTaskConnection and closes what it opened.
        /// </summary>
        void CloseConnection();

        /// <summary>
        /// 分页获取考生信息列表，统计了考生的主次监考人数
        /// </summary>
        /// <param name="id">考生准考证号</param>
        /// <param name="name">考生姓名</param>
        /// <param name="batchNum">批次号</param>
        /// <param name="examStatus">考试状态：0:未登录，1:登录成功 2:登录失败 3:登录异常</param>
        /// <param name="resultFlag">考试结果：0:非正常 1:正常</param>
        /// <param name="enabled">禁考考生</param>
        /// <param name="pagesize">页大小</param>
        /// <param name="pageIndex">页索引（从0开始）</param>
        /// <returns>PagingDataInfo.Data包含：主考，辅考，巡考人数</returns>
        PagingDataInfo<ExamineeInfo> GetExamineeList(string id, string name, int? batchNum, int? examStatus, int? resultFlag, int? enabled, int pagesize, int pageIndex);

        /// <summary>
        /// This returns an untyped DataTable. Its column layout is not defined by this interface.
        /// </summary>
        DataTable GetExamineeAllPaper(List<string> ids);
        //参加考试的学生
        List<ExamineeInfo> GetExamineeListByAuthStatus(int batchNum,int authStatus);
        /// <summary>
        /// 获取当前批次考生列表
        /// </summary>
        /// <param name="batchNum">当前批次号</param>
        /// <returns>返回获取的考生集合</returns>
        List<ExamineeFeaInfo> GetCurBatchExamineeFaceFeaList(int batchNum);

        /// <summary>
        /// 获取当前批次考生指纹特征信息列表
        /// </summary>
        /// <param name="batchNum">当前批次号</param>
        /// <returns>返回获取的考生特征信息合集</returns>
        List<ExamineeFeaInfo> GetCurBatchExamineeFingerFeaList(int batchNum);

        /// <summary>
        /// 获取批次考生总数
        /// </summary>
        /// <param name="batchNum">批次号</param>
        /// <returns>批次人数</returns>
        int GetBatchExamineeCount(int batchNum);

        /// <summary>
        /// 获取批次的所有考生
        /// </summary>
        /// <param name="batchNum">批次号</param>
        /// <returns>考生信息集合</returns>
        List<ExamineeInfo> GetAllExaminee(int batchNum);

        /// <summary>
        /// 获取所有考生信息
        /// </summary>
        /// <param name="name"></param>
        /// <param name="batchNum"></param>
        /// <param name="examStatus"></param>
        /// <param name="resultFlag"></param>
        /// <param name="enabled"></param>
        /// <returns></returns>
        List<ExamineeInfo> GetAllExaminee(string name, int? batchNum, int? examStatus, int? resultFlag, int? enabled);

        /// <summary>
        /// 获取考生总数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="batchNum"></param>
        /// <param name="examStatus"></param>
        /// <param name="resultFlag"></param>
        /// <param name="enabled"></param>
        /// <returns></returns>
        int GetExamineeCount(string name, int? batchNum, int? examStatus, int? resultFlag, int? enabled);

        /// <summary>
        /// 获取班级名称类别集合
        /// </summary>
        /// <returns></returns>
        List<String> GetClassNameCategroy();

        /// <summary>
        /// 获取批次信息
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        ExamBatchInfo GetTaskBatch(int num);

        /// <summary>
        /// 获取下个批次的批次号
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        int GetNextTaskBatchNum(int num);

        /// <summary>
        /// 获取批次列表
        /// </summary>
        /// <returns></returns>
        List<ExamBatchInfo> GetTaskBatchList();

        /// <summary>
        /// 更改考试成绩
        /// </summary>
        /// <param name="lst"></param>
        void ChangeExamineeResultFlag(List<ChangeExamineeResultFlagInfo> lst);

        /// <summary>
        /// 修改考试成绩
        /// </summary>
        /// <param name="lst"></param>
        void ChangeStuResultFlag(List<ChangeExamineeResultFlagInfo> lst);

        /// <summary>
        /// 检查考生是否可修改成绩
        /// </summary>
        /// <param name="batchNum"></param>
        /// <param name="examineeId"></param>
        /// <returns></returns>
        bool CheckCouldChangeResult(int batchNum,string examineeId);

        /// <summary>
        /// 设置考生登陆时间
        /// </summary>
        /// <param name="examineeId"></param>
        /// <param name="batchNum"></param>
        void SetExamineeLoginTime(string examineeId, int batchNum);

        /// <summary>
        /// 保存考生信息
        /// </summary>
        /// <param name="examineeInfo"></param>
        void SaveExamineeLoginInfo(ExamineeInfo examineeInfo);

        /// <summary>
        /// 获取批次信息条目
        /// </summary>
        /// <param name="batchNum">考试批次号</param>
        /// <returns>返回批次集合</returns>
        ExamBatchInfo GetTaskBatchInfo(int batchNum);

        /// <summary>
        /// 获取指定配置项
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        string GetTaskConfig(string key);

        /// <summary>
        /// 获取全部配置项
        /// </summary>
        /// <returns></returns>
        Dictionary<string, string> GetTaskConfig();

        /// <summary>
        /// 保存UTP配置项
        /// </summary>
        /// <param name="cfgs"></param>
        void SetTaskConfig(Dictionary<string, string> cfgs);

        /// <summary>
        /// 获取考生，通过批次和准考证号
        /// </summary>
        /// <param name="batchNum">批次号</param>
        /// <param name="examinee">准考证号</param>
        /// <returns></returns>
        ExamineeInfo FindExaminee(int batchNum, string examinee);

        /// <summary>
        /// The parameters match FindExaminee, but this is a separate member used for login lookups,
        /// so it need not return the same result.
        /// </summary>
        ExamineeInfo FindExamineeForLogin(int batchNum, string examinee);

        /// <summary>
        /// 获取考生，通过考生信息
        /// </summary>
        /// <param name="examinee">考生信息</param>
        /// <returns></returns>
        ExamineeInfo FindLooseExaminee(string examinee);

        /// <summary>
        /// 获取多个考生，通过考生信息
        /// </summary>
        /// <param name="examinee">考生信息</param>
        /// <returns></returns>
        List<ExamineeInfo> FindExaminees(string examinee);


        /// <summary>
        /// 获取已登录考生列表
        /// </summary>
        List<ExamineeInfo> GetLoginedExaminees(int batchNum);

        /// <summary>
        /// 获取未登录考生列表
        /// </summary>
        /// <param name="batchNum"></param>
        /// <returns></returns>
        List<ExamineeInfo> GetNoLoginExaminees(int batchNum);

        /// <summary>
        /// 设置批次的试卷、试卷包密码信息
        /// </summary>
        /// <param name="batchNum"></param>
        /// <param name="paperCode"></param>
        /// <param name="paperGroupPwd"></param>
        void SetBatchPaper(int batchNum, string paperCode, string paperGroupPwd);

        /// <summary>
        /// 设置批次状态
        /// </summary>
        /// <param name="batchNum"></param>
        /// <param name="batchStatus">0：未启动 1：正在进行 2：已完成</param>
        void SetBatchState(int batchNum, int batchStatus);

        /// <summary>
        /// The begin time is passed and returned as a string, not a DateTime, so writers and
        /// readers must agree on its format.
        /// </summary>
        void SetBeginExamTime(int batchNum, string beginTime);

        /// <summary>
        /// This returns the string stored by SetBeginExamTime for the same batch.
        /// </summary>
        string GetBeginExamTime(int batchNum);

        /// <summary>
        /// 禁用AB场并正在进行中的批次
        /// </summary>
        /// <param name="batchNum"></param>
        void DisabledBeforeBatchState(int batchNum);

        /// <summary>
        /// This takes whole ExamineeInfo objects for a bulk update. It has no batch argument, so
        /// each object's BatchNum must already be set.
        /// </summary>
        void UpdateExamineeInfos(List<ExamineeInfo> infos);

        /// <summary>
        /// This is the resume-exam counterpart of UpdateExamineeInfos and takes the same list type.
        /// </summary>
        void UpdateResumeExamineeInfos(List<ExamineeInfo> infos);

        /// <summary>
        /// 设置当前批次
        /// </summary>
        /// <param name="batchNum"></param>
        void SetCurrentBatch(int batchNum);

        /// <summary>
        /// 插入考生菜单批次信息
        /// </summary>
        /// <param name="infos">菜单批次信息集合</param>
        void ChangeExamineeBatchInfos(List<BatchChangeInfo> infos);

        /*已登录扫描机*/
        /// <summary>
        /// 判断考生是否已登录
        /// </summary>
        /// <param name="examineeId"></param>
        /// <param name="ecpKey"></param>
        /// <returns></returns>
        bool ExamineeIsLogined(string examineeId, string ecpKey);

        /// <summary>
        /// 获取已登录的扫描机信息
        /// </summary>
        /// <param name="examineeId"></param>
        /// <returns></returns>
        LoginedSetInfo GetLoginedSetInfo(string examineeId);

        /// <summary>
        /// 添加已登录的扫描机
        /// </summary>
        /// <param name="examineeId"></param>
        /// <param name="ecpId"></param>
        /// <param name="ecpKey"></param>
        void AddLoginedSet(string examineeId, string ecpId, string ecpKey);

        /// <summary>
        /// 删除已登录的扫描机信息
        /// </summary>
        /// <param name="examineeId"></param>
        void DeleteLoginedSet(string examineeId);

        /// <summary>
        /// 获取已登录考生列表
        /// </summary>
        /// <returns></returns>
        List<LoginedSetInfo> GetLoginedSetInfoList();

        /// <summary>
        /// 清除已登录扫描机信息
        /// </summary>
        void ClearLoginedSet();

        /// <summary>
        /// 插入批次
        /// </summary>
        /// <param name="exambatch"></param>
        void InsertExambatch(ExamBatchInfo exambatch);

        /// <summary>
        /// 保存考生的答案和分数
        /// </summary>
        /// <param name="examineeId">考生Id</param>
        /// <param name="examBatch">批次Id</param>
        /// <param name="oralScores">口语成绩列表</param>
        /// <param name="listenScores">听力成绩列表</param>
        void SaveExamineeAnwer(string examineeId, int examBatch,
                                List<OralScoreInfo> oralScores, List<ListenScoreInfo> listenScores);

        /// <summary>
        /// 保存客户端试场日志
        /// </summary>
        /// <param name="examBehaviorInfo"></param>
        void ExamLog(ExamBehaviorInfo examBehaviorInfo);

        /// <summary>
        /// 保存客户端异常日志
        /// </summary>
        /// <param name="clientBehaviorInfo"></param>
        void ClientLog(ClientBehaviorInfo clientBehaviorInfo);
        /// <summary>
        /// 更新考生照片比对状态
        /// </summary>
        /// <param name="batchNum">批次号</param>
        /// <param name="examineeId">考生准考证号</param>
        /// <param name="result">AuthStatus</param>
        void UpdateExamineePhotoCheckFlag(int batchNum, string examineeId, int result);
        /// <summary>
        /// 更新考生身份证的比对状态
        /// </summary>
        /// <param name="batchNum"></param>
        /// <param name="examineeId"></param>
        /// <param name="result"></param>
        void UpdateExamineeIdentityCheckResult(int batchNum, string examineeId, int result);

        /// <summary>
        /// 声音比对结果回馈，保存到数据库
        /// </summary>
        /// <param name="examineeId">考生ID</param>
        /// <param name="examBatch">批次号</param>
        /// <param name="result">比对结果状态 0正常 1异常</param>
        void UpdateSpeechCompareState(string examineeId, int examBatch, int result);
        /// <summary>
        /// 更改禁考原因
        /// </summary>
        /// <param name="examineeId"></param>
        /// <param name="batchNum"></param>
        /// <param name="arrangeCode"></param>
        void ChangeArrangeCode(string examineeId, int batchNum, string arrangeCode);

        /// <summary>
        /// Like CheckCouldChangeResult, this takes the batch first and the examinee second.
        /// SetExamineeLoginTime and UpdateSpeechCompareState put the examinee first, so check the
        /// argument order.
        /// </summary>
        bool IsRetake(int batchNum, string examineeId);

        /// <summary>
        /// 保存考试结果统计报告
        /// </summary>
        /// <param name="examBatch"></param>
        void SaveExamReport(int examBatch);
        /// <summary>
        /// 获取重考学生信息列表
        /// </summary>
        /// <param name="batchNum"></param>
        /// <returns></returns>
        List<ExamineeInfo> GetCurBatchRetakedStudents(int batchNum);

      
        /// <summary>
        /// Unlike most examinee lists here, this takes no batch number.
        /// </summary>
        List<ExamineeInfo> GetSuspendExaminee();

        /// <summary>
        /// This pairs with StatisticExamineeNotInOrign. Both take the same batch and orign values,
        /// so callers can split one batch two ways.
        /// </summary>
        DataTable StatisticExamineeInOrign(int batchNum, int orign);

        DataTable StatisticExamineeNotInOrign(int batchNum, int orign);

        /// <summary>
        /// isAssigned selects which group of examinees in the batch is counted.
        /// </summary>
        DataTable StatisticExamineeState(int batchNum, bool isAssigned);

        /// <summary>
        /// This returns the batch's abnormal examinees as an untyped DataTable, not as ExamineeInfo
        /// objects.
        /// </summary>
        DataTable GetAbnormalExamineeList(int batchNum);

        /// <summary>
        /// This takes no batch number and reports across batches.
        /// </summary>
        DataTable EnvironmentBatchReport();

        /// <summary>
        /// type is a plain integer here and in SaveComputeCheckInfo and GetComputeInfo. MachineType
        /// defines ClientComputer as 1.
        /// </summary>
        DataTable GetComputeInfoByType(int type);

        /// <summary>
        /// hasDog is an integer flag, not a bool. seat defaults to an empty string when omitted.
        /// </summary>
        void SaveComputeCheckInfo(int type, int hasDog, string ecpKey, string checkData, string versionInfo, string seat = "");

        /// <summary>
        /// A record is found by both type and ecpKey, the key also used for logged-in examination
        /// machines.
        /// </summary>
        DataTable GetComputeInfo(int type, string ecpKey);

        /// <summary>
        /// This takes the same CapturerStudentInfo type that GetNeedSyncExaminee returns.
        /// </summary>
        void SyncCapturerInfo(List<CapturerStudentInfo> studentList);

        List<CapturerStudentInfo> GetNeedSyncExaminee();
      
    }
}
