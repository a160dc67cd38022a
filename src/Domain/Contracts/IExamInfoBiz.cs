/*
 * Contract for the exam-info store. It lists task records and inserts them, looks a task up by
 * name, and gets or sets the current task by id. It also reads and writes the service IP, reads
 * config values by key, and tests whether a key is present. It can upsert the environment address
 * and has a CloseConnection.
 */
using System;
using System.Collections.Generic;
using RALLAREN.Core.Domain.Model;
using RALLAREN.Core.Domain.Model.ExamInfo;

namespace RALLAREN.Core.Domain.Contracts
{
    public interface IExamInfoBiz
    {
        List<RALLAREN.Core.Domain.Model.ExamInfo.TaskInfo> GetTaskList();
        void SetCurrentTask(String taskId);
        TaskInfo GetCurrentTask();
        String GetServiceIP();       
        void InsertTaskRecord(TaskInfo taskRecord);
        TaskInfo GetTaskByName(String taskName);
        void CloseConnection();
        void SetServiceIP(String ip);
        String GetConfigByKey(String key);
        void UpsertEnvironAddress(bool upsert, String address);
        bool ContainConfigKey(String key);
    }
}
