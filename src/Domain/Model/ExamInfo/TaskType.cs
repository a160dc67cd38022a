namespace RALLAREN.Core.Domain.Model.ExamInfo
{
    /// <summary>
    /// User is 0, so an unassigned TaskType reads as User.
    /// </summary>
    public enum TaskType
    {
        User=0,
        System=1
    }
}
