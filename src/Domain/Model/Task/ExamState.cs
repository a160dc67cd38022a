using System;

namespace RALLAREN.Core.Domain.Model.Task
{ 
    /// <summary>
    /// 考试状态
    /// </summary>
    public enum ExamState
    {
        /// <summary>
        /// UnLogin is 0, so an unassigned ExamState reads as not logged in.
        /// </summary>
        UnLogin=0,//未登录
        Success = 1,//登录成功
        Fail = 2,//登录失败
        Exception=3//登录异常
    
    }
}
