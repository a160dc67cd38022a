/*
 * Containers for a paper group, its papers, each paper's resources and question-bank resource
 * rows, with no logic. PaperManagement reads PaperInfoList to choose a paper, Password to encrypt
 * the package, PaperStructure as the paper's XML, and QuestionResInfo's Data and names to write
 * resource files.
 */
using System;
using System.Collections.Generic;

namespace RALLAREN.Core.Domain.Model.Resource
{
    /// <summary>
    /// 试卷组合
    /// </summary>
    public class PaperGroupInfo
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string ActiveDeadTime { get; set; }
        public string ActiveValidTime { get; set; }
        public string DeadTime { get; set; }
        public string ValidTime { get; set; }
        public int LastPaperIndex { get; set; }
        public string Password { get; set; }
        public string ResourcePassword { get; set; }
        public int Status { get; set; }
        public string Reserver2 { get; set; }
        public int PaperGroupType { get; set; }
        /// <summary>
        /// Not initialized here; GetCurrentPaperGroup reads its Count without a null check, so a
        /// loaded group is expected to carry a list.
        /// </summary>
        public List<PaperInfo> PaperInfoList { get; set; }
    }

    /// <summary>
    /// 试卷
    /// </summary>
    public class PaperInfo
    {
        public int ID { get; set; }
        public string Answer { get; set; }
        public string Code { get; set; }
        public DateTime CreateTime { get; set; }
        public string GroupID { get; set; }
        public string Memo { get; set; }
        public string Name { get; set; }
        public int Status { get; set; }
        public string Value { get; set; }
        public string PaperNum { get; set; }
        /// <summary>
        /// 试卷结构XML
        /// </summary>
        public byte[] PaperStructure { get; set; }
        public List<ItemResourceInfo> ResourceInfos { get; set; }
    }

    /// <summary>
    /// 试卷资源
    /// </summary>
    public class ItemResourceInfo
    {
        public string ResourceId { get; set; }
        public string ResourceName { get; set; }
        public byte[] ResourceContent { get; set; }
        public string ResourceAnswer { get; set; }
        public int ReourceDuration { get; set; }
        public string ResourcePassword { get; set; }
    }

    /// <summary>
    /// 题库资源
    /// </summary>
    public class QuestionResInfo
    {
        public int ID { get; set; }
        public string ResourceId { get; set; }
        public string ResourceName { get; set; }
        /// <summary>
        /// Rows whose Data is null are skipped when the package is built; the file name comes from
        /// ResourceName, or ResourceId when the name is empty.
        /// </summary>
        public string Answer { get; set; }
        public int Duration { get; set; }
        public string Password { get; set; }
        public byte[] Data { get; set; }
    }
}
