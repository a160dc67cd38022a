/*
 * Reads and writes a paper resource SQLite database: paper groups, the papers in each group,
 * resource blobs with their index entries, and a key/value Configuration table.
 * SetResourceConnection must be called first, because it creates the helper every other member
 * uses; calling it again closes the previous helper. Group and paper rows are mapped either inline
 * in GetPaperGroupList or through ConvertPaperGroup and ConvertPaperInfo, and the two paths format
 * dates and reserved columns differently. InsertPaperGroup writes a group and then its papers and
 * resources, while GetPaperGroup and GetPaperGroupByName read a group back by code or by a name
 * listed in Reserver2.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using UTBase.Utilities;
using RALLAREN.Core.Domain;
using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Domain.Contracts;
using RALLAREN.Core.Domain.Model.Resource;

namespace RALLAREN.Core.Utilities.DataAccess
{
    public class ResourceDAO : UtilityBase, IResourceBiz
    {
        /// <summary>
        /// Null until SetResourceConnection runs, and replaced on each later call to it.
        /// </summary>
        private SQLiteHelper _resDbHelper;

        #region IResourceBiz 成员

        /// <summary>
        /// Closes any current helper before opening the new path, so switching databases does not
        /// leave the old helper open.
        /// </summary>
        public void SetResourceConnection(string resourcedbPath)
        {
            CloseConnection();
            _resDbHelper = new SQLiteHelper(resourcedbPath, ConstVars.DefaultSqlitePassword);
        }
        public void CloseConnection()
        {
            if (_resDbHelper != null)
            {
                _resDbHelper.Dispose();
            }
        }
        public List<QuestionResInfo> GetQuestionResourceList(List<string> qsIds)
        {
            List<QuestionResInfo> rlist = new List<QuestionResInfo>();
            List<string> ids = new List<string>();
            // Each id is quoted for inlining into the IN list, with single quotes doubled and null
            // treated as empty. For example, a'b becomes 'a''b', and the list [x, a'b] joins to
            // 'x','a''b'.
            qsIds.ForEach(id =>
            {
                ids.Add(string.Format("'{0}'", (id ?? string.Empty).Replace("'", "''")));
            });

            string str_ids = string.Join(",", ids.ToArray());
            // The query joins Resource to ResIndex on Resource.ID = ResIndex.ResourceId, so a
            // resource without an index row is left out. The ID column here comes from ResIndex.
            string sql = string.Format("select ResIndex.ID,ResourceId,ResourceName,Answer,Duration,Password,Data from Resource,ResIndex where Resource.ID=ResIndex.ResourceId and Resource.ID in ({0})", str_ids);

            using (DataSet ds = _resDbHelper.ExecuteDataset(sql))
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    QuestionResInfo info = new QuestionResInfo();
                    info.ID = Convert.ToInt32(dr["ID"]);
                    info.Answer = dr["Answer"].ToString();
                    info.Duration = Convert.ToInt32(dr["Duration"]);
                    info.Password = dr["Password"].ToString();
                    info.ResourceId = dr["ResourceId"].ToString();
                    info.ResourceName = dr["ResourceName"].ToString();
                    // A NULL Data column becomes a null array instead of failing the byte[] cast.
                    info.Data = dr["Data"] is System.DBNull ? null : (byte[])dr["Data"];

                    rlist.Add(info);
                }
            }

            return rlist;
        }

        /// <summary>
        /// Maps each ResourceId in ResIndex that matches the given ids to its Duration. Ids with no
        /// row are absent from the result, and two ResIndex rows with the same ResourceId make
        /// Dictionary.Add throw.
        /// </summary>
        public Dictionary<string, int> GetResourceDuration(List<string> qsIds)
        {
            Dictionary<string, int> dic = new Dictionary<string, int>();

            List<string> ids = new List<string>();
            qsIds.ForEach(id =>
            {
                ids.Add(string.Format("'{0}'", (id ?? string.Empty).Replace("'", "''")));
            });

            string str_ids = string.Join(",", ids.ToArray());

            string sql = string.Format("select ResourceId,Duration from ResIndex where ResourceId  in ({0})", str_ids);
            using (DataSet ds = _resDbHelper.ExecuteDataset(sql))
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    dic.Add(dr["ResourceId"].ToString(), Convert.ToInt32(dr["Duration"]));
                }
            }

            return dic;
        }
        /// <summary>
        /// 获取PaperGroup与PaperInfo
        /// </summary>
        /// <returns></returns>
        public List<PaperGroupInfo> GetPaperGroupList()
        {
            List<PaperGroupInfo> list = new List<PaperGroupInfo>();
            // Groups are sorted by Reserver1, the same column that is later read as
            // PaperGroupType.
            string sql = @"select * from PaperGroup order by Reserver1";
            using (DataSet ds = _resDbHelper.ExecuteDataset(sql))
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    PaperGroupInfo pgi = new PaperGroupInfo();

                    pgi.ID = Convert.ToInt32(dr["ID"]);
                    pgi.Name = dr["Name"].ToString();
                    pgi.Code = dr["Code"].ToString();
                    // NULL date columns are replaced with the current time in the default string
                    // format, so they are never empty. ConvertPaperGroup instead formats its dates
                    // as yyyy/MM/dd HH:mm:ss.
                    pgi.ActiveDeadTime = dr["ActiveDeadTime"] is System.DBNull ? DateTime.Now.ToString() : dr["ActiveDeadTime"].ToString();
                    pgi.ActiveValidTime = dr["ActiveValidTime"] is System.DBNull ? DateTime.Now.ToString() : dr["ActiveValidTime"].ToString();
                    pgi.DeadTime = dr["DeadTime"] is System.DBNull ? DateTime.Now.ToString() : dr["DeadTime"].ToString();
                    pgi.LastPaperIndex = Convert.ToInt32(dr["LastPaperIndex"]);
                    pgi.Password = dr["Password"].ToString();
                    pgi.Status = Convert.ToInt32(dr["Status"]);
                    pgi.ValidTime = dr["ValidTime"] is System.DBNull ? DateTime.Now.ToString() : dr["ValidTime"].ToString();
                    pgi.Reserver2 = dr["Reserver2"] is System.DBNull ? "" : dr["Reserver2"].ToString();
                    // Reserver1 is parsed as an int and becomes 0 when NULL; non-numeric text
                    // throws FormatException.
                    pgi.PaperGroupType = dr["Reserver1"] is System.DBNull ? 0 : Convert.ToInt32(dr["Reserver1"].ToString());

                    pgi.PaperInfoList = new List<PaperInfo>();
                    // One extra query per group loads that group's papers, with the integer ID
                    // inlined into the SQL text.
                    sql = string.Format("select * from PaperList where GroupID='{0}'", pgi.ID);
                    using (DataSet ds2 = _resDbHelper.ExecuteDataset(sql))
                    {
                        foreach (DataRow dr2 in ds2.Tables[0].Rows)
                        {
                            PaperInfo pi = new PaperInfo();
                            pi.ID = Convert.ToInt32(dr2["ID"]);
                            pi.Answer = dr2["Answer"].ToString();
                            pi.Code = dr2["Code"].ToString();
                            // CreateTime must convert to a DateTime, so a NULL or unparseable
                            // value throws.
                            pi.CreateTime = Convert.ToDateTime(dr2["CreateTime"]);
                            pi.GroupID = dr2["GroupID"].ToString();
                            pi.Memo = dr2["Memo"].ToString();
                            pi.Name = dr2["Name"].ToString();
                            pi.Status = Convert.ToInt32(dr2["Status"]);
                            pi.Value = dr2["Value"].ToString();

                            pgi.PaperInfoList.Add(pi);
                        }
                    }
                    list.Add(pgi);
                }
            }

            return list;
        }
        /// <summary>
        /// 获取数据组试卷
        /// </summary>
        /// <returns></returns>
        public List<PaperInfo> GetGroupPaperInfoList(string id)
        {
            // A null or empty id selects the papers of every group; otherwise only papers whose
            // groupId matches are returned. Only Code, Name and PaperNum (from Reserver1) are
            // filled in.
            string sql = string.Empty;
            object[] args = new object[0];
            List<PaperInfo> list = new List<PaperInfo>();
            if (!string.IsNullOrEmpty(id))
            {
                sql = "select Reserver1, Name,Code from PaperList where groupId = ?";
                args = new object[] { id };
            }
            else
            {
                sql = "select Reserver1, Name,Code from PaperList";
            }

            using (DataSet ds = _resDbHelper.ExecuteDataset(sql, args))
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    PaperInfo pi = new PaperInfo();
                    pi.Code = dr["Code"].ToString();
                    pi.Name = dr["Name"].ToString();
                    pi.PaperNum = dr["Reserver1"].ToString();

                    list.Add(pi);
                }
            }

            return list;
        }

        public PaperGroupInfo GetPaperGroup(string code)
        {
            PaperGroupInfo pgi = null;

            string sql1 = "select * from PaperGroup where Code=?";
            // Both reads are passed to one ExecuteTransaction, and each result is then taken from
            // its Tag: a DataRow for the group and a DataSet for its papers.
            TransactionSQL trsql1 = new TransactionSQL(sql1, TransactionAction.ExecuteDataRow);
            trsql1.AppendParams(code);

            string sql2 = "select p.* from PaperList p,PaperGroup g where p.GroupID=g.ID and g.Code=?";
            TransactionSQL trsql2 = new TransactionSQL(sql2, TransactionAction.ExecuteDataset);
            trsql2.AppendParams(code);

            _resDbHelper.ExecuteTransaction(new TransactionSQL[] { trsql1, trsql2 });

            // A null group row means no group has this code, so null is returned and the paper set
            // is not read.
            if (trsql1.Tag != null)
            {
                pgi = ConvertPaperGroup((DataRow)trsql1.Tag);
                using (DataSet ds = (DataSet)trsql2.Tag)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        pgi.PaperInfoList.Add(ConvertPaperInfo(dr));
                    }
                }
            }

            return pgi;
        }

        /// <summary>
        /// Null activation dates fall back to now, and both activation dates are rewritten as
        /// yyyy/MM/dd HH:mm:ss. DeadTime and ValidTime keep their stored text, and PaperGroupType
        /// and Reserver2 are not filled in. PaperInfoList starts empty so callers can add papers to
        /// it.
        /// </summary>
        private PaperGroupInfo ConvertPaperGroup(DataRow dr)
        {
            return new PaperGroupInfo
            {
                ID = Convert.ToInt32(dr["ID"]),
                Name = dr["Name"].ToString(),
                Code = dr["Code"].ToString(),
                ActiveDeadTime = (dr["ActiveDeadTime"] is System.DBNull ? DateTime.Now : Convert.ToDateTime(dr["ActiveDeadTime"])).ToString("yyyy/MM/dd HH:mm:ss"),
                ActiveValidTime = (dr["ActiveValidTime"] is System.DBNull ? DateTime.Now : Convert.ToDateTime(dr["ActiveValidTime"])).ToString("yyyy/MM/dd HH:mm:ss"),
                DeadTime = dr["DeadTime"].ToString(),
                LastPaperIndex = Convert.ToInt32(dr["LastPaperIndex"]),
                Password = dr["Password"].ToString(),
                Status = Convert.ToInt32(dr["Status"]),
                ValidTime = dr["ValidTime"].ToString(),

                PaperInfoList = new List<PaperInfo>()
            };
        }

        /// <summary>
        /// Unlike the inline mapping in GetPaperGroupList, this also fills PaperNum from Reserver1
        /// (empty when NULL) and PaperStructure from the Reserver3 blob (null when NULL).
        /// </summary>
        private PaperInfo ConvertPaperInfo(DataRow dr)
        {
            return new PaperInfo
            {
                ID = Convert.ToInt32(dr["ID"]),
                Answer = dr["Answer"].ToString(),
                Code = dr["Code"].ToString(),
                CreateTime = Convert.ToDateTime(dr["CreateTime"]),
                GroupID = dr["GroupID"].ToString(),
                Memo = dr["Memo"].ToString(),
                Name = dr["Name"].ToString(),
                Status = Convert.ToInt32(dr["Status"]),
                Value = dr["Value"].ToString(),
                PaperNum = dr["Reserver1"] is System.DBNull ? "" : dr["Reserver1"].ToString(),
                PaperStructure = dr["Reserver3"] is System.DBNull ? null : (byte[])dr["Reserver3"]
            };
        }

        /// <summary>
        /// The group row is inserted by its own call, before the transaction that writes the papers
        /// and resources.
        /// </summary>
        public void InsertPaperGroup(PaperGroupInfo papergroup)
        {
            string sql = @"insert into PaperGroup (Code, Name, Password,  ResourcePassword, Status) 
                            Values(?,?,?,?,?)";
            _resDbHelper.ExecuteNonQuery(sql, papergroup.Code, papergroup.Name,
                    papergroup.Password, papergroup.ResourcePassword, papergroup.Status);

            // The new group's ID is read back by Code and used as the GroupID for every paper row
            // below.
            DataRow dr = _resDbHelper.ExecuteDataRow("Select ID From PaperGroup Where Code=?", papergroup.Code);
            int groupId = int.Parse(dr["ID"].ToString());

            string sql2 = @"INSERT INTO Resource(ID, Data) VALUES(?, ?)";
            string sql3 = @"Insert into PaperList (GroupID, Code, Name, Value, CreateTime) 
                            Values (?,?,?,?,?)";
            string sql4 = @"Insert into ResIndex (ResourceId, ResourceName, Answer, Duration, Password) 
                            Values (?,?,?,?,?)";

            TransactionSQL tr2 = new TransactionSQL(sql2, TransactionAction.ExecuteNonQuery);
            TransactionSQL tr3 = new TransactionSQL(sql3, TransactionAction.ExecuteNonQuery);
            TransactionSQL tr4 = new TransactionSQL(sql4, TransactionAction.ExecuteNonQuery);

            // AppendParams is called once per paper on tr3 and once per resource on both tr2 and
            // tr4. For example, two papers with three resources each give tr3 two calls and tr2
            // and tr4 six calls each.
            foreach (PaperInfo pi in papergroup.PaperInfoList)
            {
                tr3.AppendParams(groupId, pi.Code, pi.Name, pi.Value, pi.CreateTime);
                foreach (ItemResourceInfo ri in pi.ResourceInfos)
                {
                    tr2.AppendParams(ri.ResourceId, ri.ResourceContent);
                    tr4.AppendParams(ri.ResourceId, ri.ResourceName, ri.ResourceAnswer, ri.ReourceDuration, ri.ResourcePassword);
                }
            }
            // Papers are passed before resources, and each resource blob before its index entry,
            // in a single ExecuteTransaction call.
            _resDbHelper.ExecuteTransaction(new TransactionSQL[] { tr3, tr2, tr4 });
        }

        /// <summary>
        /// Keys are trimmed paper codes, so two papers whose trimmed codes match make
        /// Dictionary.Add throw.
        /// </summary>
        public Dictionary<string, string> GetTaskPapers()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();

            string sql = "Select Code, Name From PaperList";
            DataSet ds = _resDbHelper.ExecuteDataset(sql);
            try
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    dic.Add(dr["Code"].ToString().Trim(), dr["Name"].ToString().Trim());
                }
            }
            finally
            {
                ds.Dispose();
            }

            return dic;
        }

        public Dictionary<string, string> LoadConfig()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();

            string sql = "Select Key,Value From Configuration";
            DataSet ds = _resDbHelper.ExecuteDataset(sql);
            try
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // A NULL Value still yields an empty string, because DBNull.ToString is empty.
                    // A repeated Key makes Add throw.
                    dic.Add(dr["Key"].ToString(), dr["Value"] == null ? "" : dr["Value"].ToString());
                }
            }
            finally
            {
                ds.Dispose();
            }

            return dic;
        }

        //根据名称查询任务对应的一份试卷
        public PaperGroupInfo GetPaperGroupByName(string name)
        {
            // LIKE only narrows the candidates; the loop then requires an exact entry. For
            // example, with name A1, a row whose Reserver2 is "A12, B3" passes LIKE but splits
            // into A12 and B3 and is skipped, while "B3,A1" splits into B3 and A1 and matches.
            string sql = "select * from PaperGroup where Reserver2 like ?";
            DataSet ds = _resDbHelper.ExecuteDataset(sql, "%" + name + "%");
            PaperGroupInfo pgi = null;
            if (ds.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    string str = dr["Reserver2"].ToString();
                    List<string> names = new List<string>(str.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries));
                    if (names.Contains(name))
                    {
                        pgi = ConvertPaperGroup(dr);
                        // The first exact match in result order wins and later matching rows are
                        // ignored; if no row matches, null is returned.
                        break;
                    }
                }
            }

            return pgi;
        }

        #endregion
    }

}
