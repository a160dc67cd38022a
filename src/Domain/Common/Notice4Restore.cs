namespace RALLAREN.Core.Domain.Common
{
    /// <summary>
    /// RALLAREN 恢复数据库
    /// </summary>
    public enum Notice4Restore
    {
        /// <summary>
        /// Members start one above the Restore base of 110001.
        /// </summary>
        Restore = 110002,
        GetRestoreInfo = 110003
    }
}
