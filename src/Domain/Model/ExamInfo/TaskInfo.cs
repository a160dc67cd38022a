/*
 * Plain task record with no logic; plugins reach it as ExamInfo.TaskInfo through the global alias,
 * and LoginResponseDetail carries it to clients.
 */
namespace RALLAREN.Core.Domain.Model.ExamInfo
{
    /// <summary>
    /// 考试任务
    /// </summary>
    public class TaskInfo
    {
        public int Id { get; set; }
        public string TaskId { get; set; }
        public string ManagerCenterId { get; set; }
        public string TaskName { get; set; }
        public string TaskPassword { get; set; }
        public string TaskPath { get; set; }
        public TaskType Type { get; set; }
        public string VenueId { get; set; }
        public int ExamineeCount { get; set; }
        public int ExamMachineCount { get; set; }
        public bool PaperStatus { get; set; }
        public string PlanName { get; set; }
        public int Status { get; set; }
        public string TaskDate { get; set; }
        public string VenueName { get; set; }
        public string ExamRoom { get; set; }
    }
}
