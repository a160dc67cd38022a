namespace RALLAREN.Core.Domain.Common
{
    /// <summary>
    /// 考试流程状态类消息
    /// </summary>
    public enum Notice4FlowStatus
    {
        /// <summary>
        /// Only member, one above the FlowStatus base of 50001.
        /// </summary>
        Reset = 50002
    }
}
