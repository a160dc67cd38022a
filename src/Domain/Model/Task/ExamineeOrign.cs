namespace RALLAREN.Core.Domain.Model.Task
{
    /// <summary>
    /// 用于保存考生的信息的来源，目前包括以下四种：
    /// 批次考生（原考生）、变更批次、特权和现场录入
    /// </summary>
    public enum ExamineeOrign
    {
        /// <summary>
        /// 批次考生（原考生）
        /// </summary>
        Assigned = 0,
        /// <summary>
        /// 变更批次
        /// </summary>
        ChangeBatch = 1,
        /// <summary>
        /// 特权考生
        /// </summary>
        privilege = 2,
        /// <summary>
        /// 现场录入
        /// </summary>
        Spot = 4
    }
}
