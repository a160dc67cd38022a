/*
 * Contract over a resource database. It lists paper groups and fetches one by code or by name,
 * inserts group bindings, and reads question resources and their durations by id lists. It also
 * reads the task paper table and the config pairs.
 */
using System;
using System.Collections.Generic;
using RALLAREN.Core.Domain.Model.Resource;

namespace RALLAREN.Core.Domain.Contracts
{
    public interface IResourceBiz
    {
        /// <summary>
        /// Takes the database file path that the query methods below work against; CloseConnection
        /// is its counterpart.
        /// </summary>
        void SetResourceConnection(String resourceDbpath);
        void CloseConnection();
        /// <summary>
        /// 获取考试管理系统中的试卷组合（绑定资源包）
        /// </summary>
        List<PaperGroupInfo> GetPaperGroupList();
        /// <summary>
        /// 获取当前任务试卷组合
        /// </summary>
        /// <returns></returns>
        PaperGroupInfo GetPaperGroup(String code);
        /// <summary>
        /// 获取试题测试时间
        /// </summary>
        Dictionary<string,int> GetResourceDuration(List<string> qsIds);

        /// <summary>
        /// 获取题库信息（题目、播报文件、题目脚本关系）
        /// </summary>
        List<RALLAREN.Core.Domain.Model.Resource.QuestionResInfo> GetQuestionResourceList(List<String> ResourceIdList);

        /// <summary>
        /// 批量插入试卷组绑定关系
        /// </summary>
        void InsertPaperGroup(PaperGroupInfo papergroup);
        /// <summary>
        /// 获取任务批次当前试卷配置表
        /// </summary>
        /// <returns></returns>
        Dictionary <string,string> GetTaskPapers();
        // 加载配置项
        Dictionary<string, string> LoadConfig();

        /// <summary>
        /// Returns the papers of one group, selected by the given id string.
        /// </summary>
        List<PaperInfo> GetGroupPaperInfoList(String id);

        /// <summary>
        /// Name-based counterpart to GetPaperGroup, which selects by code.
        /// </summary>
        RALLAREN.Core.Domain.Model.Resource.PaperGroupInfo GetPaperGroupByName(string name);
    }
}
