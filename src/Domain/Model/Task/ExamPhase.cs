namespace RALLAREN.Core.Domain.Model.Task
{
    public enum ExamPhase
    {
        /// <summary>
        /// Values increase as the exam advances through None, Prepare, Begin and End.
        /// </summary>
        None=0,//无考试阶段
        Prepare=1,//考前
        Begin=2,//考中
        End=3//考后
    }
}
