/*
 * Verification modes: password, dongle, or default password, with values 0 to 2.
 */
namespace RALLAREN.Core.Domain.Common
{
    /// <summary>
    /// 加密方式
    /// </summary>
    public enum VerifyPattern
    {
        Password=0,
        Dongle=1,
        DefaultPassWord=2,
    }
}
