/*
 * Reads and writes one exam task's SQLite database: batches (ExamBatch), examinees (Examinees),
 * configuration, logged-in machines (LoginedSet), answers and scores, behaviour logs, reports and
 * machine check records. SetTaskConnection must run first, because it creates the helper that
 * almost every other method uses. Single-row edits run one statement each. Multi-row edits collect
 * parameter rows in TransactionSQL objects and commit them in one ExecuteTransaction call. An
 * examinee can have one row per batch. When they move to another batch, the old row gets Enabled=0
 * and its ChangedBatch points at the new batch number. A ChangedBatch of -1 marks a row that has
 * not moved on, and the retake, face-feature and abnormal-list queries follow these links.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using UTBase.Utilities;
using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Domain.Contracts;
using RALLAREN.Core.Domain.Model;
using RALLAREN.Core.Domain.Model.Task;
using System.Text;

namespace RALLAREN.Core.Utilities.DataAccess
{
    /// <summary>
    /// 监考任务数据库DAO处理类
    /// </summary>
    public class TaskDAO : UtilityBase, ITaskBiz
    {
        /// <summary>
        /// Stays null until SetTaskConnection creates it. ExamLog and ClientLog check for null and
        /// return quietly; the other members use it directly.
        /// </summary>
        private SQLiteHelper _taskDbHelper;
        /// <summary>
        /// 获取数据库连接字符串
        /// </summary>
        /// <param name="taskDbPath"></param>
        /// <returns></returns>
        internal string GetConnectionString(string taskDbPath)
        {
            // Builds a SQLite connection string with the shared default password and pooling on.
            // SetTaskConnection does not use it; it passes the path and password to SQLiteHelper
            // directly.
            return string.Format("Data Source={0};Password={1};Pooling=true", taskDbPath, ConstVars.DefaultSqlitePassword);
        }

        #region 任务批次操作
        /// <summary>
        /// 获取考试场次列表
        /// </summary>
        /// <returns></returns>
        public List<ExamBatchInfo> GetTaskBatchList()
        {
            List<ExamBatchInfo> batchList = new List<ExamBatchInfo>();
            // The subquery counts only rows with Enabled=1 and Activated=1, so examinees who moved
            // out are not counted. The left join plus ifnull gives 0 for batches that have no such
            // examinees.
            string sql = @"select b.*, ifnull(e.ExamineeCount,0) as ExamineeCount  From ExamBatch b left join (select BatchNUM,count(*) as ExamineeCount 
                        from Examinees where Enabled=1 and Activated=1 Group By BatchNum) e  on  b.BatchNum=e.BatchNum  Order By b.BatchNum ";
            var ds = this._taskDbHelper.ExecuteDataset(sql);
            // Rows are read in BatchNum order, and ConvertToExamBatch maps each one.
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                batchList.Add(ConvertToExamBatch(row));
            }

            return batchList;
        }

        /// <summary>
        /// 修改考生状态
        /// </summary>
        /// <param name="lst">传入ChangeExamineeResultFlagInfo的List，包括以下字段：
        /// ExamState:考试状态（0:未考 1:抽考成功 2：抽考失败 3：未抽考）
        /// Flag:结分标识（0：未标记 1：缺考 2：重考 3：作弊）
        /// FlagMessage:标识备注
        /// BatchNum:考次号
        /// ExamineeID:考生身份证号
        /// FlowState:考试流程状态
        /// CrcCode:交卷编码
        /// </param>
        public void ChangeExamineeResultFlag(List<ChangeExamineeResultFlagInfo> lst)
        {
            // An empty list returns before any statement is built, so no empty transaction is run.
            if (lst.Count == 0)
            {
                return;
            }
            // Rows without a CRC code only update state, flag and message. Rows with one (next
            // statement) also write FlowState and CRCCode.
            var sqlNotUploadCode = "Update Examinees Set ExamState=?, ResultFlag=?,FlagMessage=? Where BatchNum=? And ExamineeID=?";
            var sqlUploadCode = "Update Examinees Set ExamState=?, ResultFlag=?,FlagMessage=?,FlowState=?,CRCCode=? Where BatchNum=? And ExamineeID=?";

            // Each TransactionSQL holds one statement text and collects a parameter row for each
            // AppendParams call. The two objects are shared by every examinee in the list.
            var tsWithoutCode = new TransactionSQL(sqlNotUploadCode, TransactionAction.ExecuteNonQuery);
            var tsHasCode = new TransactionSQL(sqlUploadCode, TransactionAction.ExecuteNonQuery);
            var transaction = new List<TransactionSQL>();

            foreach (ChangeExamineeResultFlagInfo info in lst)
            {
                // The choice depends only on whether CrcCode is null or empty. For example, ""
                // goes to the shorter update and "A1" goes to the longer one.
                if (string.IsNullOrEmpty(info.CrcCode))
                {
                    // Parameter order must follow the placeholders: ExamState, flag, message, then
                    // the BatchNum and ExamineeID key.
                    tsWithoutCode.AppendParams(new object[] { info.ExamState, (int)info.Flag, info.FlagMessage, info.BatchNum, info.ExamineeID });
                    transaction.Add(tsWithoutCode);
                }
                else
                {
                    // FlowState and CrcCode come before the key, matching their position in the
                    // statement.
                    tsHasCode.AppendParams(new object[] { info.ExamState, (int)info.Flag, info.FlagMessage, info.FlowState, info.CrcCode, info.BatchNum, info.ExamineeID });
                    transaction.Add(tsHasCode);
                }
            }
            // All updates collected above are committed in one call.
            this._taskDbHelper.ExecuteTransaction(transaction.ToArray());
        }

        /// <summary>
        /// 修改人员抽考情况
        /// </summary>
        /// <param name="lst"></param>
        public void ChangeStuResultFlag(List<ChangeExamineeResultFlagInfo> lst)
        {
            // Returns early on an empty list, like ChangeExamineeResultFlag.
            if (lst.Count == 0)
            {
                return;
            }
            var sqlNotUploadCode = "Update Examinees Set ExamState=?, ResultFlag=?,FlagMessage=? Where BatchNum=? And ExamineeID=?";
            // Besides setting the flags, this statement makes the row active again (Enabled=1) and
            // clears its forward link (ChangedBatch=-1), so the examinee is back in this batch.
            var sqlUploadCode = "Update Examinees Set ExamState=?, ResultFlag=?,FlagMessage=?,Enabled=1,ChangedBatch=-1 Where BatchNum=? And ExamineeID=?";

            var tsWithoutCode = new TransactionSQL(sqlNotUploadCode, TransactionAction.ExecuteNonQuery);
            var tsHasCode = new TransactionSQL(sqlUploadCode, TransactionAction.ExecuteNonQuery);
            var transaction = new List<TransactionSQL>();

            foreach (ChangeExamineeResultFlagInfo info in lst)
            {
                // Applies when the examinee is marked as examined (ExamState 1) in a row that had
                // been disabled by a move. The rows the examinee was moved into must then be
                // removed.
                if (info.ExamState == 1 && info.Enabled!=1)
                {
                    var concelRetakeSqlList = ConcelRetake(info.BatchNum, info.ExamineeID);
                    // A null result means a later batch already holds a non-zero ExamState for
                    // this examinee. In that case nothing at all is queued for this entry, not
                    // even the flag update.
                    if (concelRetakeSqlList != null)
                    {
                        // The delete statements go first, then the reactivating update, so they
                        // run in that order inside the same transaction.
                        transaction.AddRange(concelRetakeSqlList);
                        tsHasCode.AppendParams(new object[] { info.ExamState, (int)info.Flag, info.FlagMessage, info.BatchNum, info.ExamineeID });
                        transaction.Add(tsHasCode);
                    }
                }
                else 
                {
                    // Every other entry gets only the plain flag update.
                    tsWithoutCode.AppendParams(new object[] { info.ExamState, (int)info.Flag, info.FlagMessage, info.BatchNum, info.ExamineeID });
                    transaction.Add(tsWithoutCode);
                }
            }
            // Deletes and updates for all entries commit together.
            this._taskDbHelper.ExecuteTransaction(transaction.ToArray());
        }

        /// <summary>
        /// Returns the delete statements that remove every batch row the examinee was moved into
        /// after BatchNum. Returns null when CheckCouldChangeResult finds a later row with a
        /// non-zero ExamState.
        /// </summary>
        public List<TransactionSQL> ConcelRetake(int BatchNum, string ExamineeID)
        {
            if (CheckCouldChangeResult(BatchNum, ExamineeID))
            {
                // The row must exist and be activated, because its ChangedBatch is read straight
                // away.
                ExamineeInfo stuInfo = FindExaminee(BatchNum, ExamineeID);
                List<TransactionSQL> Results = new List<TransactionSQL>();
                // Starts from the batch the examinee was moved to, not from BatchNum itself, so
                // the original row is kept.
                GetConcelRetakeSql(stuInfo.ChangedBatch, ExamineeID, ref Results);
                return Results;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Follows the ChangedBatch chain recursively. Example: starting at batch 5, it queues a
        /// delete for batch 5, finds that row's ChangedBatch is 7, queues a delete for batch 7,
        /// then stops when row 7 has -1.
        /// </summary>
        public void GetConcelRetakeSql(int batchNum, string examineeId, ref List<TransactionSQL> tranList)
        {
            string sql = @"delete from Examinees where ExamineeId=? and BatchNum=?";
            var ts = new TransactionSQL(sql, TransactionAction.ExecuteNonQuery);
            ts.AppendParams(new object[] { examineeId, batchNum });
            tranList.Add(ts);

            // The lookup reads the database before any queued delete runs, so the rows being
            // chained through are still there. Each row in the chain must be activated, or the
            // lookup returns null.
            ExamineeInfo stuInfo=FindExaminee(batchNum, examineeId);
            // -1 ends the chain. A chain that loops back on itself would keep recursing.
            if (stuInfo.ChangedBatch != -1)
            {
                GetConcelRetakeSql(stuInfo.ChangedBatch, stuInfo.ExamineeId, ref tranList);
            }
        }

        #region  2.0 新增
        /// <summary>
        /// 保存考生登录信息
        /// </summary>
        /// <param name="examineeInfo"></param>
        public void SaveExamineeLoginInfo(ExamineeInfo examineeInfo)
        {
            string sql = "update Examinees set SeatCode=?,PaperCode=? where ExamineeId =? and BatchNum=?";
            var ts = new TransactionSQL(sql, TransactionAction.ExecuteNonQuery);
            // SeatCode is left-padded to two digits, so "7" is stored as "07" and "12" stays "12".
            // A null SeatCode cannot be padded.
            ts.AppendParams(new object[] { examineeInfo.SeatCode.PadLeft(2, '0'), examineeInfo.PaperCode, examineeInfo.ExamineeId, examineeInfo.BatchNum });
            this._taskDbHelper.ExecuteTransaction(new TransactionSQL[] { ts });
        }

        /// <summary>
        /// 设置考生登录时间
        /// </summary>
        /// <param name="examineeId"></param>
        /// <param name="batchNum"></param>
        public void SetExamineeLoginTime(string examineeId, int batchNum)
        {
            string sql = "Update Examinees Set Reserve3=? Where BatchNum=? And ExamineeID=?";
            var ts = new TransactionSQL(sql, TransactionAction.ExecuteNonQuery);
            List<TransactionSQL> transaction = new List<TransactionSQL>();
            // Seconds since 1970-01-01 UTC. Convert.ToInt32 rounds the fractional seconds to the
            // nearest whole number before the value goes into Reserve3.
            TimeSpan sinceEpoch = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            ts.AppendParams(new object[] { Convert.ToInt32(sinceEpoch.TotalSeconds), batchNum, examineeId });
            transaction.Add(ts);
            this._taskDbHelper.ExecuteTransaction(transaction.ToArray());
        }

        #endregion

        /// <summary>
        /// 查询具体批次信息
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public ExamBatchInfo GetTaskBatch(int num)
        {
            ExamBatchInfo exambatch = null;
            // The same count query as GetTaskBatchList, limited to one batch number.
            string sql = @"select b.*, ifnull(e.ExamineeCount,0) as ExamineeCount From ExamBatch b left join (select BatchNUM,count(*) as ExamineeCount 
                        from Examinees where Enabled=1 and Activated=1 Group By BatchNum) e  on  b.BatchNum=e.BatchNum Where b.BatchNum=?  Order By b.BatchNum ";
            DataRow dr = this._taskDbHelper.ExecuteDataRow(sql, new object[] { num });
            // Returns null when the batch does not exist, unlike GetTaskBatchInfo, which returns
            // an empty object.
            if (dr != null)
            {
                exambatch = ConvertToExamBatch(dr);
            }
            return exambatch;
        }

        /// <summary>
        /// 查询下一批次的批次号
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public int GetNextTaskBatchNum(int num)
        {
            // Fallback when no higher batch exists. With batches 1, 2 and 5, num 2 gives 5, and
            // num 5 gives 6.
            int batchNum = num + 1;
            string sql = @"select min(BatchNum) BatchNum From ExamBatch b Where b.BatchNum > ?";
            DataRow dr = this._taskDbHelper.ExecuteDataRow(sql, new object[] { num });
            // min() over no rows still returns one row whose value is NULL, so the DBNull check is
            // what sends control to the fallback.
            if (dr != null && dr["BatchNum"] != DBNull.Value)
            {
                batchNum = Convert.ToInt32(dr["BatchNum"]);
            }
            return batchNum;
        }

        /// <summary>
        /// 转换为考场信息格式
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private ExamBatchInfo ConvertToExamBatch(DataRow dr)
        {
            ExamBatchInfo examBatch = new ExamBatchInfo();
            examBatch.ID = Convert.ToInt32(dr["ID"]);
            examBatch.PaperGroupID = dr["PaperGroupID"].ToString();
            examBatch.BatchName = dr["BatchName"].ToString();
            examBatch.BatchNum = Convert.ToInt32(dr["BatchNum"]);
            examBatch.BatchState =  Convert.ToInt32(dr["BatchState"]);
            examBatch.BatchType = Convert.ToInt32(dr["BatchType"]);
            // A NULL column becomes "" through DBNull.ToString, so missing times stay empty. Other
            // values are reformatted as yyyy/MM/dd HH:mm:ss.
            examBatch.BeginTime = dr["BeginTime"].ToString()=="" ? "" : Convert.ToDateTime(dr["BeginTime"]).ToString("yyyy/MM/dd HH:mm:ss");
            // CreateTime has no empty check, so it must hold a value that Convert.ToDateTime
            // accepts.
            examBatch.CreateTime = Convert.ToDateTime(dr["CreateTime"]).ToString("yyyy/MM/dd HH:mm:ss");
            examBatch.EndTime = dr["EndTime"].ToString() == "" ? "" : Convert.ToDateTime(dr["EndTime"]).ToString("yyyy/MM/dd HH:mm:ss");
            examBatch.BatchCode = dr["BatchCode"].ToString();
            // Reserve4 holds the paper group password that SetBatchPaper writes.
            examBatch.PaperGroupPwd = dr["Reserve4"].ToString();
            // The query's ifnull already turns a missing count into 0 before this conversion.
            examBatch.ExamineeCount = dr["ExamineeCount"] == null ? 0 : Convert.ToInt32(dr["ExamineeCount"]);
            // The BatchPeriod column may be absent from the table. Both an absent column and a
            // NULL value give 1.
            if (dr.Table.Columns.Contains("BatchPeriod"))
            {
                examBatch.BatchPeriod = dr["BatchPeriod"] is DBNull ? 1 : Convert.ToInt32(dr["BatchPeriod"]);
            }
            else
            {
                examBatch.BatchPeriod = 1;
            }
            return examBatch;
        }
        #endregion 任务批次操作

        #region 任务配置
        /// <summary>
        /// 获取任务配置项
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetTaskConfig(string key)
        {
            string value = string.Empty;
            string sql = "select Value from Configuration where Key=?";
            // ExecuteScalar gives null when no row matches the key, so an unknown key returns an
            // empty string.
            object obj =this._taskDbHelper.ExecuteScalar(sql, new object[] { key });
            if (obj != null)
            {
                value = obj.ToString();
            }
            return value;
        }
        /// <summary>
        /// 获取所有任务配置项
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetTaskConfig()
        {
            var cfgs = new Dictionary<string, string>();
            string sql = "select * from Configuration";
            using (DataSet ds = this._taskDbHelper.ExecuteDataset(sql))
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // Dictionary.Add throws if two rows share the same Key.
                    cfgs.Add(dr["Key"].ToString(), dr["Value"] == null ? "" : dr["Value"].ToString());
                }
            }

            return cfgs;
        }
        /// <summary>
        /// 设置任务配置
        /// </summary>
        /// <param name="cfgs"></param>
        public void SetTaskConfig(Dictionary<string, string> cfgs)
        {
            if (cfgs.Count == 0)
            {
                return;
            }
            // Only updates keys that already exist. A key with no row is silently left out,
            // because the UPDATE matches nothing.
            string sql = @"Update Configuration Set Value=? Where Key=?";
            foreach (var cfg in cfgs)
            {
                // Each key runs as its own statement outside a transaction, so a failure part-way
                // leaves the earlier keys changed.
                this._taskDbHelper.ExecuteNonQuery(sql, new object[] { cfg.Value, cfg.Key });
            }
        }
        #endregion 任务配置

        #region 考生操作
        /// <summary>
        /// 查询考生
        /// </summary>
        /// <param name="batchNum"></param>
        /// <param name="examinee"></param>
        /// <returns></returns>
        public ExamineeInfo FindExaminee(int batchNum, string examinee)
        {
            ExamineeInfo stu = null;
            // Only activated rows are found. ConcelRetake, GetConcelRetakeSql and
            // ChangeExamineeBatchInfos rely on this lookup.
            string sql = "select * from Examinees where Activated=1 and BatchNum=? and ExamineeId=?";
            DataRow dr =this._taskDbHelper.ExecuteDataRow(sql, new object[] { batchNum, examinee });
            if (dr != null)
            {
                stu = ConvertExamineeInfo(dr);
            }
            return stu;
        }

        /// <summary>
        /// 查询考生
        /// </summary>
        /// <param name="batchNum"></param>
        /// <param name="examinee"></param>
        /// <returns></returns>
        public ExamineeInfo FindExamineeForLogin(int batchNum, string examinee)
        {
            ExamineeInfo stu = null;
            // Matches CardId instead of ExamineeId, so the login number entered at sign-in
            // identifies the row.
            string sql = "select * from Examinees where Activated=1 and BatchNum=? and CardId=?";
            DataRow dr = this._taskDbHelper.ExecuteDataRow(sql, new object[] { batchNum, examinee });
            if (dr != null)
            {
                stu = ConvertExamineeInfo(dr);
            }
            return stu;
        }

        /// <summary>
        /// 事后抽考时，查询考生
        /// </summary>
        /// <param name="examinee"></param>
        /// <returns></returns>
        public ExamineeInfo FindLooseExaminee(string examinee)
        {
            ExamineeInfo stu = null;
            // Searches every batch for an enabled, activated row that is either unexamined
            // (ExamState 0) or has ResultFlag 2.
            string sql = string.Format("select * from Examinees where ExamineeId=? and Enabled=1 and Activated=1 and (ExamState = 0 or ResultFlag = 2);");
            DataRow dr = this._taskDbHelper.ExecuteDataRow(sql, new object[] { examinee });
            if (dr != null)
            {
                stu = ConvertExamineeInfo(dr);
            }
            return stu;
        }

        /// <summary>
        /// 根据身份证号查询考生，不限批次
        /// </summary>
        /// <param name="examinee"></param>
        /// <returns></returns>
        public List<ExamineeInfo> FindExaminees(string examinee)
        {
            List<ExamineeInfo> stulist = new List<ExamineeInfo>();
            // Returns one entry per batch the examinee has an activated row in, including disabled
            // rows.
            string sql = "select * from Examinees where Activated=1 and  ExamineeId=?";
            using (DataSet ds = this._taskDbHelper.ExecuteDataset(sql, new object[] {examinee }))
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    stulist.Add(ConvertExamineeInfo(dr));
                }
            }
            return stulist;
        }

        private ExamineeInfo ConvertExamineeInfo(DataRow dr)
        {
            ExamineeInfo examinee = new ExamineeInfo();
            examinee.ID = Convert.ToInt32(dr["ID"]);
            // Enabled is read as a boolean: 1 gives true and 0 gives false.
            examinee.Enabled = Convert.ToBoolean(dr["Enabled"]);
            examinee.BatchNum = Convert.ToInt32(dr["BatchNum"]);
            examinee.Birthday = dr["Birthday"].ToString();
            examinee.ExamineeId = dr["ExamineeId"].ToString();
            examinee.ExamineeName = dr["ExamineeName"].ToString();
            examinee.ExamState = Convert.ToInt32(dr["ExamState"]);
            examinee.FlowState = Convert.ToInt32(dr["FlowState"]);
            int gender = Convert.ToInt32(dr["Gender"]);
            // Stored codes map 1 to 男 and 2 to 女; any other code becomes an empty string.
            // ChangeExamineeBatchInfos writes 3 for an unknown gender, which reads back as "".
            examinee.Gender = gender == 2 ? "女" : gender == 1 ? "男" : "";
            examinee.LoginIP = dr["LoginIP"].ToString();
            examinee.PaperCode = dr["PaperCode"].ToString();
            examinee.Photograph = dr["Photograph"].ToString();
            examinee.ResultFlag = Convert.ToInt32(dr["ResultFlag"]);
            examinee.SchoolName = dr["SchoolName"].ToString();
            examinee.SeatCode = dr["SeatCode"].ToString();
            examinee.ArrangedCode = dr["ArrangedCode"]!=null ?dr["ArrangedCode"].ToString() : string.Empty;
            examinee.Origin = Convert.ToInt32(dr["Origin"]);
            examinee.CRCCode = dr["CRCCode"].ToString();
            examinee.PhotoFea = dr["PhotoFea"] != null ? dr["PhotoFea"].ToString() : string.Empty;
            examinee.FingerFea = dr["FingerFea"] != null ? dr["FingerFea"].ToString() : string.Empty;
            // ExamLoginId and CardId below both come from the CardId column.
            examinee.ExamLoginId = dr["CardId"] != null ? dr["CardId"].ToString() : "";
            // ChangedBatch must hold an integer (-1 means the row has not moved on). An empty
            // value would make this conversion throw.
            examinee.ChangedBatch = Convert.ToInt32(dr["ChangedBatch"].ToString());
            examinee.CardId = dr["CardId"].ToString();
            return examinee;
        }

        /// <summary>
        /// 获取已登录考生
        /// </summary>
        /// <param name="batchNum"></param>
        /// <returns></returns>
        public List<ExamineeInfo> GetLoginedExaminees(int batchNum)
        {
            List<ExamineeInfo> stulist = new List<ExamineeInfo>();
            // Joins the examinee's CardId to LoginedSet.ExamineeID. Only examinees whose card
            // appears among logged-in records are returned.
            string sql = "Select e.* From Examinees e,LoginedSet s Where e.CardId=s.ExamineeID and e.Activated=1 and e.BatchNum=? ";
            using (DataSet ds = this._taskDbHelper.ExecuteDataset(sql, new object[] { batchNum}))
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    stulist.Add(ConvertExamineeInfo(dr));
                }
            }
            return stulist;
        }

        /// <summary>
        /// 获取未登录考生
        /// </summary>
        /// <param name="batchNum"></param>
        /// <returns></returns>
        public List<ExamineeInfo> GetNoLoginExaminees(int batchNum)
        {
            List<ExamineeInfo> stulist = new List<ExamineeInfo>();
            // Checks the examinee's ExamineeID, not CardId, against LoginedSet.ExamineeID.
            string sql = "Select e.* From Examinees e Where e.ExamineeID not in (select ExamineeID from LoginedSet) and e.Activated=1 and e.BatchNum=? ";
            using (DataSet ds = this._taskDbHelper.ExecuteDataset(sql, new object[] { batchNum }))
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    stulist.Add(ConvertExamineeInfo(dr));
                }
            }
            return stulist;
        }

        #endregion 考生操作

        #region 批次操作

        /// <summary>
        /// 设置场次试卷
        /// </summary>
        /// <param name="batchNum"></param>
        /// <param name="paperGroupID"></param>
        public void SetBatchPaper(int batchNum, string paperGroupID, string paperGroupPwd)
        {
            // Reserve4 is the column ConvertToExamBatch and GetTaskBatchInfo read back as
            // PaperGroupPwd.
            string sql = "update ExamBatch set PaperGroupID=?, Reserve4=?  where BatchNum=?";
            this._taskDbHelper.ExecuteNonQuery(sql, new object[] { paperGroupID, paperGroupPwd, batchNum });
        }

        /// <summary>
        /// 设置场次状态
        /// </summary>
        /// <param name="batchNum"></param>
        /// <param name="batchStatus"></param>
        public void SetBatchState(int batchNum, int batchStatus)
        {
            this._taskDbHelper.ExecuteNonQuery("update ExamBatch set BatchState=? where batchNum=?",new object[] { batchStatus, batchNum });
        }

        /// <summary>
        /// 设置当前批次之前的场次的状态
        /// </summary>
        /// <param name="batchNum"></param>
        public void DisabledBeforeBatchState(int batchNum)
        {
            // Sets state 3 on every batch numbered below batchNum at once.
            this._taskDbHelper.ExecuteNonQuery("update ExamBatch set BatchState=? where batchNum<?",new object[] { 3,batchNum});
        }

        /// <summary>
        /// 设置当前批次
        /// </summary>
        /// <param name="batchNum"></param>
        public void SetCurrentBatch(int batchNum)
        {
            // The batch number is placed into the SQL text directly. It only updates an existing
            // ExamBatchNum row.
            string sql = string.Format("update Configuration set Value={0} where Key='ExamBatchNum'", batchNum.ToString());
            this._taskDbHelper.ExecuteNonQuery(sql);
        }
        /// <summary>
        /// 设置当前考试试卷簇代码
        /// </summary>
        /// <param name="taskDbPath"></param>
        /// <param name="paperGroupCode"></param>
        public void SetCurrentPaperGroupCode(string taskDbPath, string paperGroupCode )
        {
            string sql = @"update Configuration set Value=? where Key = 'PaperGroupCode'";
            this._taskDbHelper.ExecuteNonQuery(sql, new object[] { paperGroupCode }); 
        }
        /// <summary>
        /// 设置批次考生的相关信息
        /// </summary>
        /// <param name="infos"></param>
        public void UpdateExamineeInfos(List<ExamineeInfo> infos)
        {
            if (infos.Count == 0)
            {
                return;
            }
            // The statement has 14 placeholders. The parameter array must fill them in the same
            // order, with Headphone going into Reserve2.
            string sqlStr = @"update Examinees set SeatCode=?,ExamState=?,FlowState=?,
            LoginIP=?,ResultFlag=?,CRCCode=?,PaperCode=?,Enabled=?,FlagMessage=?,SpeechLevel=?,CheckResult=?,Reserve2=? where ExamineeId =? and BatchNum=?";
            var report = new TransactionSQL(sqlStr, TransactionAction.ExecuteNonQuery);
            foreach (ExamineeInfo info in infos)
            {
                // Enabled is converted to 1 or 0 for storage, and SeatCode is padded to two digits
                // as in SaveExamineeLoginInfo.
                report.AppendParams(new object[] { info.SeatCode.PadLeft(2,'0'), info.ExamState, info.FlowState, info.LoginIP,
                info.ResultFlag, info.CRCCode, info.PaperCode,info.Enabled?1:0, info.FlagMessage,info.SpeechLevel,info.CheckResult,info.Headphone,info.ExamineeId,info.BatchNum});
            }
            // All examinee rows commit together as one transaction containing one statement with
            // many parameter rows.
            this._taskDbHelper.ExecuteTransaction(new TransactionSQL[] { report });
        }

        /// <summary>
        /// 重考人员身份验证成功，本地获取考次考生场次，缓存考生身份证件ID与缓考
        /// </summary>
        /// <param name="infos"></param>
        public void UpdateResumeExamineeInfos(List<ExamineeInfo> infos)
        {
            if (infos.Count == 0)
            {
                return;
            }
            #region 将本次考次需重考的人员身份信息将IsResumeExam更新为1 
            // Matches rows by CardId but fills that placeholder from info.ExamineeId. IsResumeExam
            // goes into Reserve3, the same column SetExamineeLoginTime writes.
            string sqlStrZsBatch = @"update Examinees set SeatCode=?,ExamState=?,FlowState=?,
            LoginIP=?,ResultFlag=?,CRCCode=?,PaperCode=?,Enabled=?,FlagMessage=?,SpeechLevel=?,CheckResult=?,Reserve2=?,Reserve3=? where CardId =? and BatchNum=?";
            var reportZsBatch = new TransactionSQL(sqlStrZsBatch, TransactionAction.ExecuteNonQuery);
            foreach (ExamineeInfo info in infos)
            {
                reportZsBatch.AppendParams(new object[] { info.SeatCode.PadLeft(2, '0'), info.ExamState, info.FlowState, info.LoginIP,
                info.ResultFlag, info.CRCCode, info.PaperCode,info.Enabled?1:0, info.FlagMessage,info.SpeechLevel,info.CheckResult,info.Headphone,info.IsResumeExam,info.ExamineeId,info.BatchNum});
            }
            this._taskDbHelper.ExecuteTransaction(new[] { reportZsBatch});
            #endregion
        }

        /// <summary>
        /// 获取当前场次信息
        /// </summary>
        /// <param name="batchNum"></param>
        /// <returns></returns>
        public ExamBatchInfo GetTaskBatchInfo(int batchNum)
        {
            // Returns an empty ExamBatchInfo (not null) when no row matches. If several rows
            // matched, the last one's values would win.
            ExamBatchInfo exambatch = new ExamBatchInfo();
            string sql = string.Format(@"select * from ExamBatch where BatchNum={0}", batchNum);
            DataSet ds = this._taskDbHelper.ExecuteDataset(sql);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                exambatch.ID = Convert.ToInt32(dr["ID"]);
                exambatch.PaperGroupID = dr["PaperGroupID"].ToString();
                exambatch.BatchNum = Convert.ToInt32(dr["BatchNum"]);
                exambatch.BatchName = dr["BatchName"].ToString();
                exambatch.BatchCode = dr["BatchCode"].ToString();
                exambatch.BatchState = Convert.ToInt32(dr["BatchState"]);
                exambatch.BatchType = Convert.ToInt32(dr["BatchType"]);
                // Unlike ConvertToExamBatch, the times are copied as the stored text without
                // reformatting, and ExamineeCount is not filled.
                exambatch.BeginTime = dr["BeginTime"].ToString();
                exambatch.CreateTime = dr["CreateTime"].ToString();
                exambatch.EndTime = dr["EndTime"].ToString();
                exambatch.PaperGroupPwd = dr["Reserve4"].ToString();
                if (dr.Table.Columns.Contains("BatchPeriod"))
                {
                    exambatch.BatchPeriod = dr["BatchPeriod"] is DBNull ? 1 : Convert.ToInt32(dr["BatchPeriod"]);
                }
                else
                {
                    exambatch.BatchPeriod = 1;
                }
            }
            return exambatch;

        }

        /// <summary>
        /// 批次信息修改
        /// </summary>
        /// <param name="infos"></param>
        public void ChangeExamineeBatchInfos(List<BatchChangeInfo> infos)
        {
            // Moving an examinee disables the old-batch row and points its ChangedBatch at the new
            // batch. The new batch then gets either a reset of an existing row or a copied row.
            string updateOldBatchExaminee = "update Examinees Set Enabled = 0,ChangedBatch=? where ExamineeId = ? and BatchNum=?";
            string deleteNewBatchExaminee = "delete from Examinees where ExamineeId = ? and BatchNum=?";
            string updateNewBatchExaminee = "update Examinees Set Enabled = 1,ResultFlag = 0,FlagMessage='',ChangedBatch=-1 where ExamineeId =? and BatchNum=?";
            string insertNewBatchExaminee = @"insert into Examinees(ExamineeId,ExamineeName,Photograph,BatchNum,SeatCode,
                Gender,Birthday,PaperCode,SchoolName,LoginIP,ArrangedCode,Origin,Activated,PhotoFea,FingerFea,CardId) 
                values (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
            var transaction = new List<TransactionSQL>();
            foreach (BatchChangeInfo info in infos)
            {
                // Every lookup in this loop reads the database as it was before this call, because
                // the queued statements only run at the end.
                ExamineeInfo curExaminee = FindExaminee(info.OldBatchNum, info.ExamineeId);

                if (curExaminee != null)
                {
                    //修改原本次考生信息：Enabled置为0,ChangedBatch置为新场次号
                    TransactionSQL ts1 = new TransactionSQL(updateOldBatchExaminee, TransactionAction.ExecuteNonQuery);
                    // Parameter order is ChangedBatch value, then the ExamineeId and old batch
                    // key.
                    ts1.AppendParams(new object[] { info.NewBatchNum, info.ExamineeId, info.OldBatchNum });
                    transaction.Add(ts1);

                    //删除之前转来的本考生的场次
                    if (curExaminee.ChangedBatch != info.NewBatchNum && curExaminee.ChangedBatch != -1 && curExaminee.ResultFlag == 2)
                    {
                        TransactionSQL ts2 = new TransactionSQL(deleteNewBatchExaminee, TransactionAction.ExecuteNonQuery);
                        ts2.AppendParams(new object[] { info.ExamineeId, curExaminee.ChangedBatch });
                        transaction.Add(ts2);
                    }
                    //修改新场次考生信息：Enabled置为1,ResultFlag置为0，FlagMessage置为“”，ChangedBatch置为-1
                    //如果已经存在说明存在重考换场安排的情况
                    curExaminee = FindExaminee(info.NewBatchNum, info.ExamineeId);
                    if (curExaminee != null)
                    {
                        TransactionSQL ts3 = new TransactionSQL(updateNewBatchExaminee, TransactionAction.ExecuteNonQuery);
                        ts3.AppendParams(new object[] { info.ExamineeId, info.NewBatchNum });
                        transaction.Add(ts3);
                    }
                    else//插入新场次信息
                    {
                        // The old-batch row is loaded again because curExaminee was overwritten
                        // with the null result above.
                        curExaminee = FindExaminee(info.OldBatchNum, info.ExamineeId);
                        TransactionSQL ts4 = new TransactionSQL(insertNewBatchExaminee, TransactionAction.ExecuteNonQuery);
                        // Gender text maps back to codes 男→1, 女→2, otherwise 3. The assignments
                        // Origin = 1 and Activated = 1 both set the loaded object and supply 1 as
                        // the parameter values. Seat, paper code, login IP and birthday start
                        // empty.
                        ts4.AppendParams(new object[] {  curExaminee.ExamineeId, curExaminee.ExamineeName, curExaminee.Photograph, 
                            info.NewBatchNum, string.Empty, curExaminee.Gender=="男"? 1:curExaminee.Gender=="女"?2:3,
                            DBNull.Value, string.Empty, curExaminee.SchoolName, string.Empty, curExaminee.ArrangedCode,curExaminee.Origin = 1,curExaminee.Activated = 1,
                            curExaminee.PhotoFea,curExaminee.FingerFea,curExaminee.CardId});
                        transaction.Add(ts4);
                    }
                }
            }
            // Every queued statement for every move commits in one transaction. Entries whose old
            // row was not found add nothing.
            this._taskDbHelper.ExecuteTransaction(transaction.ToArray());
        }
        #endregion 批次操作

        #region 考试日志
        /// <summary>
        /// 新增业务日志记录
        /// </summary>
        /// <param name="examBehaviorInfo"></param>
        public void ExamLog(ExamBehaviorInfo examBehaviorInfo)
        {
            // Logging before SetTaskConnection is skipped without error.
            if (_taskDbHelper == null)
            {
                return;
            }
            string sql = "insert into ExamBehavior(BehaviorTime,BehaviorName,BehaviorMemo) values(?,?,?)";
            this._taskDbHelper.ExecuteNonQuery(sql, new object[] { examBehaviorInfo.BehaviorTime, examBehaviorInfo.BehaviorName, examBehaviorInfo.BehaviorMemo});
        }

        /// <summary>
        /// 新增单击客户端按钮日志记录
        /// </summary>
        /// <param name="examBehaviorInfo"></param>
        public void ClientLog(ClientBehaviorInfo examBehaviorInfo )
        {
            if (_taskDbHelper == null)
            {
                return;
            }
            string sql = "insert into ClientBehavior(BehaviorTime,BehaviorName,BehaviorMemo) values(?,?,?)";
            this._taskDbHelper.ExecuteNonQuery(sql, new object[] {  examBehaviorInfo.BehaviorTime, examBehaviorInfo.BehaviorName, examBehaviorInfo.BehaviorMemo });
        }
        #endregion 考试日志

        #region 考生记录

        /// <summary>
        /// 判断考生是否已登录
        /// </summary>
        /// <param name="examineeId"></param>
        /// <param name="ecpKey"></param>
        /// <returns></returns>
        public bool ExamineeIsLogined(string examineeId, string ecpKey)
        {
            string sql = "select count(*) from LoginedSet Where ExamineeId=? and EcpKey=?";
            // Both the examinee and the machine key must match, so the same examinee on another
            // machine counts as not logged in.
            return Convert.ToInt32(this._taskDbHelper.ExecuteScalar(sql, new object[] { examineeId, ecpKey })) > 0;
        }


        /// <summary>
        /// 根据身份证号获取已登录考生机器信息
        /// </summary>
        /// <param name="examineeId"></param>
        /// <returns></returns>
        public LoginedSetInfo GetLoginedSetInfo(string examineeId)
        {
            LoginedSetInfo stu = null;
            string sql = "select * from LoginedSet Where ExamineeId=?";
            // If several machines hold the examinee, only the row ExecuteDataRow returns is used.
            DataRow dr = this._taskDbHelper.ExecuteDataRow(sql, new object[] { examineeId });
            if (dr != null)
            {
                stu = ConvertLoginedSetInfo(dr);
            }
            return stu;
        }

        /// <summary>
        /// 添加已登录考生记录
        /// </summary>
        /// <param name="examineeId"></param>
        /// <param name="ecpId"></param>
        /// <param name="ecpKey"></param>
        public void AddLoginedSet(string examineeId, string ecpId, string ecpKey)
        {
            // A plain insert: whether repeats are rejected depends on the table's own constraints.
            string sql = "insert into LoginedSet(ExamineeId,EcpId,EcpKey) values(?,?,?)";
            this._taskDbHelper.ExecuteNonQuery(sql, new object[] { examineeId, ecpId, ecpKey });
        }

        /// <summary>
        /// 根据考生号删除已登录表对应行
        /// </summary>
        /// <param name="examineeId"></param>
        public void DeleteLoginedSet(string examineeId)
        {
            // Removes every LoginedSet row for this examinee, whatever machine it was on.
            string sql = "delete from LoginedSet where examineeId=?";
            this._taskDbHelper.ExecuteNonQuery(sql, new object[] { examineeId });
        }

        /// <summary>
        /// 获取已登录考生机器信息
        /// </summary>
        /// <returns></returns>
        public List<LoginedSetInfo> GetLoginedSetInfoList()
        {
            List<LoginedSetInfo> infos = new List<LoginedSetInfo>();
            string sql = "select ExamineeId,EcpId,EcpKey from LoginedSet";
            DataSet ds = this._taskDbHelper.ExecuteDataset(sql);
            LoginedSetInfo info;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                info = new LoginedSetInfo();
                info.ExamineeId = dr["ExamineeId"].ToString();
                info.EcpId = dr["EcpId"].ToString();
                info.EcpKey = dr["EcpKey"].ToString();
                infos.Add(info);
            }
            return infos;
        }


        private LoginedSetInfo ConvertLoginedSetInfo(DataRow dr)
        {
            LoginedSetInfo info = new LoginedSetInfo();
            info.ExamineeId = dr["ExamineeId"].ToString();
            info.EcpId = dr["EcpId"].ToString();
            info.EcpKey = dr["EcpKey"].ToString();
            return info;
        }


        /// <summary>
        /// 清空以登录表的数据
        /// </summary>
        public void ClearLoginedSet()
        {
            // Empties the whole table, so all examinees in every batch count as logged out.
            string sql = "delete from LoginedSet";
            this._taskDbHelper.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// 设置备份库连接
        /// </summary>
        /// <param name="taskDbPath"></param>
        public void SetTaskConnection(string taskDbPath)
        {
            // The previous helper is disposed before it is replaced, so switching databases does
            // not leave the old one held.
            CloseConnection();
            this._taskDbHelper = new SQLiteHelper(taskDbPath, ConstVars.DefaultSqlitePassword);
        }

        public void CloseConnection()
        {
            // With no connection yet, this does nothing.
            if (_taskDbHelper != null)
            {
                this._taskDbHelper.Dispose();
            }
        }
        #endregion 考生记录

        /// <summary>
        /// 保存考生作答信息
        /// </summary>
        /// <param name="examineeId"></param>
        /// <param name="oralScores"></param>
        public void SaveExamineeAnwer(string examineeId,int examBatch ,List<OralScoreInfo> oralScores, List<ListenScoreInfo> listenScores)
        {
            // The old score rows for this examinee and batch are deleted first, so saving again
            // replaces them rather than adding duplicates.
            string sqlDel = @"delete from ExamineeScore Where ExamineeId=? And ExamBatch=?";
            string sqlSore = @"insert into ExamineeScore (ExamineeId,ExamBatch,QuestionId,TotalScore,EvalResult,EvalCode,QuestionType) 
                values (?,?,?,?,?,?,?)";
            string sqlAnwer = @"insert into ExamineeScore (ExamineeId,ExamBatch,QuestionId,ExamineeAnswer,QuestionType) 
                values (?,?,?,?,?)";
            TransactionSQL tDel = new TransactionSQL(sqlDel, TransactionAction.ExecuteNonQuery);
            tDel.AppendParams(new object[] {examineeId,examBatch});
            // Stays null when there are no spoken-answer scores. The same holds for the listening
            // statement below.
            TransactionSQL tScore=null;
            if (oralScores.Count > 0)
            {
                tScore = new TransactionSQL(sqlSore, TransactionAction.ExecuteNonQuery);
                foreach (OralScoreInfo info in oralScores)
                {
                    // Spoken answers store score, evaluation detail and return code. Listening
                    // answers below store only the given answer.
                    tScore.AppendParams(new object[] {examineeId,examBatch,info.ID,info.TotalScore,info.Detail,
                    info.ReturnCode,info.Type});
                }
            }

            TransactionSQL tAnwer = null;
            if (listenScores.Count > 0)
            {
                tAnwer = new TransactionSQL(sqlAnwer, TransactionAction.ExecuteNonQuery);
                foreach (ListenScoreInfo info in listenScores)
                {
                    tAnwer.AppendParams(new object[] {examineeId,examBatch,info.ID,info.Answer,info.Type});
                }
            }
            // The delete and both inserts run in that order in one transaction.
            this._taskDbHelper.ExecuteTransaction(new TransactionSQL[] {tDel,tScore,tAnwer});
        }

        /// <summary>
        /// 获取所有考生卷袋号
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public DataTable GetExamineeAllPaper(List<string> ids)
        {
            // With an empty id list, every examinee that has a non-empty paper code is returned.
            string sql = "select ExamineeId, PaperCode from Examinees where PaperCode is not null and PaperCode!=''";
            if (ids.Count > 0)
            {
                string IDCards = "";
                foreach (string id in ids)
                {
                    // Single quotes are doubled before quoting, so O'Neil becomes 'O''Neil' and a
                    // null id becomes ''. For ids A and B the clause is " and ExamineeId in
                    // ('A','B')".
                    string safeId = (id ?? string.Empty).Replace("'", "''");
                    if (IDCards == "")
                    {
                        IDCards = IDCards + "'" + safeId + "'";
                    }
                    else
                    {
                        IDCards = IDCards + "," + "'" + safeId + "'";
                    }
                }
                sql = sql + " and ExamineeId in (" + IDCards + ")";
            }

            // Returns the single result table directly, with columns ExamineeId and PaperCode.
            DataSet ds = _taskDbHelper.ExecuteDataset(sql);

            return ds.Tables[0];
        }

        public List<ExamineeInfo> GetExamineeListByAuthStatus(int batchNum, int authStatus)
        {
            List<ExamineeInfo> stulist = new List<ExamineeInfo>();
            // Only enabled, activated rows with exactly this AuthStatus are returned.
            string sql = string.Format("select * from Examinees where BatchNum={0} and AuthStatus={1} and Activated=1 and Enabled=1", batchNum, authStatus);
            DataSet ds = _taskDbHelper.ExecuteDataset(sql);

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                ExamineeInfo examinee = new ExamineeInfo();
                examinee.ID = Convert.ToInt32(dr["ID"]);
                examinee.Enabled = Convert.ToBoolean(dr["Enabled"]);
                examinee.BatchNum = Convert.ToInt32(dr["BatchNum"]);
                examinee.Birthday = dr["Birthday"].ToString();
                examinee.ExamineeId = dr["ExamineeId"].ToString();
                examinee.ExamineeName = dr["ExamineeName"].ToString();
                examinee.ExamState = Convert.ToInt32(dr["ExamState"]);
                examinee.FlowState = Convert.ToInt32(dr["FlowState"]);
                int gender = Convert.ToInt32(dr["Gender"]);
                examinee.Gender = gender == 2 ? "女" : gender == 1 ? "男" : "";
                examinee.LoginIP = dr["LoginIP"].ToString();
                examinee.PaperCode = dr["PaperCode"].ToString();
                examinee.Photograph = dr["Photograph"].ToString();
                examinee.ResultFlag = Convert.ToInt32(dr["ResultFlag"]);
                examinee.SchoolName = dr["SchoolName"].ToString();
                examinee.SeatCode = dr["SeatCode"].ToString();
                examinee.ArrangedCode = dr["ArrangedCode"] != null ? dr["ArrangedCode"].ToString() : string.Empty;
                examinee.CRCCode = dr["CRCCode"].ToString();
                // Unlike ConvertExamineeInfo, this mapping also fills FlagMessage, SpeechLevel,
                // Headphone (from Reserve2) and AuthStatus.
                examinee.FlagMessage = dr["FlagMessage"].ToString();
                examinee.SpeechLevel = Convert.ToInt32(dr["SpeechLevel"].ToString());
                examinee.Headphone = dr["Reserve2"].ToString();
                examinee.AuthStatus = Convert.ToInt32(dr["AuthStatus"]);
                examinee.CardId = dr["CardId"].ToString();
                stulist.Add(examinee);
            }
            return stulist;
        }
        /// <summary>
        /// 分页查询考生，按照查询条件
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="batchNum"></param>
        /// <param name="examStatus"></param>
        /// <param name="resultFlag"></param>
        /// <param name="enabled"></param>
        /// <param name="pagesize"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public PagingDataInfo<ExamineeInfo> GetExamineeList(string id, string name, int? batchNum, int? examStatus, int? resultFlag, int? enabled, int pagesize, int pageIndex)
        {
            var pagerResult = new PagingDataInfo<ExamineeInfo>();
            string sql = string.Empty;
            var whereClauses = new List<string>();
            var paras = new List<object>();
            // Activated=1 is always the first condition, so the check below always finds at least
            // one clause.
            whereClauses.Add(" Activated=1 ");
            if (!string.IsNullOrEmpty(id))
            {
                // Text filters use placeholders, and their values are added to paras in the same
                // order as the clauses. Numeric filters below are written into the text directly
                // and add no parameters.
                whereClauses.Add(" ExamineeID=? ");
                paras.Add(id);
            }
            if (!string.IsNullOrEmpty(name))
            {
                whereClauses.Add(" ExamineeName=? ");
                paras.Add(name);
            }
            if (batchNum.HasValue)
            {
                whereClauses.Add(string.Format(" BatchNum={0} ", batchNum.Value));
            }
            if (examStatus.HasValue)
            {
                whereClauses.Add(string.Format(" ExamState={0} ", examStatus.Value));
            }
            if (resultFlag.HasValue)
            {
                whereClauses.Add(string.Format(" ResultFlag={0} ", resultFlag.Value));
            }
            if (enabled.HasValue)
            {
                whereClauses.Add(string.Format(" Enabled={0} ", enabled.Value));
            }
            if (whereClauses.Count > 0)
            {
                sql = string.Format(" Where {0}", string.Join(" And ", whereClauses.ToArray()));
            }

            // Ordering by batch then examinee keeps the pages stable between requests.
            string select = string.Format(@"Select * From Examinees {0} Order by BatchNum,ExamineeID", sql);
            int rowCount = 0;
            // ExecutePager fills rowCount with the total number of matching rows and returns only
            // the requested page.
            using (DataSet ds = this._taskDbHelper.ExecutePager(ref rowCount, pageIndex, pagesize, select, paras.ToArray()))
            {
                pagerResult.RowCount = rowCount;
                pagerResult.PageSize = pagesize;
                pagerResult.PageIndex = pageIndex;
                // Ceiling division. For example, 45 rows with page size 20 give 2 + 1 = 3 pages,
                // and 40 rows give exactly 2. A page size of 0 would divide by zero.
                pagerResult.PageCount = pagerResult.RowCount / pagerResult.PageSize + (pagerResult.RowCount % pagerResult.PageSize == 0 ? 0 : 1);
                pagerResult.Rows = new List<ExamineeInfo>();
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    ExamineeInfo examinee = new ExamineeInfo();
                    examinee.ID = Convert.ToInt32(dr["ID"]);
                    examinee.Enabled = Convert.ToBoolean(dr["Enabled"]);
                    examinee.BatchNum = Convert.ToInt32(dr["BatchNum"]);
                    examinee.Birthday = dr["Birthday"].ToString();
                    examinee.ExamineeId = dr["ExamineeId"].ToString();
                    examinee.ExamineeName = dr["ExamineeName"].ToString();
                    examinee.ExamState = Convert.ToInt32(dr["ExamState"]);
                    examinee.FlowState = Convert.ToInt32(dr["FlowState"]);
                    int gender = Convert.ToInt32(dr["Gender"]);
                    examinee.Gender = gender == 2 ? "女" : gender == 1 ? "男" : "";
                    examinee.LoginIP = dr["LoginIP"].ToString();
                    examinee.PaperCode = dr["PaperCode"].ToString();
                    examinee.Photograph = dr["Photograph"].ToString();
                    examinee.ResultFlag = Convert.ToInt32(dr["ResultFlag"]);
                    examinee.SchoolName = dr["SchoolName"].ToString();
                    examinee.SeatCode = dr["SeatCode"].ToString();
                    examinee.ArrangedCode = dr["ArrangedCode"] != null ? dr["ArrangedCode"].ToString() : string.Empty;
                    examinee.CRCCode = dr["CRCCode"].ToString();
                    examinee.FlagMessage = dr["FlagMessage"].ToString();
                    examinee.SpeechLevel = Convert.ToInt32(dr["SpeechLevel"].ToString());
                    examinee.Headphone = dr["Reserve2"].ToString();

                    pagerResult.Rows.Add(examinee);
                }
            }
            return pagerResult;
        }

        /// <summary>
        /// 获取当前场次所有考生人脸特征值
        /// </summary>
        /// <param name="batchNum"></param>
        /// <returns></returns>
        public List<ExamineeFeaInfo> GetCurBatchExamineeFaceFeaList(int batchNum)
        {
            List<ExamineeFeaInfo> feaList = new List<ExamineeFeaInfo>();
            // The self-join finds the row whose ChangedBatch equals this row's batch, which is the
            // batch the examinee was moved from. Only enabled, unexamined rows with a stored face
            // feature are selected.
            string sql = "select e1.ID,e1.ExamineeId, e1.ArrangedCode, e1.BatchNum, e1.PhotoFea, e1.CardId, e2.BatchNum as OldBatch from Examinees e1 left join Examinees e2 on e1.ExamineeId=e2.ExamineeId and e1.batchnum=e2.ChangedBatch where e1.Activated=1 and e1.Enabled=1 and e1.ExamState=0 and e1.PhotoFea is not null";
            // A batchNum of 0 or below leaves out the batch filter and returns all batches.
            if (batchNum > 0)
            {
                sql = string.Format("{0} and e1.BatchNum={1} ", sql, batchNum);
            }
            var ds = this._taskDbHelper.ExecuteDataset(sql);
            ExamineeFeaInfo fea;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                fea = new ExamineeFeaInfo();
                fea.Id = int.Parse(dr["ID"].ToString());
                fea.ExamineeId = dr["ExamineeId"].ToString();
                fea.BatchNum = int.Parse(dr["BatchNum"].ToString());
                // OldBatch is empty when no row links here, because DBNull.ToString gives "".
                fea.OldBatch = dr["OldBatch"].ToString();
                fea.ArrangedCode = dr["ArrangedCode"] != null ? dr["ArrangedCode"].ToString() : string.Empty;
                fea.ExamLoginId = dr["CardId"] != null ? dr["CardId"].ToString() : "";
                // Rows whose feature text is empty are left out of the result entirely.
                if (dr["PhotoFea"].ToString() != "")
                {
                    string[] features = dr["PhotoFea"].ToString().Split('|');
                    float[] fea_float = new float[features.Length];
                    for (int i = 0; i < features.Length; i++)
                    {

                        float f;
                        // Features are separated by '|'. A part that does not parse stays 0, so
                        // "0.5|x|1.2" gives [0.5, 0, 1.2] and keeps the vector length.
                        if (float.TryParse(features[i], out f))
                        {
                            fea_float[i] = f;
                        }
                    }
                    fea.FaceFea = fea_float;
                    feaList.Add(fea);
                }
            }

            return feaList;
        }

        /// <summary>
        /// 获取当前场次所有考生指纹特征值
        /// </summary>
        /// <param name="batchNum"></param>
        /// <returns></returns>
        public List<ExamineeFeaInfo> GetCurBatchExamineeFingerFeaList(int batchNum)
        {
            List<ExamineeFeaInfo> feaList = new List<ExamineeFeaInfo>();
            // The same selection and self-join as the face query, but on FingerFea. The feature
            // text is kept unparsed, and rows are added even when it is empty.
            string sql = "select e1.ID,e1.ExamineeId, e1.ArrangedCode, e1.BatchNum, e1.FingerFea, e1.CardId, e2.BatchNum as OldBatch from Examinees e1 left join Examinees e2 on e1.ExamineeId=e2.ExamineeId and e1.batchnum=e2.ChangedBatch where e1.Activated=1 and e1.Enabled=1 and e1.ExamState=0 and e1.FingerFea is not null";
            if (batchNum > 0)
            {
                sql = string.Format("{0} and e1.BatchNum={1} ", sql, batchNum);
            }
            var ds = this._taskDbHelper.ExecuteDataset(sql);
            ExamineeFeaInfo fea;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                fea = new ExamineeFeaInfo();
                fea.Id = int.Parse(dr["ID"].ToString());
                fea.ExamineeId = dr["ExamineeId"].ToString();
                fea.BatchNum = int.Parse(dr["BatchNum"].ToString());
                fea.OldBatch = dr["OldBatch"].ToString();
                fea.ArrangedCode = dr["ArrangedCode"] != null ? dr["ArrangedCode"].ToString() : string.Empty;
                fea.FingerFea = dr["FingerFea"].ToString();
                fea.ExamLoginId = dr["CardId"] != null ? dr["CardId"].ToString() : "";
                feaList.Add(fea);
            }

            return feaList;
        }

        /// <summary>
        /// 获取某个批次考生数
        /// </summary>
        /// <returns></returns>
        public int GetBatchExamineeCount(int batchNum)
        {
            // The first count covers enabled, activated examinees in the batch.
            string sql = "select count(1) from Examinees where Activated=1 and Enabled=1 and BatchNum=?";
            // The second count adds examinees whose row in this batch is disabled (moved out) but
            // who still appear in LoginedSet.
            string sql2 = "select count(1) from Examinees a,LoginedSet b where a.ExamineeId=b.ExamineeId and Enabled=0 and BatchNum=?";
            int total = Convert.ToInt32(this._taskDbHelper.ExecuteScalar(sql, new object[] { batchNum }));
            int total2 = Convert.ToInt32(this._taskDbHelper.ExecuteScalar(sql2, new object[] { batchNum }));
            // For example, 30 enabled rows plus 2 moved-out but logged-in rows return 32.
            return total + total2;
        }

        /// <summary>
        /// 获取某个批次所有考生
        /// </summary>
        /// <param name="batchNum"></param>
        /// <returns></returns>
        public List<ExamineeInfo> GetAllExaminee(int batchNum)
        {
            // Selects the same set that GetBatchExamineeCount counts, ordered by ExamineeId. The
            // batch number fills all three placeholders.
            string sql = "select * from Examinees where (Activated=1 and Enabled=1 and BatchNum=?) or (ExamineeId in (select a.ExamineeId from Examinees a,LoginedSet b where a.ExamineeId=b.ExamineeId and Enabled=0 and BatchNum=?) and BatchNum=?) order by ExamineeId";
            DataSet ds = this._taskDbHelper.ExecuteDataset(sql, new object[] { batchNum, batchNum, batchNum });
            List<ExamineeInfo> infos = new List<ExamineeInfo>();
            ExamineeInfo stu;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                stu = new ExamineeInfo();
                stu.ExamineeId = dr["ExamineeId"].ToString();
                stu.ExamineeName = dr["ExamineeName"].ToString();
                stu.ID = Convert.ToInt32(dr["ID"]);
                stu.Enabled = Convert.ToBoolean(dr["Enabled"]);
                stu.BatchNum = Convert.ToInt32(dr["BatchNum"]);
                int gender = Convert.ToInt32(dr["Gender"]);
                stu.Gender = gender == 2 ? "女" : gender == 1 ? "男" : "";
                infos.Add(stu);
            }
            return infos;
        }


        /// <summary>
        /// 获取考生
        /// </summary>
        /// <param name="batchNum"></param>
        /// <returns></returns>
        public List<ExamineeInfo> GetAllExaminee(string name, int? batchNum, int? examStatus, int? resultFlag, int? enabled)
        {
            string sqlWhere = string.Empty;
            var whereClauses = new List<string>();
            var paras = new List<object>();
            whereClauses.Add(" Activated=1 ");
            // Builds the same filter as GetExamineeList without the id filter. GetExamineeCount
            // repeats it, so changes here should be made there too.
            if (!string.IsNullOrEmpty(name))
            {
                whereClauses.Add(" ExamineeName=? ");
                paras.Add(name);
            }
            if (batchNum.HasValue)
            {
                whereClauses.Add(string.Format(" BatchNum={0} ", batchNum.Value));
            }
            if (examStatus.HasValue)
            {
                whereClauses.Add(string.Format(" ExamState={0} ", examStatus.Value));
            }
            if (resultFlag.HasValue)
            {
                whereClauses.Add(string.Format(" ResultFlag={0} ", resultFlag.Value));
            }
            if (enabled.HasValue)
            {
                whereClauses.Add(string.Format(" Enabled={0} ", enabled.Value));
            }
            if (whereClauses.Count > 0)
            {
                sqlWhere = string.Format(" Where {0}", string.Join(" And ", whereClauses.ToArray()));
            }

            string select = string.Format(@"Select * From Examinees {0}", sqlWhere);
            DataSet ds = this._taskDbHelper.ExecuteDataset(select, paras.ToArray());
            List<ExamineeInfo> infos = new List<ExamineeInfo>();
            ExamineeInfo stu;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                stu = new ExamineeInfo();
                stu.ExamineeId = dr["ExamineeId"].ToString();
                stu.ExamineeName = dr["ExamineeName"].ToString();
                stu.ID = Convert.ToInt32(dr["ID"]);
                stu.Enabled = Convert.ToBoolean(dr["Enabled"]);
                stu.BatchNum = Convert.ToInt32(dr["BatchNum"]);
                int gender = Convert.ToInt32(dr["Gender"]);
                stu.Gender = gender == 2 ? "女" : gender == 1 ? "男" : "";
                // This mapping fills ClassName, ExamState and ExamLoginId, which the batch-number
                // overload leaves unset.
                stu.ClassName = dr["ClassName"].ToString();
                stu.ExamState = Convert.ToInt32(dr["ExamState"]);
                stu.ExamLoginId = dr["CardId"] != null ? dr["CardId"].ToString() : "";
                infos.Add(stu);
            }
            return infos;
        }

        /// <summary>
        /// 获取组考人员类别
        /// </summary>
        /// <returns></returns>
        public List<string> GetClassNameCategroy()
        {
            // Returns one entry per distinct class name among activated rows, including an empty
            // entry for a NULL class.
            string sql = "select distinct(ClassName) ClassName from Examinees where Activated=1";
            DataSet ds = this._taskDbHelper.ExecuteDataset(sql);
            List<string> infos = new List<string>();
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                infos.Add(dr["ClassName"].ToString());
            }
            return infos;
        }

        /// <summary>
        /// 获取某个批次所有考生数
        /// </summary>
        /// <param name="batchNum"></param>
        /// <returns></returns>
        public int GetExamineeCount(string name, int? batchNum, int? examStatus, int? resultFlag, int? enabled)
        {
            string sqlWhere = string.Empty;
            var whereClauses = new List<string>();
            var paras = new List<object>();
            whereClauses.Add(" Activated=1 ");
            if (!string.IsNullOrEmpty(name))
            {
                whereClauses.Add(" ExamineeName=? ");
                paras.Add(name);
            }
            if (batchNum.HasValue)
            {
                whereClauses.Add(string.Format(" BatchNum={0} ", batchNum.Value));
            }
            if (examStatus.HasValue)
            {
                whereClauses.Add(string.Format(" ExamState={0} ", examStatus.Value));
            }
            if (resultFlag.HasValue)
            {
                whereClauses.Add(string.Format(" ResultFlag={0} ", resultFlag.Value));
            }
            if (enabled.HasValue)
            {
                whereClauses.Add(string.Format(" Enabled={0} ", enabled.Value));
            }
            if (whereClauses.Count > 0)
            {
                sqlWhere = string.Format(" Where {0}", string.Join(" And ", whereClauses.ToArray()));
            }

            // Counts with the same clauses as the filtered GetAllExaminee, so the count matches
            // the list length.
            string sql = string.Format("Select count(*) From Examinees {0}", sqlWhere);
            return Convert.ToInt32(this._taskDbHelper.ExecuteScalar(sql, paras.ToArray()));
        }

        public void InsertExambatch(ExamBatchInfo exambatch)
        {
            // The batch row and its examinee rows are inserted in one transaction. CreateTime is
            // the local time of the call.
            string sql = "Insert into ExamBatch (BatchNum,BatchName,BatchState,BatchType,PaperGroupID,CreateTime) Values (?,?,?,?,?,?)";
            string sqllist = "Insert into Examinees (ExamineeId, ExamineeName, Gender, ClassName, BatchNum,Activated,CardId) Values (?,?,?,?,?,?,?)";
            TransactionSQL tse = new TransactionSQL(sql, TransactionAction.ExecuteNonQuery);
            tse.AppendParams(new object[] { exambatch.BatchNum, exambatch.BatchName, exambatch.BatchState, exambatch.BatchType, exambatch.PaperGroupID, DateTime.Now });
            TransactionSQL tsl = null;
            // With no examinees, tsl stays null and only the batch row statement has parameters.
            if (exambatch.Examinees.Count > 0)
            {
                tsl = new TransactionSQL(sqllist, TransactionAction.ExecuteNonQuery);
                foreach (ExamineeInfo info in exambatch.Examinees)
                {
                    // Gender 男 is stored as 1 and anything else as 2. Each examinee's own BatchNum
                    // is used rather than the batch's. Activated = 1 also sets the object's field.
                    tsl.AppendParams(new object[] { info.ExamineeId, info.ExamineeName, info.Gender == "男" ? 1 : 2, info.ClassName, info.BatchNum, info.Activated = 1, info.CardId });
                }
            }

            this._taskDbHelper.ExecuteTransaction(new TransactionSQL[] { tse,tsl });
        }

        public void UpdateExamineePhotoCheckFlag(int batchNum, string examineeId, int flag)
        {
            string sql = "update Examinees set PhotoCheckResult =? where BatchNum=? and ExamineeId=?";
            this._taskDbHelper.ExecuteNonQuery(sql, new object[] { flag, batchNum, examineeId });
        }

        public void UpdateExamineeIdentityCheckResult(int batchNum, string examineeId, int flag)
        {
            string sql = string.Empty;
            // Only flags 1, 2 and 3 choose a statement. 1 marks the check as passed. 2 and 3 mark
            // it as failed and set the photo or audio failure column.
            if (flag == 1)
            {
                sql = "update Examinees set CheckResult =1 where BatchNum=? and ExamineeId=?";//登录验证成功
            }
            else if (flag == 2)
            {
                sql = "update Examinees set CheckResult =0, PhotoCheckResult=1 where BatchNum=? and ExamineeId=?";//人脸验证失败
            }
            else if(flag == 3)
            {
                sql = "update Examinees set CheckResult =0, AudioCheckResult=1 where BatchNum=? and ExamineeId=?";//声纹验证失败
            }
            this._taskDbHelper.ExecuteNonQuery(sql, new object[] { batchNum, examineeId });
        }

        #region 声纹
        public void UpdateSpeechCompareState(string examineeId, int examBatch,int result)
        {
            // Stores the voice comparison result as given, keyed by examinee and batch.
            _taskDbHelper.ExecuteNonQuery("UPDATE Examinees SET AudioCheckResult = ? WHERE ExamineeID = ? AND BatchNum = ?",
                new object[] { result, examineeId, examBatch });
        }
        #endregion

        public void ChangeArrangeCode(string examineeId, int batchNum, string arrangeCode)
        {
            string sql = "update Examinees set ArrangedCode =? where BatchNum=? and ExamineeId=?";
            this._taskDbHelper.ExecuteNonQuery(sql, new object[] { arrangeCode, batchNum, examineeId });
        }

        public bool IsRetake(int batchNum, string examineeId)
        {
            // True when some row for this examinee has ResultFlag 2 and was moved into batchNum,
            // so the examinee is retaking here.
            string sql = "select * from Examinees where ResultFlag=2 and ExamineeId=? and ChangedBatch=?";
            DataSet ds = this._taskDbHelper.ExecuteDataset(sql,new object[]{examineeId,batchNum});
            if (ds.Tables[0].Rows.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
            
        }

        public void SetBeginExamTime(int batchNum, string beginTime)
        {
            // Reserve3 of ExamBatch holds the start time. GetBeginExamTime and
            // EnvironmentBatchReport's TestTime read it back.
            this._taskDbHelper.ExecuteNonQuery("update ExamBatch set Reserve3=? where batchNum=?", new object[] { beginTime, batchNum });
        }

        public string GetBeginExamTime(int batchNum)
        {
            string sql = "select Reserve3 from ExamBatch where BatchNum=?";
            DataSet ds = this._taskDbHelper.ExecuteDataset(sql, new object[] { batchNum });
            // An unknown batch returns an empty string, and so does a NULL start time.
            if (ds.Tables[0].Rows.Count > 0)
            {
                return ds.Tables[0].Rows[0]["Reserve3"].ToString();
            }
            else
            {
                return "";
            }

        }

        public void SaveExamReport(int examBatch)
        {
            // An ExamRoomId configuration row must exist, because Rows[0] is read without a check.
            string sql = "select Value from Configuration where Key='ExamRoomId'";
            DataSet dsCfg = this._taskDbHelper.ExecuteDataset(sql);
            string id = dsCfg.Tables[0].Rows[0]["Value"].ToString();

            StringBuilder sb = new StringBuilder();
            // Each total is a conditional sum over all rows of the batch, including disabled ones.
            // With no rows, SQL sum gives NULL and the saved text is empty.
            sb.Append("select sum((case when Origin=0 then 1 else 0 end)) ArrangedCount,");//应考人数
            sb.Append("sum((case when ExamState=1 then 1 else 0 end)) SucCount,");//考试成功人数
            sb.Append("sum((case when ExamState=0 and ResultFlag=1 then 1 else 0 end)) NoExamCount,");//未考
            sb.Append("sum((case when ExamState=0 and ResultFlag=2 then 1 else 0 end)) RetakeCount,");//重考未考
            sb.Append("sum((case when  ResultFlag=3 then 1 else 0 end)) CheatCount,");//作弊
            sb.Append("sum((case when ExamState=2 then 1 else 0 end)) ExamFailedCount,");//考试失败
            sb.Append("sum((case when  Origin=1 then 1 else 0 end)) StuInCount,");//转入人数
            sb.Append("sum((case when Enabled=0 then 1 else 0 end)) StuOutCount,");//转出人数
            sb.Append("sum((case when ExamState=0 then 1 else 0 end)) NoTestCount");//应考未测人数
            sb.Append(" from Examinees where BatchNum=?");
            DataSet ds = this._taskDbHelper.ExecuteDataset(sb.ToString(), new object[] { examBatch });
            DataRow dr = ds.Tables[0].Rows[0];

            // Updates the batch's report if one exists and inserts it otherwise, so each batch
            // keeps one report row.
            if (IsExistExamReport(examBatch))
            {
                // Parameter order is room id, the nine totals, then the batch number for the where
                // clause.
                sb = new StringBuilder("update ExamReport set ExamRoomId=?,ArrangedCount=?,ExamSucCount=?,NoExamCount=?,ReExamAbsentCount=?,CheatCount=?,ExamFailedCount=?,StuInCount=?,StuOutCount=?,NoTestCount=?");
                sb.Append(" where ExamBatchNum=?");
                this._taskDbHelper.ExecuteDataset(sb.ToString(), (new List<object> { id, dr["ArrangedCount"].ToString(), dr["SucCount"].ToString(), dr["NoExamCount"].ToString(),
                    dr["RetakeCount"].ToString(), dr["CheatCount"].ToString(), dr["ExamFailedCount"].ToString(), dr["StuInCount"].ToString(), dr["StuOutCount"].ToString(), dr["NoTestCount"].ToString(), examBatch}).ToArray());
            
            }
            else
            {
                // Here the batch number comes first, then the room id and the same nine totals.
                sql = "insert into ExamReport(ExamBatchNum,ExamRoomId,ArrangedCount,ExamSucCount,NoExamCount,ReExamAbsentCount,CheatCount,ExamFailedCount,StuInCount,StuOutCount,NoTestCount) values(?,?,?,?,?,?,?,?,?,?,?)";
                this._taskDbHelper.ExecuteNonQuery(sql, new object[] { examBatch,id, dr["ArrangedCount"].ToString(), dr["SucCount"].ToString(), dr["NoExamCount"].ToString(),
                    dr["RetakeCount"].ToString(), dr["CheatCount"].ToString(), dr["ExamFailedCount"].ToString(), dr["StuInCount"].ToString(), dr["StuOutCount"].ToString(), dr["NoTestCount"].ToString() });

            }
        }


        public bool IsExistExamReport(int batchNum)
        {
            // Only checks whether any report row exists for the batch.
            string sql = "select * from ExamReport where ExamBatchNum=?";
            DataSet ds = this._taskDbHelper.ExecuteDataset(sql, new object[] { batchNum });
            if (ds.Tables[0].Rows.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// 获取当前考次重考情况
        /// </summary>
        /// <param name="batchNum"></param>
        /// <returns></returns>
        public List<ExamineeInfo> GetCurBatchRetakedStudents(int batchNum)
        {
            List<ExamineeInfo> stulist = new List<ExamineeInfo>();
            // Lists disabled rows in this batch that carry ResultFlag 2 and whose ExamineeId is in
            // LoginedSet.
            string sql = "select a.* from Examinees a,LoginedSet b where a.ExamineeId=b.ExamineeId and a.Enabled=0 and a.ResultFlag=2 and a.BatchNum=?";
            DataSet ds = this._taskDbHelper.ExecuteDataset(sql,new object[]{batchNum});

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                ExamineeInfo examinee = new ExamineeInfo();
                examinee.ID = Convert.ToInt32(dr["ID"]);
                examinee.Enabled = Convert.ToBoolean(dr["Enabled"]);
                examinee.BatchNum = Convert.ToInt32(dr["BatchNum"]);
                examinee.Birthday = dr["Birthday"].ToString();
                examinee.ExamineeId = dr["ExamineeId"].ToString();
                examinee.ExamineeName = dr["ExamineeName"].ToString();
                examinee.ExamState = Convert.ToInt32(dr["ExamState"]);
                examinee.FlowState = Convert.ToInt32(dr["FlowState"]);
                int gender = Convert.ToInt32(dr["Gender"]);
                examinee.Gender = gender == 2 ? "女" : gender == 1 ? "男" : "";
                examinee.LoginIP = dr["LoginIP"].ToString();
                examinee.PaperCode = dr["PaperCode"].ToString();
                examinee.Photograph = dr["Photograph"].ToString();
                examinee.ResultFlag = Convert.ToInt32(dr["ResultFlag"]);
                examinee.SchoolName = dr["SchoolName"].ToString();
                examinee.SeatCode = dr["SeatCode"].ToString();
                examinee.ArrangedCode = dr["ArrangedCode"] != null ? dr["ArrangedCode"].ToString() : string.Empty;
                examinee.CRCCode = dr["CRCCode"].ToString();
                examinee.FlagMessage = dr["FlagMessage"].ToString();
                examinee.SpeechLevel = Convert.ToInt32(dr["SpeechLevel"].ToString());
                examinee.Headphone = dr["Reserve2"].ToString();
                stulist.Add(examinee);
            }
            return stulist;
        }

        public List<ExamineeInfo> GetSuspendExaminee()
        {
            List<ExamineeInfo> list = new List<ExamineeInfo>();
            // Searches all batches without checking Activated or Enabled, ordered by batch and
            // then examinee.
            string sql = "select * from Examinees where resultflag = 5 and  examstate=2 order by BatchNum,ExamineeId";
            using (DataSet ds = this._taskDbHelper.ExecuteDataset(sql))
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    list.Add(ConvertExamineeInfo(dr));
                }
            }
            return list;
        }




        public bool CheckCouldChangeResult(int batchNum, string examineeId)
        {
            // Counts rows for this examinee in higher batch numbers that have left ExamState 0.
            // Any such row makes the result false.
            string sql = "select count(*) from Examinees where ExamineeId=? and BatchNum >? and ExamState!=0";
            int total = Convert.ToInt32(this._taskDbHelper.ExecuteScalar(sql, new object[] { examineeId, batchNum }));
            if (total > 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }



        /// <summary>
        /// 统计批次内考生
        /// </summary>
        /// <param name="batchNum">考次号：0：全部</param>
        /// <param name="orign"></param>
        public DataTable StatisticExamineeInOrign(int batchNum, int orign)
        {
            StringBuilder sb = new StringBuilder();
            DataSet ds = new DataSet();
            sb.Append("select count(1) StuCount,");//应考人数，含转入转出
            // Success, absent and fail counts leave out cheating rows. Cheating is counted
            // separately whatever the exam state.
            sb.Append(string.Format("sum((case when ExamState={0} and ResultFlag<>{1} then 1 else 0 end)) SucCount,",1,(int)ExamResultFlag.Cheat));
            sb.Append(string.Format("sum((case when ExamState={0} and ResultFlag<>{1} then 1 else 0 end)) AbsentCount,",0,(int)ExamResultFlag.Cheat));
            sb.Append(string.Format("sum((case when  ResultFlag={0} then 1 else 0 end)) CheatCount,",(int)ExamResultFlag.Cheat));//作弊
            sb.Append(string.Format("sum((case when ExamState={0} and ResultFlag<>{1} then 1 else 0 end)) FailCount",2,(int)ExamResultFlag.Cheat));
            // A batchNum of 0 or below covers all batches. Rows are filtered by Origin equal to
            // orign; the next method uses the opposite filter.
            if (batchNum > 0)
            {
                sb.Append(" from Examinees where Activated=1 and BatchNum=? and Origin=?");
                ds = this._taskDbHelper.ExecuteDataset(sb.ToString(), new object[] { batchNum, orign });
            }
            else
            {
                sb.Append(" from Examinees where Activated=1 and Origin=?");
                ds = this._taskDbHelper.ExecuteDataset(sb.ToString(), new object[] { orign });
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// 统计批次内考生
        /// </summary>
        /// <param name="batchNum">考次号：0：全部</param>
        /// <param name="orign"></param>
        public DataTable StatisticExamineeNotInOrign(int batchNum, int orign)
        {
            StringBuilder sb = new StringBuilder();
            DataSet ds = new DataSet();
            sb.Append("select count(1) StuCount,");//应考人数，含转入转出
            sb.Append(string.Format("sum((case when ExamState={0} and ResultFlag<>{1} then 1 else 0 end)) SucCount,", 1, (int)ExamResultFlag.Cheat));
            sb.Append(string.Format("sum((case when ExamState={0} and ResultFlag<>{1} then 1 else 0 end)) AbsentCount,", 0, (int)ExamResultFlag.Cheat));
            sb.Append(string.Format("sum((case when  ResultFlag={0} then 1 else 0 end)) CheatCount,", (int)ExamResultFlag.Cheat));//作弊
            sb.Append(string.Format("sum((case when ExamState={0} and ResultFlag<>{1} then 1 else 0 end)) FailCount", 2, (int)ExamResultFlag.Cheat));
            if (batchNum > 0)
            {
                // The same statistics, limited to rows whose Origin differs from orign.
                sb.Append(" from Examinees where Activated=1 and BatchNum=? and Origin<>?");
                ds = this._taskDbHelper.ExecuteDataset(sb.ToString(), new object[] { batchNum, orign });
            }
            else
            {
                sb.Append(" from Examinees where Activated=1 and Origin<>?");
                ds = this._taskDbHelper.ExecuteDataset(sb.ToString(), new object[] {  orign });
            }
            return ds.Tables[0];
        }
        /// <summary>
        /// 统计批次内抽考考生
        /// </summary>
        /// <param name="batchNum">考次号：0：全部</param>
        /// <param name="isAssigned">是否正常抽考</param>
        public DataTable StatisticExamineeState(int batchNum, bool isAssigned=true)
        {
            StringBuilder sb = new StringBuilder();
            DataSet ds = new DataSet();
            sb.Append("select count(1) StuCount,");//应考人数，含转入转出
            sb.Append(string.Format("sum((case when ExamState={0} and ResultFlag<>{1} then 1 else 0 end)) SucCount,", 1, (int)ExamResultFlag.Cheat));
            sb.Append(string.Format("sum((case when ExamState={0} and ResultFlag<>{1} then 1 else 0 end)) AbsentCount,", 0, (int)ExamResultFlag.Cheat));
            sb.Append(string.Format("sum((case when  ResultFlag={0} then 1 else 0 end)) CheatCount,", (int)ExamResultFlag.Cheat));//作弊
            sb.Append(string.Format("sum((case when ExamState={0} and ResultFlag<>{1} then 1 else 0 end)) FailCount", 2, (int)ExamResultFlag.Cheat));

            sb.Append(string.Format(" from Examinees where Activated=1 and BatchNum=?"));
            // The Spot check looks across every batch, so an examinee who came in by spot check
            // anywhere is excluded here, or included by the else branch.
            if (isAssigned)
            {
                sb.Append(string.Format(" and  ExamineeId not in (select ExamineeId from Examinees where Origin={0})",(int)ExamineeOrign.Spot));
            }
            else
            {
                 sb.Append(string.Format(" and  ExamineeId in (select ExamineeId from Examinees where Origin={0})",(int)ExamineeOrign.Spot));
            }
             ds = this._taskDbHelper.ExecuteDataset(sb.ToString(), new object[] {batchNum});
            return ds.Tables[0];
        }
        /// <summary>
        /// 获取考试异常情况名单
        /// </summary>
        /// <param name="batchNum"></param>
        /// <returns></returns>
        public DataTable GetAbnormalExamineeList(int batchNum)
        {
            StringBuilder sb = new StringBuilder();
            DataSet ds = new DataSet();
            // NewBatchName is the name of the batch the row was moved to, and it is NULL when no
            // batch has that number. IsSpot is 是 if the examinee has a Spot-origin row in any
            // batch and 否 otherwise.
            sb.Append("select e.*,(select BatchName from ExamBatch a where a.BatchNum=e.ChangedBatch) NewBatchName,");
            sb.Append(string.Format("(case when ExamineeId in (select ExamineeId from Examinees where Origin={0}) then '是' else '否' end) IsSpot ", (int)ExamineeOrign.Spot));
            // A row is abnormal when it was not examined successfully (ExamState other than 1), or
            // when it was examined but flagged as cheating.
            sb.Append(string.Format("from Examinees e where e.Activated=1 and (e.ExamState<>{0} or (e.ExamState={0} and e.ResultFlag={1}))",1,(int)ExamResultFlag.Cheat));
            if (batchNum > 0)
            {
                sb.Append(" and e.BatchNum=?");
                ds = this._taskDbHelper.ExecuteDataset(sb.ToString(), new object[] { batchNum });
            }
            else
            {
                ds = this._taskDbHelper.ExecuteDataset(sb.ToString());
            }
            return ds.Tables[0];
        }
        #region 计算机检录相关
        /// <summary>
        /// 保存计算机检查情况
        /// </summary>
        /// <param name="type"></param>
        /// <param name="hasDog"></param>
        /// <param name="ecpKey"></param>
        /// <param name="checkData"></param>
        /// <param name="versionInfo"></param>
        /// <param name="seat"></param>
        public void SaveComputeCheckInfo(int type,int hasDog, string ecpKey, string checkData, string versionInfo,string seat="")
        {
            string sql = "";
            bool hasData = false;//是否存在数据
            DataTable dt = null;
            // The client computer keeps a single record per machine type, so its key is the type
            // alone and an update also replaces the stored EcpKey.
            if (type == (int)MachineType.ClientComputer)//更新主机机器信息
            {
                dt=GetComputeInfoByType(type);
                hasData = dt.Rows.Count > 0;
                sql = "update CheckReport set CheckData=?,ExamDog=?,VersionInfo=?,ExamSeat=?,EcpKey=? where MachineType=?";
            }
            else//更新转播机或光盘机信息
            {
                // Other machine types keep one record per type and machine key.
                dt = GetComputeInfo(type, ecpKey);
                hasData = dt.Rows.Count > 0;
                sql = "update CheckReport set CheckData=?,ExamDog=?,VersionInfo=?,ExamSeat=? where EcpKey=? and MachineType=?";
            }
            if (hasData)
            {
                // Both update texts take their placeholders in the order of this one array, ending
                // with EcpKey and MachineType.
                this._taskDbHelper.ExecuteDataset(sql, new object[] { checkData,hasDog, versionInfo, seat, ecpKey,type });
            }
            else
            {
                // When no record exists, a new one is inserted with the current local time.
                string sqlNew = "insert into CheckReport(EcpKey,MachineType,ExamDog,VersionInfo,ExamSeat,CheckData,CreateTime) values(?,?,?,?,?,?,?)";
                this._taskDbHelper.ExecuteNonQuery(sqlNew, new object[] { ecpKey, type, hasDog, versionInfo,seat, checkData,DateTime.Now });
            }
        }

        /// <summary>
        /// 根据类型查询检查项
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public DataTable GetComputeInfoByType(int type)
        {
            string sql = "select * from CheckReport";
            // A type of 0 or below returns every machine record. The type is an int written into
            // the text directly.
            if (type > 0)
            {
                sql += " where MachineType=" + type;
            }
            sql += " order by MachineType";
            DataSet ds = this._taskDbHelper.ExecuteDataset(sql);
            return ds.Tables[0];
        }

        /// <summary>
        /// 根据类型,设备mac地址查询检查项
        /// </summary>
        /// <param name="type"></param>
        /// <param name="ecpKey"></param>
        /// <returns></returns>
        public DataTable GetComputeInfo(int type, string ecpKey)
        {
            string sql = "select * from CheckReport where MachineType=? and EcpKey=?";
            DataSet ds = this._taskDbHelper.ExecuteDataset(sql, new object[] { type, ecpKey });
            return ds.Tables[0];
        }

        #endregion




        #region 环境准备
        /// <summary>
        /// 检查检录批次统计报表
        /// </summary>
        /// <returns></returns>
        public DataTable EnvironmentBatchReport()
        {
            // An inner join, so batches without a saved report are left out. TestCount adds
            // successes and failures, for example 28 + 2 = 30.
            string sql = "select eb.BatchNum,eb.BatchName,er.ExamSucCount,er.ExamFailedCount,er.ExamSucCount+er.ExamFailedCount TestCount,eb.Reserve3 TestTime from ExamReport er,ExamBatch eb where eb.BatchNum=er.ExamBatchNum";
            DataSet ds = this._taskDbHelper.ExecuteDataset(sql);
            return ds.Tables[0];
        }
        #endregion 环境准备

        #region 采集信息同步
        public void SyncCapturerInfo(List<CapturerStudentInfo> studentList)
        {
            List<TransactionSQL> transaction = new List<TransactionSQL>();
            List<object> paras;
            StringBuilder sql;
            string paraStr;
            TransactionSQL ts;
            foreach (CapturerStudentInfo student in studentList)
            {
                paras = new List<object>();
                sql = new StringBuilder("update Examinees Set ");
                paraStr = "";
                // Only non-empty fields go into the SET clause, so fields missing from the capture
                // are not overwritten.
                if (!string.IsNullOrEmpty(student.Finger))
                {
                    paraStr += "FingerFea = ?,";
                    paras.Add(student.Finger);
                }
                if (!string.IsNullOrEmpty(student.Photo))
                {
                    paraStr += "Photo = ?,";
                    paras.Add(student.Photo);
                }
                if (!string.IsNullOrEmpty(student.PhotoFea))
                {
                    paraStr += "PhotoFea = ?,";
                    paras.Add(student.PhotoFea);
                }
                // A student with no fields produces no statement. Otherwise the trailing comma is
                // cut, giving for example "update Examinees Set FingerFea = ?,PhotoFea = ? where
                // ExamineeId = ? and BatchNum= ?".
                if (paraStr.Length > 0)
                {
                    paraStr = paraStr.Substring(0, paraStr.Length - 1);
                    sql.Append(paraStr);
                    sql.Append(" where ExamineeId = ? and BatchNum= ?");
                    ts = new TransactionSQL(sql.ToString(), TransactionAction.ExecuteNonQuery);
                    paras.Add(student.ExamineeId);
                    paras.Add(student.BatchNum);
                    // Each student gets its own statement, filled one parameter at a time in
                    // placeholder order, with the key values last.
                    foreach (object para in paras)
                    {
                        ts.Add(para);
                    }
                    transaction.Add(ts);
                }
            }
            // The statements run as one transaction, and only when at least one student had data.
            if (transaction.Count > 0)
            {
                this._taskDbHelper.ExecuteTransaction(transaction.ToArray());
            }
        }

        public List<CapturerStudentInfo> GetNeedSyncExaminee()
        {
            List<CapturerStudentInfo> stulist = new List<CapturerStudentInfo>();
            // Selects enabled, activated rows whose Reserve4 is 0 or NULL and that hold a
            // fingerprint feature or a photo.
            string sql = @"select * from Examinees where Activated = 1 and Enabled=1 and (Reserve4=0 or Reserve4 is null) and 
                              (FingerFea is not null or Photo is not null) ";
            DataSet ds = _taskDbHelper.ExecuteDataset(sql);

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                CapturerStudentInfo studentInfo = new CapturerStudentInfo();
                studentInfo.ExamineeId = dr["ExamineeId"].ToString();
                studentInfo.BatchNum = Convert.ToInt32(dr["BatchNum"].ToString());
                // NULL columns come back as DBNull, and ToString turns them into empty strings.
                studentInfo.PhotoFea = dr["PhotoFea"] == null ? "" : dr["PhotoFea"].ToString();
                studentInfo.Finger = dr["FingerFea"] == null ? "" : dr["FingerFea"].ToString();
                studentInfo.Photo = dr["Photo"] == null ? "" : dr["Photo"].ToString();
                stulist.Add(studentInfo);
            }
            return stulist;
        }
        #endregion

    }
}
