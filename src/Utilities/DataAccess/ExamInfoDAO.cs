/*
 * Stores and reads exam task records and key/value settings in an SQLite database whose path comes
 * from the global configuration. OnInitConfigObject creates the single helper that every other
 * member goes through, so it must run before any query, and CloseConnection disposes that helper.
 * Task rows from TaskList are mapped to TaskInfo by one shared converter. The Configuration table
 * holds settings such as the current TaskId, the service IP and the environment service address,
 * and writes that change the current task or settings run through helper transactions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using UTBase.Utilities;
using RALLAREN.Core.Domain;
using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Domain.Contracts;
using RALLAREN.Core.Domain.Model.ExamInfo;

namespace RALLAREN.Core.Utilities.DataAccess
{
    internal class ExamInfoDAO : UtilityBase, IExamInfoBiz
    {
        /// <summary>
        /// Assigned only in OnInitConfigObject, so until that runs every query dereferences null.
        /// </summary>
        private SQLiteHelper _helper;

        protected override void OnInitConfigObject(UTBase.AppConfigObject cfgObj)
        {
            // The config object is cast with as, so an object that is not an IGlobalVars leaves gv
            // null and the next line throws.
            IGlobalVars gv = cfgObj as IGlobalVars;
            _helper = new SQLiteHelper(gv.AppDirs.ExamInfoDb3Path, RALLAREN.Core.Domain.Common.ConstVars.DefaultPassword);
        }

        #region IExamInfoBiz 成员

        /// <summary>
        /// Makes taskId the current task in one transaction. It stores the id under the
        /// Configuration key TaskId and sets that task's TaskList status to 2, so GetCurrentTask
        /// and the status filter in GetTaskList see the change together. Both statements are
        /// UPDATEs, so a missing TaskId key or an unknown task leaves that row unchanged.
        /// </summary>
        public void SetCurrentTask(string taskId)
        {
            string sql = "Update Configuration Set Value=? Where Key=?";
            string updateTaskStatusSQL = "update TaskList set status=2 where TaskId=?";

            TransactionSQL sqlo = new TransactionSQL(sql, TransactionAction.ExecuteNonQuery);
            // Parameters bind in order: taskId fills Value, and the literal "TaskId" fills Key.
            sqlo.AppendParams(taskId, "TaskId");

            TransactionSQL sqlTaskStatus = new TransactionSQL(updateTaskStatusSQL, TransactionAction.ExecuteNonQuery);
            sqlTaskStatus.AppendParams(taskId);

            _helper.ExecuteTransaction(new TransactionSQL[] { sqlo, sqlTaskStatus });
        }

        public List<TaskInfo> GetTaskList()
        {
            List<TaskInfo> list = new List<TaskInfo>();
            // Status 2 is the value SetCurrentTask writes, so the current task stays in this list;
            // rows with any other status are left out.
            string sql = "select * from TaskList Where Status in (1,2)"; //已下载
            using (DataSet ds = _helper.ExecuteDataset(sql))
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    list.Add(ConvertTask(dr));
                }
            }
            return list;
        }
        /// <summary>
        /// 根据TaskId获取任务信息
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        public List<TaskInfo> GetTaskById(string taskId)
        {
            List<TaskInfo> list = new List<TaskInfo>();
            string sql = "select * from TaskList Where TaskId = ? and Status in (1,2)"; //已下载
            // A null id is bound as an empty string rather than NULL. The same status filter as
            // GetTaskList applies, so an unknown or filtered-out id yields an empty list, not
            // null.
            using (DataSet ds = _helper.ExecuteDataset(sql, taskId ?? string.Empty))
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    list.Add(ConvertTask(dr));
                }
            }
            return list;
        }
        public TaskInfo GetCurrentTask()
        {
            TaskInfo ti = null;

            // The subquery reads the stored TaskId. If that key is absent it yields NULL, no row
            // matches, and the method returns null.
            string sql = "select * from TaskList Where TaskID=(select Value from Configuration where Key = 'TaskId')";
            DataRow dr = _helper.ExecuteDataRow(sql);
            if (dr != null)
            {
                ti = ConvertTask(dr);
            }

            return ti;
        }
        /// <summary>
        /// NULL text columns come back as empty strings because DBNull.ToString is empty. A NULL in
        /// Id, Type, the counts, PaperStatus or Status makes Convert throw. Type is cast straight
        /// to TaskType, so any stored integer is accepted.
        /// </summary>
        private TaskInfo ConvertTask(DataRow dr)
        {
            return new TaskInfo
            {
                Id = Convert.ToInt32(dr["Id"]),
                TaskId = dr["TaskId"].ToString(),
                ManagerCenterId = dr["ManagerCenterId"].ToString(),
                TaskName = dr["TaskName"].ToString(),
                TaskPassword = dr["TaskPassword"].ToString(),
                TaskPath = dr["TaskPath"].ToString(),
                Type = (TaskType)Convert.ToInt32(dr["Type"]),
                VenueId = dr["VenueId"].ToString(),
                ExamineeCount = Convert.ToInt32(dr["ExamineeCount"]),
                ExamMachineCount = Convert.ToInt32(dr["ExamMachineCount"]),
                PaperStatus = Convert.ToBoolean(dr["PaperStatus"]),
                PlanName = dr["PlanName"].ToString(),
                Status = Convert.ToInt32(dr["Status"]),
                TaskDate = dr["TaskDate"].ToString(),
                VenueName = dr["VenueName"].ToString(),
                ExamRoom = dr["ExamRoom"].ToString()
            };
        }
        //检查学生登陆答题时，服务IP是否存在
        public string GetServiceIP()
        {
            string ip = string.Empty;
            string sql = "select Value from Configuration where Key = 'EmmServiceIP'";
            // Returns an empty string when the query gives null, so callers only need to test for
            // empty.
            object obj = _helper.ExecuteScalar(sql);
            if (obj != null)
            {
                ip = obj.ToString();
            }
            return ip;
        }


        public void InsertTaskRecord(TaskInfo taskRecord)
        {
            // TaskDate is stamped with the current local time in the default string format, not
            // taskRecord.TaskDate. TaskPath is stored empty, PaperStatus is stored as 1 or 0, and
            // Status is not written.
            string sql = @"Insert Into TaskList (ManagerCenterId, TaskId, TaskName, TaskDate, TaskPath, 
            ExamMachineCount, ExamineeCount, Type, PaperStatus) Values (?,?,?,?,?,?,?,?,?)";
            _helper.ExecuteNonQuery(sql, taskRecord.ManagerCenterId, taskRecord.TaskId,
                taskRecord.TaskName, DateTime.Now.ToString(), string.Empty, taskRecord.ExamMachineCount,
                taskRecord.ExamineeCount, taskRecord.Type, taskRecord.PaperStatus ? 1 : 0);
        }

        public TaskInfo GetTaskByName(string taskName)
        {
            TaskInfo ti = null;
            // Unlike GetTaskById there is no status filter, and only the single row ExecuteDataRow
            // returns is converted.
            string sql = "Select * From TaskList Where TaskName=?";
            DataRow dr = _helper.ExecuteDataRow(sql, taskName);
            if (dr != null)
            {
                ti = ConvertTask(dr);
            }

            return ti;
        }

        public void CloseConnection()
        {
            _helper.Dispose();
        }

        public void SetServiceIP(string ip)
        {
            // This is an UPDATE only, so it changes nothing until an EmmServiceIP row exists.
            string sql = "Update Configuration Set Value=? Where Key=?";
            TransactionSQL sqlo = new TransactionSQL(sql, TransactionAction.ExecuteNonQuery);
            sqlo.AppendParams(ip, "EmmServiceIP");
            _helper.ExecuteTransaction(new TransactionSQL[] { sqlo });
        }

        public string GetConfigByKey(string key)
        {
            string value = string.Empty;
            string sql = "select Value from Configuration where Key = ?";
            // A missing key and a null key both return an empty string, so this cannot tell a
            // missing key from an empty value; ContainConfigKey can.
            object obj = _helper.ExecuteScalar(sql, key ?? string.Empty);
            if (obj != null)
            {
                value = obj.ToString();
            }
            return value;
        }


        /// <summary>
        /// When upsert is true the existing EnvironServiceAddress row is updated; when it is false
        /// a new row is inserted. The caller chooses, and ContainConfigKey("EnvironServiceAddress")
        /// reports which case holds.
        /// </summary>
        public void UpsertEnvironAddress(bool upsert, string address)
        {
            string sql = "";
            if (upsert)
            {
                sql = "update Configuration Set Value=? Where Key='EnvironServiceAddress'";
            }
            else
            {
                sql = "insert into Configuration(Value,Key) values(?,'EnvironServiceAddress')";
            }

            TransactionSQL sqlo = new TransactionSQL(sql, TransactionAction.ExecuteNonQuery);
            sqlo.AppendParams(address);
            _helper.ExecuteTransaction(new TransactionSQL[] { sqlo });
        }

        public bool ContainConfigKey(string key)
        {
            string sql = "select count(*) from configuration where Key = ?";

            object obj = _helper.ExecuteScalar(sql, key ?? string.Empty);
            
            // The count is compared as text: a count of 1 gives "1" and true, and a count of 0
            // gives "0" and false.
            if (obj.ToString() != "0")
            {
                return true;
            }
            return false;
        }


        #endregion
    }
}
