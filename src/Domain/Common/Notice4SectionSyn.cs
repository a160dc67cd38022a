namespace RALLAREN.Core.Domain.Common
{
    public enum Notice4SectionSyn
    {
        /// <summary>
        /// 重置
        /// </summary>
        Reset=170002,
        /// <summary>
        /// 向服务端注册考生答题信息
        /// </summary>
        RegistClientExamStatus=170003,
        /// <summary>
        /// 开始同步定时器
        /// </summary>
        BeginSynTimer=170004,
        /// <summary>
        /// Closes the run from 170002 to 170005, so a new member would take 170006.
        /// </summary>
        ClearRegistList=170005

    }
}
